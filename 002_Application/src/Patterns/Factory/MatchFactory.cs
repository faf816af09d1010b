using Domain.Entities;
using Domain.Enums;
using Service;

namespace Application.Patterns.Factory;

/// <summary>
/// Builds the match service the bout's victory criterion calls for.
/// </summary>
public class MatchFactory(CurrentMatch currentMatch)
{
    /// <param name="hardwareTest">Whether the bout starts in hardware test mode.</param>
    public MatchServiceBase CreateMatch(bool hardwareTest) =>
        currentMatch.MatchConfiguration.VictoryCriteria == VictoryCriteriaEnum.Rounds
            ? new RoundsMatchService(currentMatch, hardwareTest)
            : new PointsMatchService(currentMatch, hardwareTest);
}
