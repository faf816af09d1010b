using Domain.Enums;

namespace Domain.Rules;

/// <summary>
/// The decision codes shown beside each reason of victory, and the reasons the operator may pick
/// in the final decision.
/// </summary>
public static class CodigoDeDecisao
{
    /// <summary>
    /// Reasons that do not rest on the score: the only ones offered when the operator gives the
    /// bout to the athlete the service did not propose.
    /// </summary>
    private static readonly MotivoVitoriaEnum[] ForaDoPlacar =
    [
        MotivoVitoriaEnum.InterrupcaoPeloArbitro,
        MotivoVitoriaEnum.Desistencia,
        MotivoVitoriaEnum.Desclassificacao,
        MotivoVitoriaEnum.DesclassificacaoPorConduta,
    ];

    public static string De(MotivoVitoriaEnum motivo) => motivo switch
    {
        MotivoVitoriaEnum.MaisPontos => "PTF",
        MotivoVitoriaEnum.RoundsVencidos => "PTF",
        MotivoVitoriaEnum.BarraDeVida => "PTF",
        MotivoVitoriaEnum.DiferencaDePontos => "PTG",
        MotivoVitoriaEnum.LimiteGoldenRound => "GDP",
        MotivoVitoriaEnum.GamJeomMaximo => "PUN",
        MotivoVitoriaEnum.InterrupcaoPeloArbitro => "RSC",
        MotivoVitoriaEnum.Desistencia => "WDR",
        MotivoVitoriaEnum.Desclassificacao => "DSQ",
        MotivoVitoriaEnum.DesclassificacaoPorConduta => "DQB",
        MotivoVitoriaEnum.NaoInformado => "--",
        _ => "SUP",
    };

    /// <summary>
    /// Keeping the proposed winner offers the proposed reason first, then the criterion's own
    /// final-score reason, then the reasons outside the score; so does a proposal that names no
    /// winner (a superiority decision). Picking the other athlete offers only the reasons outside
    /// the score.
    /// </summary>
    public static IReadOnlyList<MotivoVitoriaEnum> Opcoes(
        MotivoVitoriaEnum motivoProposto,
        VictoryCriteriaEnum criterio,
        AthleteWinnerEnum vencedorEscolhido,
        AthleteWinnerEnum vencedorProposto)
    {
        if (vencedorProposto != AthleteWinnerEnum.None && vencedorEscolhido != vencedorProposto)
        {
            return ForaDoPlacar;
        }

        MotivoVitoriaEnum pelaPontuacao = criterio == VictoryCriteriaEnum.Rounds
            ? MotivoVitoriaEnum.RoundsVencidos
            : MotivoVitoriaEnum.MaisPontos;

        return new[] { motivoProposto, pelaPontuacao }
            .Concat(ForaDoPlacar)
            .Where(motivo => motivo != MotivoVitoriaEnum.NaoInformado)
            .Distinct()
            .ToList();
    }
}
