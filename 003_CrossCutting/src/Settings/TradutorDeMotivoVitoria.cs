/*
 * Maps a victory reason to the matching property of the label set the caller passes, such as the
 * one Language.GetLabelsMotivoVitoria returns for the chosen language.
 */
using CrossCutting.Settings.Labels.Interfaces;
using Domain.Enums;

namespace CrossCutting.Settings;

/// <summary>
/// The text of a reason of victory in the chosen language; a value outside the enum reads as not informed.
/// </summary>
public static class TradutorDeMotivoVitoria
{
    /// <summary>
    /// The label set decides the language; this method only picks a property. Any value without an
    /// arm, including an integer cast to the enum, returns NaoInformado, so a new enum member reads
    /// as not informed until an arm is added here. A null labels throws NullReferenceException when
    /// the chosen arm reads its property.
    /// </summary>
    public static string Traduzir(MotivoVitoriaEnum motivo, ILabelsMotivoVitoria labels) => motivo switch
    {
        MotivoVitoriaEnum.MaisPontos => labels.MaisPontos,
        MotivoVitoriaEnum.DiferencaDePontos => labels.DiferencaDePontos,
        MotivoVitoriaEnum.GamJeomMaximo => labels.GamJeomMaximo,
        MotivoVitoriaEnum.LimiteGoldenRound => labels.LimiteGoldenRound,
        MotivoVitoriaEnum.DesempatePorTecnica => labels.DesempatePorTecnica,
        MotivoVitoriaEnum.DesempatePorCabeca => labels.DesempatePorCabeca,
        MotivoVitoriaEnum.DesempatePorTronco => labels.DesempatePorTronco,
        MotivoVitoriaEnum.DesempatePorPunho => labels.DesempatePorPunho,
        MotivoVitoriaEnum.DesempatePorGamJeom => labels.DesempatePorGamJeom,
        MotivoVitoriaEnum.DesempatePorGolpes => labels.DesempatePorGolpes,
        MotivoVitoriaEnum.DecisaoDeSuperioridade => labels.DecisaoDeSuperioridade,
        MotivoVitoriaEnum.BarraDeVida => labels.BarraDeVida,
        MotivoVitoriaEnum.RoundsVencidos => labels.RoundsVencidos,
        MotivoVitoriaEnum.InterrupcaoPeloArbitro => labels.InterrupcaoPeloArbitro,
        MotivoVitoriaEnum.Desistencia => labels.Desistencia,
        MotivoVitoriaEnum.Desclassificacao => labels.Desclassificacao,
        MotivoVitoriaEnum.DesclassificacaoPorConduta => labels.DesclassificacaoPorConduta,
        MotivoVitoriaEnum.DesempatePorGiroDeCabeca => labels.DesempatePorGiroDeCabeca,
        MotivoVitoriaEnum.DesempatePorPrimeiroPonto => labels.DesempatePorPrimeiroPonto,
        MotivoVitoriaEnum.DesempatePorPrimeiroHit => labels.DesempatePorPrimeiroHit,
        _ => labels.NaoInformado,
    };
}
