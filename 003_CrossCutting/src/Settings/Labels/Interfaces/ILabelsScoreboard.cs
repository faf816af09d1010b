/*
 * Thirteen read-only texts. Language.GetLabelsScoreboard returns the implementation for the chosen
 * language, and the Portuguese one for any language other than Spanish or English.
 */
namespace CrossCutting.Settings.Labels.Interfaces;

/// <summary>
/// Texts of the score editor (FrmScoreboard).
/// </summary>
public interface ILabelsScoreboard
{
    string Titulo { get; }
    string Azul { get; }
    string Vermelho { get; }
    string Soco { get; }
    string Tronco { get; }
    string GiroNoTronco { get; }
    string Cabeca { get; }
    string GiroNaCabeca { get; }
    string GamJeom { get; }
    string Hits { get; }
    string Total { get; }
    string Confirmar { get; }
    string Cancelar { get; }
}
