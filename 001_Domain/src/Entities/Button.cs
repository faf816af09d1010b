using Domain.Enums;

namespace Domain.Entities;

/// <summary>
/// One joystick slot: which judge's controller, which technique for which athlete, and the
/// captured control (offset and value), null while nothing is captured.
/// </summary>
public class Button
{
    public DeviceEnum Joystick { get; set; }

    public HitEnum HitEnum { get; set; }

    public AthleteWinnerEnum AthleteWinnerEnum { get; set; }

    public int? JoystickOffset { get; set; }

    public int? Value { get; set; }
}
