using Domain.Entities;
using Domain.Enums;
using Domain.Settings;

namespace CrossCutting.Settings;

/// <summary>
/// The rules in force, loaded from the database at start and shared by every window and service.
/// </summary>
public class GlobalRules
{
    private static readonly GlobalRules Instance = new();

    private GlobalRules()
    {
    }

    public static GlobalRules GetInstance() => Instance;

    public LanguageEnum Language { get; set; }

    public System.Drawing.Image? Logo { get; set; }

    public bool OldVersion { get; set; }

    public int HeadPoints { get; set; } = 3;

    public int HeadTechPoints { get; set; } = 3;

    public int BodyPoints { get; set; } = 2;

    public int BodyTechPoints { get; set; } = 2;

    public int PunchPoints { get; set; } = 1;

    public int JudgesCountToConfirm { get; set; } = 2;

    public JoystickConfiguration JoystickConfiguration { get; } = new();

    public MatchConfiguration GeneralConfiguration { get; } = new();
}
