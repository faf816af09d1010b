/*
 * Captures a live CurrentMatch into a standalone record (De) and rebuilds a bout from it
 * (ParaLuta), so a bout can be saved mid-way and resumed. Both directions copy each list into a
 * new one, so neither side's later changes reach the other. The result proposal travels alongside
 * for bouts saved while awaiting the operator. The judges' pending votes, the confirmed winner and
 * reason, and the kye-shi clock are not captured, so a resumed bout starts without them.
 */
using Domain.Enums;

namespace Domain.Entities;

/// <summary>
/// A bout in progress as saved for resuming it: what ParaLuta needs to rebuild it, the clock and
/// when it was saved. Logos stay out; they come back from the fight record.
/// </summary>
public class RetratoDaLuta
{
    /// <summary>
    /// Defaults to a fresh configuration so a snapshot built without one still gives ParaLuta a
    /// non-null configuration. De assigns the live bout's object itself, so until the snapshot is
    /// serialized the two share it.
    /// </summary>
    public MatchConfiguration MatchConfiguration { get; set; } = new();
    public int? FightId { get; set; }
    public string MatchNumber { get; set; } = string.Empty;
    public string BlueName { get; set; } = string.Empty;
    public string RedName { get; set; } = string.Empty;
    public string BlueSigla { get; set; } = string.Empty;
    public string RedSigla { get; set; } = string.Empty;
    /// <summary>
    /// Only a record of the saved state: ParaLuta always rebuilds the bout as Paused, whatever this
    /// holds.
    /// </summary>
    public MatchStatusEnum MatchStatus { get; set; }
    /// <summary>
    /// The CurrentMatch constructor sets round 1; ParaLuta's initializer runs afterwards and
    /// replaces it with this value.
    /// </summary>
    public int CurrentRound { get; set; }
    public bool IsGoldenRound { get; set; }

    /// <summary>
    /// Time left in the round, or in the rest when saved during a rest.
    /// </summary>
    public TimeSpan TempoRestante { get; set; }
    public int TotalBluePoints { get; set; }
    public int TotalRedPoints { get; set; }
    public int BlueGamJeom { get; set; }
    public int RedGamJeom { get; set; }
    /// <summary>
    /// These lists are kept in step with the gam-jeom counts, one entry per gam-jeom.
    /// </summary>
    public List<int> PontosDosGamJeomsAzul { get; set; } = [];
    public List<int> PontosDosGamJeomsVermelho { get; set; } = [];
    public int BlueRoundsWin { get; set; }
    public int RedRoundsWin { get; set; }
    public List<int> BlueRoundsWinList { get; set; } = [];
    public List<int> RedRoundsWinList { get; set; } = [];
    public List<HitEnum> BlueHits { get; set; } = [];
    public List<HitEnum> RedHits { get; set; } = [];
    public AthleteWinnerEnum AthleteWinning { get; set; }
    /// <summary>
    /// The constructor clamps the configuration's quota, but ParaLuta's initializer then overwrites
    /// it with these saved values unchanged.
    /// </summary>
    public int CotaDeVideoAzul { get; set; }
    public int CotaDeVideoVermelho { get; set; }
    /// <summary>
    /// Only the list is new; the MatchLog objects in it are the same instances the live bout holds.
    /// </summary>
    public List<MatchLog> MatchLogs { get; set; } = [];
    /// <summary>
    /// Set by the caller and not read by ParaLuta.
    /// </summary>
    public DateTime SalvoEm { get; set; }

    /// <summary>
    /// The result awaiting the operator's decision, when the bout was saved awaiting it.
    /// </summary>
    public PropostaDeResultado? Proposta { get; set; }

    /// <summary>
    /// TempoRestante is taken from the caller, not from the bout's clock text. ParaLuta formats it
    /// with whole seconds rounded up, so 89.4 seconds comes back as "1:30".
    /// </summary>
    public static RetratoDaLuta De(CurrentMatch luta, TimeSpan tempoRestante, DateTime salvoEm, PropostaDeResultado? proposta = null) => new()
    {
        MatchConfiguration = luta.MatchConfiguration,
        FightId = luta.FightId,
        MatchNumber = luta.MatchNumber,
        BlueName = luta.BlueName,
        RedName = luta.RedName,
        BlueSigla = luta.BlueSigla,
        RedSigla = luta.RedSigla,
        MatchStatus = luta.MatchStatus,
        CurrentRound = luta.CurrentRound,
        IsGoldenRound = luta.IsGoldenRound,
        TempoRestante = tempoRestante,
        TotalBluePoints = luta.TotalBluePoints,
        TotalRedPoints = luta.TotalRedPoints,
        BlueGamJeom = luta.BlueGamJeom,
        RedGamJeom = luta.RedGamJeom,
        PontosDosGamJeomsAzul = [.. luta.PontosDosGamJeomsAzul],
        PontosDosGamJeomsVermelho = [.. luta.PontosDosGamJeomsVermelho],
        BlueRoundsWin = luta.BlueRoundsWin,
        RedRoundsWin = luta.RedRoundsWin,
        BlueRoundsWinList = [.. luta.BlueRoundsWinList],
        RedRoundsWinList = [.. luta.RedRoundsWinList],
        BlueHits = [.. luta.BlueHits],
        RedHits = [.. luta.RedHits],
        AthleteWinning = luta.AthleteWinning,
        CotaDeVideoAzul = luta.CotaDeVideoAzul,
        CotaDeVideoVermelho = luta.CotaDeVideoVermelho,
        MatchLogs = [.. luta.MatchLogs],
        SalvoEm = salvoEm,
        Proposta = proposta,
    };

    /// <summary>
    /// The bout as it was, configured and paused; the match service's ConcluirRetomada then puts
    /// its clock back.
    /// </summary>
    public CurrentMatch ParaLuta() => new(MatchConfiguration)
    {
        IsConfigured = true,
        FightId = FightId,
        MatchNumber = MatchNumber,
        BlueName = BlueName,
        RedName = RedName,
        BlueSigla = BlueSigla,
        RedSigla = RedSigla,
        MatchStatus = MatchStatusEnum.Paused,
        CurrentRound = CurrentRound,
        IsGoldenRound = IsGoldenRound,
        CurrentRoundTimeString = CurrentMatch.FormatarTempo(TempoRestante),
        TotalBluePoints = TotalBluePoints,
        TotalRedPoints = TotalRedPoints,
        BlueGamJeom = BlueGamJeom,
        RedGamJeom = RedGamJeom,
        PontosDosGamJeomsAzul = [.. PontosDosGamJeomsAzul],
        PontosDosGamJeomsVermelho = [.. PontosDosGamJeomsVermelho],
        BlueRoundsWin = BlueRoundsWin,
        RedRoundsWin = RedRoundsWin,
        BlueRoundsWinList = [.. BlueRoundsWinList],
        RedRoundsWinList = [.. RedRoundsWinList],
        BlueHits = [.. BlueHits],
        RedHits = [.. RedHits],
        AthleteWinning = AthleteWinning,
        CotaDeVideoAzul = CotaDeVideoAzul,
        CotaDeVideoVermelho = CotaDeVideoVermelho,
        MatchLogs = [.. MatchLogs],
    };
}
