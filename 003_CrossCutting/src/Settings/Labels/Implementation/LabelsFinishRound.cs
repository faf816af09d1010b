/*
 * Provides the texts of the tied-round dialog in three languages behind ILabelsFinishRound.
 * FrmFinishRound uppercases Titulo, Sugerido and CorrigirPlacar, so these are written in normal
 * case here. It also places each of Pontos through Hits before a fact's value, followed by ": ".
 * Azul and Vermelho appear only when an athlete's name is blank.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

public class LabelsFinishRoundPortuguese : ILabelsFinishRound
{
    public string Titulo => "Fim do round";
    public string EscolhaOVencedor => "Escolha o vencedor do round";
    public string Round => "Round";
    public string Azul => "Azul";
    public string Vermelho => "Vermelho";
    public string Pontos => "Pontos";
    /// <summary>
    /// Labels the line for turning-technique points, placed before PontosDeGiro.
    /// </summary>
    public string Giro => "Giro";
    public string Cabeca => "Cabeça";
    public string Tronco => "Tronco";
    public string Soco => "Soco";
    public string GamJeom => "Gam-jeom";
    public string Hits => "Golpes";
    public string Sugerido => "Sugerido";
    public string CorrigirPlacar => "Corrigir placar";
}

public class LabelsFinishRoundSpanish : ILabelsFinishRound
{
    public string Titulo => "Fin del round";
    public string EscolhaOVencedor => "Elija el ganador del round";
    public string Round => "Round";
    public string Azul => "Azul";
    public string Vermelho => "Rojo";
    public string Pontos => "Puntos";
    public string Giro => "Giro";
    public string Cabeca => "Cabeza";
    public string Tronco => "Tronco";
    public string Soco => "Puño";
    public string GamJeom => "Gam-jeom";
    public string Hits => "Golpes";
    public string Sugerido => "Sugerido";
    public string CorrigirPlacar => "Corregir marcador";
}

public class LabelsFinishRoundEnglish : ILabelsFinishRound
{
    public string Titulo => "End of round";
    public string EscolhaOVencedor => "Choose the round winner";
    public string Round => "Round";
    public string Azul => "Blue";
    public string Vermelho => "Red";
    public string Pontos => "Points";
    public string Giro => "Turning";
    public string Cabeca => "Head";
    public string Tronco => "Body";
    public string Soco => "Punch";
    public string GamJeom => "Gam-jeom";
    public string Hits => "Hits";
    public string Sugerido => "Suggested";
    public string CorrigirPlacar => "Correct score";
}
