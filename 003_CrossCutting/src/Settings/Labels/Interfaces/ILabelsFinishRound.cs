/*
 * Declares fourteen get-only strings; unlike ILabelsDecisaoFinal, it has Giro, Cabeca, Tronco,
 * Soco and Hits but no Rounds member, and none of its members notes a placeholder.
 */
namespace CrossCutting.Settings.Labels.Interfaces;

/// <summary>
/// Texts of the round winner window (FrmFinishRound).
/// </summary>
public interface ILabelsFinishRound
{
    string Titulo { get; }
    string EscolhaOVencedor { get; }
    string Round { get; }
    string Azul { get; }
    string Vermelho { get; }
    string Pontos { get; }
    string Giro { get; }
    string Cabeca { get; }
    string Tronco { get; }
    string Soco { get; }
    string GamJeom { get; }
    string Hits { get; }
    string Sugerido { get; }
    string CorrigirPlacar { get; }
}
