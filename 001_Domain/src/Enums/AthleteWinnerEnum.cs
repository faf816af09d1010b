/*
 * Names an athlete by corner; None means no athlete or winner.
 */
namespace Domain.Enums;

public enum AthleteWinnerEnum
{
    None = 0,
    Blue = 1,
    Red = 2,
}
