/*
 * Declares the twenty-four get-only texts that LabelsManagerPortuguese, LabelsManagerSpanish and
 * LabelsManagerEnglish return as constants; a member added here forces a matching text in each of
 * those three classes.
 */
namespace CrossCutting.Settings.Labels.Interfaces;

public interface ILabelsManager
{
    string StartRound { get; }
    string Pause { get; }
    string Timeout { get; }
    string KyeShi { get; }
    string MatchLog { get; }
    string Scoreboard { get; }
    string EndMatch { get; }
    string ExternalScreenOff { get; }
    string ExternalScreenOn { get; }
    string MatchManager { get; }
    string HardwareTest { get; }
    string Configuration { get; }
    string Potencia { get; }
    string CheckUpdates { get; }
    string Connected { get; }
    string NotConnected { get; }
    string Configured { get; }
    string NotConfigured { get; }
    string AddBlueGamJeom { get; }
    string AddRedGamJeom { get; }
    string RemoveBlueGamJeom { get; }
    string RemoveRedGamJeom { get; }
    string Confirm { get; }
    string Exit { get; }
}
