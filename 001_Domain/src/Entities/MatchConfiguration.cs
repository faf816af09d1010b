using Domain.Enums;

namespace Domain.Entities;

/// <summary>
/// The rules of a bout. Times are kept as a time of day on the base date (00:01:30 is a minute
/// and a half), as the screens read them back through Minute and Second.
/// </summary>
public class MatchConfiguration
{
    public int Id { get; set; }

    public int Rounds { get; set; }

    public DateTime RoundTime { get; set; }

    public DateTime RestTime { get; set; }

    public DateTime GoldenRoundTime { get; set; }

    public DateTime KyeShiTime { get; set; }

    public int DifferentialScore { get; set; }

    public int MaxGamJeom { get; set; }

    /// <summary>
    /// Remaining seconds of a round within which a gam-jeom may be worth GamJeomLatePoints.
    /// </summary>
    public int GamJeomLateSeconds { get; set; }

    public int GamJeomLatePoints { get; set; }

    /// <summary>
    /// Video replays each athlete may lose in a bout.
    /// </summary>
    public int CotaDeVideo { get; set; }

    public int BodyLevel { get; set; }

    public int HeadLevel { get; set; }

    public VictoryCriteriaEnum VictoryCriteria { get; set; }
}
