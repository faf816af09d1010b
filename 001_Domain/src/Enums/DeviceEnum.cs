namespace Domain.Enums;

/// <summary>
/// Where a press or a hit comes from: a judge's controller, a sensor or a CPB accessory.
/// The lower-case judge names are aliases used by the scoreboard.
/// </summary>
public enum DeviceEnum
{
    Judge1 = 1,
    Judge2 = 2,
    Judge3 = 3,
    BlueBody = 4,
    RedBody = 5,
    BlueHead = 6,
    RedHead = 7,
    AccessoryCPB1 = 8,
    AccessoryCPB2 = 9,
    AccessoryCPB3 = 10,

    judge1 = Judge1,
    judge2 = Judge2,
    judge3 = Judge3,
}
