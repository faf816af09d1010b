using Domain.Entities;
using Domain.Enums;

namespace Domain.Settings;

/// <summary>
/// The judges' joystick map: one slot per judge, technique and athlete.
/// </summary>
public class JoystickConfiguration
{
    private static readonly DeviceEnum[] Juizes = [DeviceEnum.Judge1, DeviceEnum.Judge2, DeviceEnum.Judge3];
    private static readonly HitEnum[] Golpes = [HitEnum.Punch, HitEnum.Body, HitEnum.Tech];
    private static readonly AthleteWinnerEnum[] Atletas = [AthleteWinnerEnum.Blue, AthleteWinnerEnum.Red];

    public List<Button> Buttons { get; } = Padrao();

    /// <summary>
    /// The default map: 3 judges x (punch, body, turning) x (blue, red), nothing captured.
    /// </summary>
    private static List<Button> Padrao() =>
        (from juiz in Juizes
         from golpe in Golpes
         from atleta in Atletas
         select new Button { Joystick = juiz, HitEnum = golpe, AthleteWinnerEnum = atleta }).ToList();

    /// <summary>
    /// Replaces the slots with those of another map, keeping this list instance.
    /// </summary>
    public void AplicarDe(JoystickConfiguration outra)
    {
        List<Button> novos = outra.Buttons.ToList();
        Buttons.Clear();
        Buttons.AddRange(novos);
    }
}
