/*
 * Stores the program-wide settings: points for each technique, the language, the logo, and the
 * default bout rules through MatchConfiguration.
 */
using Domain.Enums;

namespace Domain.Entities;

/// <summary>
/// The saved rules row. JoystickConfig holds the serialized joystick map.
/// </summary>
public class GlobalRulesModel
{
    public int Id { get; set; }

    public LanguageEnum Language { get; set; }

    public byte[]? Logo { get; set; }

    public bool OldVersion { get; set; }

    public int HeadPoints { get; set; }

    public int HeadTechPoints { get; set; }

    public int BodyPoints { get; set; }

    public int BodyTechPoints { get; set; }

    public int PunchPoints { get; set; }

    public int JudgesCountToConfirm { get; set; }

    /// <summary>
    /// Null, blank or unreadable text makes JoystickConfigSerializer give the default map of 18
    /// slots with nothing captured.
    /// </summary>
    public string? JoystickConfig { get; set; }

    public MatchConfiguration MatchConfiguration { get; set; } = null!;
}
