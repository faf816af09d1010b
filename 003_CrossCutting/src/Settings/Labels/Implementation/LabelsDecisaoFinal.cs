/*
 * Provides the final-decision texts in three languages behind ILabelsDecisaoFinal, all fixed
 * strings with no format placeholders. The Spanish set translates Round and Rounds as "Asalto" and
 * "Asaltos", whereas the finish-round labels keep "Round". Sugerida is lowercase in every
 * language, while the titles and the button texts start with a capital letter.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

public class LabelsDecisaoFinalPortuguese : ILabelsDecisaoFinal
{
    public string Titulo => "Decisão Final";
    public string Decisao => "Decisão";
    public string SelecioneOVencedor => "Selecione o vencedor.";
    public string VoltarALuta => "Voltar à Luta";
    public string Confirmar => "Confirmar";
    public string Vencedor => "Vencedor";
    public string Luta => "Luta";
    public string Round => "Round";
    public string Azul => "Azul";
    public string Vermelho => "Vermelho";
    public string Pontos => "Pontos";
    public string GamJeom => "Gam-Jeom";
    public string Rounds => "Rounds";
    public string Sugerida => "sugerida";
    /// <summary>
    /// Written as a question in every language; the Spanish text also opens with "¿".
    /// </summary>
    public string ConfirmarEncerramentoManual => "Encerrar a luta agora e passar à decisão final?";
    public string AguardandoDecisao => "Aguardando Decisão";
}

public class LabelsDecisaoFinalSpanish : ILabelsDecisaoFinal
{
    public string Titulo => "Decisión Final";
    public string Decisao => "Decisión";
    public string SelecioneOVencedor => "Seleccione el ganador.";
    public string VoltarALuta => "Volver al Combate";
    public string Confirmar => "Confirmar";
    public string Vencedor => "Ganador";
    public string Luta => "Combate";
    public string Round => "Asalto";
    public string Azul => "Azul";
    /// <summary>
    /// The member names are Portuguese and the values are Spanish, so Vermelho here returns "Rojo".
    /// </summary>
    public string Vermelho => "Rojo";
    public string Pontos => "Puntos";
    public string GamJeom => "Gam-Jeom";
    public string Rounds => "Asaltos";
    public string Sugerida => "sugerida";
    public string ConfirmarEncerramentoManual => "¿Terminar el combate ahora y pasar a la decisión final?";
    public string AguardandoDecisao => "Esperando Decisión";
}

public class LabelsDecisaoFinalEnglish : ILabelsDecisaoFinal
{
    public string Titulo => "Final Decision";
    public string Decisao => "Decision";
    public string SelecioneOVencedor => "Select the winner.";
    public string VoltarALuta => "Back to Match";
    public string Confirmar => "Confirm";
    public string Vencedor => "Winner";
    public string Luta => "Match";
    public string Round => "Round";
    public string Azul => "Blue";
    public string Vermelho => "Red";
    public string Pontos => "Points";
    public string GamJeom => "Gam-Jeom";
    public string Rounds => "Rounds";
    public string Sugerida => "suggested";
    public string ConfirmarEncerramentoManual => "End the match now and go to the final decision?";
    public string AguardandoDecisao => "Awaiting Decision";
}
