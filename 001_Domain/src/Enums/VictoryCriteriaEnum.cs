/*
 * Chooses whether a match is decided by points or by rounds.
 */
namespace Domain.Enums;

public enum VictoryCriteriaEnum
{
    Points = 1,
    Rounds = 2,
}
