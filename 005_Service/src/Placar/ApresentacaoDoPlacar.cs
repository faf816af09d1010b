using Domain.Entities;
using Domain.Enums;

namespace Service.Placar;

/// <summary>
/// A played round and each athlete's points in it.
/// </summary>
public sealed record RoundDisputado(int Round, int PontosAzul, int PontosVermelho);

/// <summary>
/// What the scoreboard shows where: the external screen faces the other side of the mat, so its
/// left and right are swapped.
/// </summary>
public static class ApresentacaoDoPlacar
{
    public static AthleteWinnerEnum AtletaDaEsquerda(bool telaExterna) =>
        telaExterna ? AthleteWinnerEnum.Red : AthleteWinnerEnum.Blue;

    public static AthleteWinnerEnum AtletaDaDireita(bool telaExterna) =>
        telaExterna ? AthleteWinnerEnum.Blue : AthleteWinnerEnum.Red;

    /// <summary>
    /// In the rest between rounds of a bout decided by rounds, the scoreboard shows the rounds won
    /// and each round's points instead of the live score.
    /// </summary>
    public static bool MostraRoundsNoIntervalo(CurrentMatch luta) =>
        luta.IsRestTime && luta.MatchConfiguration.VictoryCriteria == VictoryCriteriaEnum.Rounds;

    /// <summary>
    /// Each round found in the log, in order, with the totals of its last event (under victory by
    /// rounds the totals start again each round).
    /// </summary>
    public static IReadOnlyList<RoundDisputado> RoundsDisputados(IEnumerable<MatchLog> logs) =>
        logs.Where(log => log.RoundNumber > 0)
            .GroupBy(log => log.RoundNumber)
            .OrderBy(round => round.Key)
            .Select(round => new RoundDisputado(round.Key, round.Last().TotalBluePoints, round.Last().TotalRedPoints))
            .ToList();
}
