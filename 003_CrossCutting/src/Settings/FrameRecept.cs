using Domain.Enums;

namespace CrossCutting.Settings;

/// <summary>
/// One frame read from a receiver: who sent it, the technique and athlete, the battery level
/// (-1 when the frame has none) and the hit's power.
/// </summary>
public class FrameRecept
{
    public DeviceEnum Device { get; set; }

    public HitEnum Hit { get; set; }

    public AthleteWinnerEnum AthleteWinner { get; set; }

    public int Battery { get; set; } = -1;

    public int Power { get; set; }
}
