namespace Application.Joysticks.Contracts;

/// <summary>One control of a judge's controller: its DirectInput offset and the value it took.</summary>
public sealed record JoystickState(int Offset, int Value);
