using System.ComponentModel;
using Domain.Enums;

namespace Domain.Entities;

// SKELETON: compile-only placeholder; the owner of issue 5 replaces it with the real class.
public class CurrentMatch : INotifyPropertyChanged
{
    public CurrentMatch(MatchConfiguration matchConfiguration)
    {
        MatchConfiguration = matchConfiguration;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    public MatchConfiguration MatchConfiguration { get; set; }
    public int? FightId { get; set; }
    public bool IsConfigured { get; set; }
    public MatchStatusEnum MatchStatus { get; set; }
    public MatchStatusEnum Status => MatchStatus;
    public bool IsNotInitialized { get; }
    public bool IsReady { get; }
    public bool IsRunning { get; }
    public bool IsPaused { get; }
    public bool IsRestTime { get; }
    public bool IsKyeShi { get; }
    public bool IsFinished { get; }
    public bool IsAguardandoConfirmacao { get; }
    public bool IsGoldenRound { get; set; }
    public string MatchNumber { get; set; } = string.Empty;
    public string BlueName { get; set; } = string.Empty;
    public string RedName { get; set; } = string.Empty;
    public string BlueSigla { get; set; } = string.Empty;
    public string RedSigla { get; set; } = string.Empty;
    public byte[]? BlueLogoAcademia { get; set; }
    public byte[]? RedLogoAcademia { get; set; }
    public int CurrentRound { get; set; }
    public string CurrentRoundTimeString { get; set; } = string.Empty;
    public string CurrentKyeShiTimeString { get; set; } = string.Empty;
    public int TotalBluePoints { get; set; }
    public int TotalRedPoints { get; set; }
    public int BlueGamJeom { get; set; }
    public int RedGamJeom { get; set; }
    public int BlueRoundsWin { get; set; }
    public int RedRoundsWin { get; set; }
    public List<int> BlueRoundsWinList { get; set; } = [];
    public List<int> RedRoundsWinList { get; set; } = [];
    public List<HitEnum> BlueHits { get; set; } = [];
    public List<HitEnum> RedHits { get; set; } = [];
    public List<DeviceEnum> JudgeBluePunch { get; set; } = [];
    public List<DeviceEnum> JudgeBlueBody { get; set; } = [];
    public List<DeviceEnum> JudgeBlueHead { get; set; } = [];
    public List<DeviceEnum> JudgeRedPunch { get; set; } = [];
    public List<DeviceEnum> JudgeRedBody { get; set; } = [];
    public List<DeviceEnum> JudgeRedHead { get; set; } = [];
    public AthleteWinnerEnum AthleteWinner { get; set; }
    public AthleteWinnerEnum AthleteWinning { get; set; }
    public int CotaDeVideoAzul { get; set; }
    public int CotaDeVideoVermelho { get; set; }
    public List<MatchLog> MatchLogs { get; set; } = [];
}
