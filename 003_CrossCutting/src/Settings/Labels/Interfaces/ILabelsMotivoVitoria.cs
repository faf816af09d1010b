/*
 * Declares twenty-two get-only texts: Coluna, whose English text is a column heading, and
 * twenty-one win-reason texts. The three LabelsMotivoVitoria classes return them as constants, so
 * a member added here needs a text in each language class before the project builds.
 */
namespace CrossCutting.Settings.Labels.Interfaces;

public interface ILabelsMotivoVitoria
{
    string Coluna { get; }
    string NaoInformado { get; }
    string MaisPontos { get; }
    string DiferencaDePontos { get; }
    string GamJeomMaximo { get; }
    string LimiteGoldenRound { get; }
    string DesempatePorTecnica { get; }
    string DesempatePorCabeca { get; }
    string DesempatePorTronco { get; }
    string DesempatePorPunho { get; }
    string DesempatePorGamJeom { get; }
    string DesempatePorGolpes { get; }
    string DecisaoDeSuperioridade { get; }
    string BarraDeVida { get; }
    string RoundsVencidos { get; }
    string InterrupcaoPeloArbitro { get; }
    string Desistencia { get; }
    string Desclassificacao { get; }
    string DesclassificacaoPorConduta { get; }
    string DesempatePorGiroDeCabeca { get; }
    string DesempatePorPrimeiroPonto { get; }
    string DesempatePorPrimeiroHit { get; }
}
