using System.ComponentModel;
using Domain.Enums;
using Domain.Rules;

namespace Domain.Entities;

/// <summary>
/// The live bout. The match service changes it and raises the names the windows listen for;
/// "currentMatch" asks them to refresh everything.
/// </summary>
public class CurrentMatch : INotifyPropertyChanged
{
    public CurrentMatch(MatchConfiguration matchConfiguration)
    {
        MatchConfiguration = matchConfiguration;
        CurrentRound = 1;
        CurrentRoundTimeString = FormatarTempo(matchConfiguration.RoundTime.TimeOfDay);
        CotaDeVideoAzul = ReplayDeVideo.NormalizarCota(matchConfiguration.CotaDeVideo);
        CotaDeVideoVermelho = CotaDeVideoAzul;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    public MatchConfiguration MatchConfiguration { get; set; }
    public int? FightId { get; set; }
    public bool IsConfigured { get; set; }
    public MatchStatusEnum MatchStatus { get; set; }
    public MatchStatusEnum Status => MatchStatus;
    public bool IsNotInitialized => MatchStatus == MatchStatusEnum.NotInitialized;

    /// <summary>
    /// Start may run: a configured bout not yet started, or the next round after a rest.
    /// </summary>
    public bool IsReady => IsConfigured && MatchStatus is MatchStatusEnum.NotInitialized or MatchStatusEnum.ReadyToStart;
    public bool IsRunning => MatchStatus == MatchStatusEnum.Running;
    public bool IsPaused => MatchStatus == MatchStatusEnum.Paused;
    public bool IsRestTime => MatchStatus == MatchStatusEnum.RestTime;
    public bool IsKyeShi => MatchStatus == MatchStatusEnum.KyeShiTime;
    public bool IsFinished => MatchStatus == MatchStatusEnum.Finished;
    public bool IsAguardandoConfirmacao => MatchStatus == MatchStatusEnum.AguardandoConfirmacao;
    public bool IsGoldenRound { get; set; }
    public string MatchNumber { get; set; } = string.Empty;
    public string BlueName { get; set; } = string.Empty;
    public string RedName { get; set; } = string.Empty;
    public string BlueSigla { get; set; } = string.Empty;
    public string RedSigla { get; set; } = string.Empty;
    public byte[]? BlueLogoAcademia { get; set; }
    public byte[]? RedLogoAcademia { get; set; }
    public int CurrentRound { get; set; }

    /// <summary>
    /// Clock of the round, or of the rest during a rest, as "m:ss".
    /// </summary>
    public string CurrentRoundTimeString { get; set; } = string.Empty;

    private string _kyeShi = string.Empty;

    /// <summary>
    /// Clock of the medical time while it runs; otherwise the round's clock, since the scoreboard
    /// shows this text last when it refreshes everything.
    /// </summary>
    public string CurrentKyeShiTimeString
    {
        get => IsKyeShi ? _kyeShi : CurrentRoundTimeString;
        set => _kyeShi = value;
    }

    public int TotalBluePoints { get; set; }
    public int TotalRedPoints { get; set; }
    public int BlueGamJeom { get; set; }
    public int RedGamJeom { get; set; }

    /// <summary>
    /// Points each gam-jeom of the athlete gave the opponent, in order (1, or the late points).
    /// </summary>
    public List<int> PontosDosGamJeomsAzul { get; set; } = [];
    public List<int> PontosDosGamJeomsVermelho { get; set; } = [];
    public int BlueRoundsWin { get; set; }
    public int RedRoundsWin { get; set; }

    /// <summary>
    /// Numbers of the rounds each athlete won.
    /// </summary>
    public List<int> BlueRoundsWinList { get; set; } = [];
    public List<int> RedRoundsWinList { get; set; } = [];

    /// <summary>
    /// Scored techniques in order, and the registered hits as HitEnum.hit. Under victory by
    /// rounds they hold the current round only, as do the totals and gam-jeoms.
    /// </summary>
    public List<HitEnum> BlueHits { get; set; } = [];
    public List<HitEnum> RedHits { get; set; } = [];

    /// <summary>
    /// Judges whose votes for the technique wait for confirmation.
    /// </summary>
    public List<DeviceEnum> JudgeBluePunch { get; set; } = [];
    public List<DeviceEnum> JudgeBlueBody { get; set; } = [];
    public List<DeviceEnum> JudgeBlueHead { get; set; } = [];
    public List<DeviceEnum> JudgeRedPunch { get; set; } = [];
    public List<DeviceEnum> JudgeRedBody { get; set; } = [];
    public List<DeviceEnum> JudgeRedHead { get; set; } = [];
    public AthleteWinnerEnum AthleteWinner { get; set; }

    /// <summary>
    /// The reason of the confirmed decision, once the bout is finished.
    /// </summary>
    public MotivoVitoriaEnum MotivoVitoria { get; set; }
    public AthleteWinnerEnum AthleteWinning { get; set; }
    public int CotaDeVideoAzul { get; set; }
    public int CotaDeVideoVermelho { get; set; }
    public List<MatchLog> MatchLogs { get; set; } = [];

    /// <summary>
    /// A copy to edit apart from the live bout (score editor): same configuration, lists of its
    /// own, no listeners.
    /// </summary>
    public CurrentMatch Copiar()
    {
        CurrentMatch copia = (CurrentMatch)MemberwiseClone();
        copia.PropertyChanged = null;
        copia.PontosDosGamJeomsAzul = [.. PontosDosGamJeomsAzul];
        copia.PontosDosGamJeomsVermelho = [.. PontosDosGamJeomsVermelho];
        copia.BlueRoundsWinList = [.. BlueRoundsWinList];
        copia.RedRoundsWinList = [.. RedRoundsWinList];
        copia.BlueHits = [.. BlueHits];
        copia.RedHits = [.. RedHits];
        copia.MatchLogs = [.. MatchLogs];
        return copia;
    }

    /// <summary>
    /// "m:ss", counting a started second as whole (1:29.4 shows 1:30).
    /// </summary>
    public static string FormatarTempo(TimeSpan tempo)
    {
        int segundos = (int)Math.Ceiling(Math.Max(0, tempo.TotalSeconds));
        return $"{segundos / 60}:{segundos % 60:00}";
    }
}
