using System.ComponentModel.DataAnnotations.Schema;
using Domain.Enums;

namespace Domain.Entities;

/// <summary>
/// One event of a bout, with the running totals after it.
/// </summary>
public class MatchLog
{
    public int Id { get; set; }

    public int? FightId { get; set; }

    public DateTime Timestamp { get; set; }

    public int RoundNumber { get; set; }

    /// <summary>
    /// Clock of the period when the event happened, as "m:ss".
    /// </summary>
    public string RemainingTime { get; set; } = string.Empty;

    public HitEnum? Technique { get; set; }

    public AthleteWinnerEnum Athlete { get; set; }

    /// <summary>
    /// Where the event came from: the judges who pressed, a sensor or the operator.
    /// </summary>
    public string RefereeButtons { get; set; } = string.Empty;

    public string TypeOfEvent { get; set; } = string.Empty;

    public MotivoVitoriaEnum? MatchWinnerReason { get; set; }

    public int TotalBluePoints { get; set; }

    public int TotalRedPoints { get; set; }

    /// <summary>
    /// Points of this event, worked out by the log window from the running totals.
    /// </summary>
    [NotMapped]
    public int PointsAdded { get; set; }
}
