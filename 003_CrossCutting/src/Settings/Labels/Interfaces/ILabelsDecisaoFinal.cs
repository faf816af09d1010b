/*
 * Declares sixteen get-only string members; every language class implementing it has to return a
 * text for each one, so a member added here needs a text in all of them.
 */
namespace CrossCutting.Settings.Labels.Interfaces;

public interface ILabelsDecisaoFinal
{
    string Titulo { get; }
    string Decisao { get; }
    string SelecioneOVencedor { get; }
    string VoltarALuta { get; }
    string Confirmar { get; }
    string Vencedor { get; }
    string Luta { get; }
    string Round { get; }
    string Azul { get; }
    string Vermelho { get; }
    string Pontos { get; }
    string GamJeom { get; }
    string Rounds { get; }
    string Sugerida { get; }
    string ConfirmarEncerramentoManual { get; }
    string AguardandoDecisao { get; }
}
