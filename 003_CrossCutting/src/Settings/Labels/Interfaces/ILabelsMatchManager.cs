namespace CrossCutting.Settings.Labels.Interfaces;

/// <summary>Texts of the match setup window and of the Fight Manager.</summary>
public interface ILabelsMatchManager
{
    string Rounds { get; }
    string RoundTime { get; }
    string KyeShiTime { get; }
    string RestTime { get; }
    string GoldenRoundTime { get; }
    string DifferentialScore { get; }
    string MaxGamJeom { get; }
    string CotaDeVideo { get; }
    string VictoryBy { get; }
    string BodyLevel { get; }
    string HeadLevel { get; }
    string lblMatchNumber { get; }
    string BlueAthlete { get; }
    string RedAthlete { get; }
    string BlueSigla { get; }
    string RedSigla { get; }
    string Save { get; }
    string ManageFights { get; }
    string Blue { get; }
    string Red { get; }
    // {0} path of the copy set aside
    string DatabaseBackupCreated { get; }
    string FightManagerTitle { get; }
    string MatchLog { get; }
    string Select { get; }
    string ViewMatchLog { get; }
    string NoFightsRegistered { get; }
    string AddRow { get; }
    string ReorderByFightNumber { get; }
    string ClearAll { get; }
    string ConfirmClearAll { get; }
    string AllFightsClearedSuccess { get; }
    string NoMatchLogForFight { get; }
    // {0} fight number, {1} blue name, {2} red name
    string MatchLogHeader { get; }
    // The Error* texts take {0}, the error message.
    string ErrorLoadingFights { get; }
    string ErrorClearingFights { get; }
    string ErrorSavingFight { get; }
    string ErrorLoadingMatchLog { get; }
}
