namespace Domain.Enums;

/// <summary>
/// Describes current reality of the match
/// </summary>
public enum MatchStatusEnum
{
    /// <summary>
    /// Zero is the default for an uninitialized field, so a new match starts here.
    /// </summary>
    NotInitialized = 0,
    RestTime = 1,
    Paused = 2,
    Running = 3,
    KyeShiTime = 4,
    Finished = 5,
    ReadyToStart = 6,
    AguardandoConfirmacao = 7,
}
