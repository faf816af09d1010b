using CrossCutting.Patterns.ObserverPattern;
using CrossCutting.Settings;
using Domain.Entities;
using Domain.Enums;
using Domain.Rules;

namespace Service;

/// <summary>
/// Runs a bout: clock and states, scoring, gam-jeom, replay, score edits, the final decision, the
/// log and the snapshot. Each kind decides how a round ends (victory by points or by rounds).
/// State changes happen under one lock; the windows are told, and the hooks called, only once it
/// is released, since they marshal to the UI thread and may block on dialogs.
/// </summary>
public abstract class MatchServiceBase : IDisposable
{
    /// <summary>
    /// Judges' presses for one technique and athlete within this time of each other count together.
    /// </summary>
    private static readonly TimeSpan JanelaDosJuizes = TimeSpan.FromSeconds(1);

    /// <summary>
    /// A turning press this soon after a head point of the athlete confirms a turning head kick.
    /// </summary>
    private static readonly TimeSpan JanelaDoGiroDeCabeca = TimeSpan.FromSeconds(3);

    private static readonly TimeSpan IntervaloDoRelogio = TimeSpan.FromMilliseconds(100);

    private const string Operador = "Operador";

    public static Func<DecisaoDeDesempate, RespostaDoRound?>? RequestRoundWinner { get; set; }
    public static Func<PropostaDeResultado, DecisaoDoOperador?>? SolicitarDecisaoFinal { get; set; }
    public static Action? SolicitarCorrecaoDoRound { get; set; }
    public static IGuardaDeRetrato? GuardaDeRetrato { get; set; }
    public static Action? PlayBoong { get; set; }
    public static Action? PlayDeduction { get; set; }
    public static Action? PlayHitBody { get; set; }
    public static Action? PlayHitHead { get; set; }
    public static Action? PlayMboong { get; set; }

    protected readonly CurrentMatch Luta;
    private readonly TimeProvider _tempo;
    private readonly object _trava = new();
    private readonly List<string> _avisos = [];
    private readonly List<Action> _depois = [];
    private readonly Relogio _relogio;
    private readonly Relogio _relogioKyeShi;
    private readonly ITimer _timer;
    private readonly List<ObservadorDoReceptor> _observadores = [];
    private readonly Dictionary<(AthleteWinnerEnum Atleta, HitEnum Golpe), List<(DeviceEnum Juiz, long Quando)>> _votos = [];
    private readonly Dictionary<AthleteWinnerEnum, long> _ultimaCabeca = [];
    private PropostaDeResultado? _proposta;
    private bool _descartado;

    /// <param name="hardwareTest">Whether the bout starts in hardware test mode.</param>
    /// <param name="tempo">The clock's time source; the system's when null.</param>
    protected MatchServiceBase(CurrentMatch luta, bool hardwareTest, TimeProvider? tempo = null)
    {
        Luta = luta;
        HardwareTest = hardwareTest;
        _tempo = tempo ?? TimeProvider.System;
        _relogio = new Relogio(_tempo);
        _relogioKyeShi = new Relogio(_tempo);
        _relogio.Definir(TempoDoRound());

        // The enabled sensor kinds belong to each receiver, so each one has its own observer.
        for (int i = 0; i < 5; i++)
        {
            ObservadorDoReceptor observador = new(this, SerialConnection.GetInstance(i));
            observador.Receptor.Attach(observador);
            _observadores.Add(observador);
        }

        _timer = _tempo.CreateTimer(_ => Tick(), null, IntervaloDoRelogio, IntervaloDoRelogio);
    }

    public bool HardwareTest { get; private set; }

    public AthleteWinnerEnum? ReplayEmAndamento { get; private set; }

    public event Action<SituacaoDoReplay>? ReplayAlterado;

    /// <summary>
    /// The round's remaining time is within GamJeomLateSeconds, so a gam-jeom may be worth
    /// GamJeomLatePoints.
    /// </summary>
    public bool EmUltimosSegundos
    {
        get
        {
            lock (_trava)
            {
                int segundos = Luta.MatchConfiguration.GamJeomLateSeconds;
                return (Luta.IsRunning || Luta.IsPaused) && segundos > 0 && _relogio.Restante <= TimeSpan.FromSeconds(segundos);
            }
        }
    }

    public void HardwareTestOn() => Agir(() => HardwareTest = true);

    public void HardwareTestOff() => Agir(() => HardwareTest = false);

    // ---- Clock and states ----

    /// <summary>
    /// Starts the round that is ready: the first one, or the next after a rest.
    /// </summary>
    public void Run() => Agir(() =>
    {
        if (!Luta.IsReady) return;
        MudarEstado(MatchStatusEnum.Running);
        _relogio.Iniciar();
        Registrar("Início do round");
    });

    /// <summary>
    /// Pauses a running round, resumes a paused one, or ends the medical time and resumes.
    /// </summary>
    public void RunOrPause() => Agir(() =>
    {
        switch (Luta.MatchStatus)
        {
            case MatchStatusEnum.Running:
                _relogio.Parar();
                AtualizarTexto();
                MudarEstado(MatchStatusEnum.Paused);
                Registrar("Pausa");
                break;
            case MatchStatusEnum.Paused:
            case MatchStatusEnum.KyeShiTime:
                _relogioKyeShi.Parar();
                Avisar(nameof(CurrentMatch.CurrentRoundTimeString));
                MudarEstado(MatchStatusEnum.Running);
                _relogio.Iniciar();
                Registrar("Reinício");
                break;
        }
    });

    /// <summary>
    /// Ends the period now: a paused round, or the rest before the next round.
    /// </summary>
    public void Timeout() => Agir(() =>
    {
        if (!Luta.IsPaused && !Luta.IsRestTime) return;
        Registrar("Timeout");
        _relogio.Definir(TimeSpan.Zero);
        FimDoPeriodo();
    });

    /// <summary>
    /// Starts the medical time of a paused bout, or stops it.
    /// </summary>
    public void KyeShiTime() => Agir(() =>
    {
        if (Luta.IsKyeShi)
        {
            FimDoKyeShi();
        }
        else if (Luta.IsPaused)
        {
            _relogioKyeShi.Definir(Luta.MatchConfiguration.KyeShiTime.TimeOfDay);
            _relogioKyeShi.Iniciar();
            MudarEstado(MatchStatusEnum.KyeShiTime);
            Luta.CurrentKyeShiTimeString = CurrentMatch.FormatarTempo(_relogioKyeShi.Restante);
            Avisar(nameof(CurrentMatch.CurrentKyeShiTimeString));
            Registrar("Kye-shi");
        }
    });

    private void Tick() => Agir(() =>
    {
        PodarVotos();
        if (Luta.IsRunning || Luta.IsRestTime)
        {
            AtualizarTexto();
            if (_relogio.Restante <= TimeSpan.Zero) FimDoPeriodo();
        }
        else if (Luta.IsKyeShi)
        {
            string texto = CurrentMatch.FormatarTempo(_relogioKyeShi.Restante);
            if (texto != Luta.CurrentKyeShiTimeString)
            {
                Luta.CurrentKyeShiTimeString = texto;
                Avisar(nameof(CurrentMatch.CurrentKyeShiTimeString));
            }

            if (_relogioKyeShi.Restante <= TimeSpan.Zero) FimDoKyeShi();
        }
    });

    private void FimDoKyeShi()
    {
        _relogioKyeShi.Parar();
        MudarEstado(MatchStatusEnum.Paused);
        Avisar(nameof(CurrentMatch.CurrentRoundTimeString));
        Registrar("Fim do kye-shi");
    }

    private void FimDoPeriodo()
    {
        _relogio.Parar();
        AtualizarTexto();
        if (Luta.IsRestTime)
        {
            PrepararProximoRound();
        }
        else
        {
            Registrar("Fim do round");
            FimDoRound();
        }

        // The gong marks a period's end, before any question about it; the end of the bout has
        // its own sound (Propor).
        if (!Luta.IsAguardandoConfirmacao) _depois.Insert(0, () => PlayBoong?.Invoke());
    }

    /// <summary>
    /// The round's time ran out (or Timeout ended it): the kind decides what follows.
    /// </summary>
    protected abstract void FimDoRound();

    /// <summary>
    /// The point gap, the gam-jeom limit or the golden point decided the round early.
    /// </summary>
    protected abstract void Vencer(AthleteWinnerEnum vencedor, MotivoVitoriaEnum motivo);

    /// <summary>
    /// What the score says now, when the operator ends the bout by hand.
    /// </summary>
    protected abstract PropostaDeResultado PropostaAtual();

    /// <summary>
    /// Sets the round up after CurrentRound has moved on.
    /// </summary>
    protected virtual void PrepararRound()
    {
    }

    protected void Descansar()
    {
        if (Luta.MatchConfiguration.RestTime.TimeOfDay <= TimeSpan.Zero)
        {
            PrepararProximoRound();
            return;
        }

        _relogio.Definir(Luta.MatchConfiguration.RestTime.TimeOfDay);
        _relogio.Iniciar();
        MudarEstado(MatchStatusEnum.RestTime);
        AtualizarTexto();
        Registrar("Descanso");
    }

    private void PrepararProximoRound()
    {
        Luta.CurrentRound++;
        PrepararRound();
        _relogio.Definir(TempoDoRound());
        AtualizarTexto();
        Avisar(nameof(CurrentMatch.CurrentRound));
        MudarEstado(MatchStatusEnum.ReadyToStart);
    }

    private TimeSpan TempoDoRound() =>
        (Luta.IsGoldenRound ? Luta.MatchConfiguration.GoldenRoundTime : Luta.MatchConfiguration.RoundTime).TimeOfDay;

    // ---- Final decision ----

    protected void Propor(PropostaDeResultado proposta)
    {
        _relogio.Parar();
        AtualizarTexto();
        _proposta = proposta;
        MudarEstado(MatchStatusEnum.AguardandoConfirmacao);
        Depois(() => PlayMboong?.Invoke());
        Depois(PerguntarDecisao);
    }

    /// <summary>
    /// While the result awaits confirmation, End Match asks the operator again.
    /// </summary>
    public void ReabrirDecisaoFinal() => Agir(() =>
    {
        if (Luta.IsAguardandoConfirmacao) Depois(PerguntarDecisao);
    });

    /// <summary>
    /// Ends a paused bout with what the score says now, for the operator to confirm.
    /// </summary>
    public void EncerrarManualmente() => Agir(() =>
    {
        if (Luta.IsPaused) Propor(PropostaAtual());
    });

    private void PerguntarDecisao()
    {
        PropostaDeResultado? proposta;
        lock (_trava) proposta = _proposta;
        if (proposta is null) return;

        DecisaoDoOperador? decisao = SolicitarDecisaoFinal?.Invoke(proposta);

        // No answer leaves the bout waiting for confirmation.
        Agir(() =>
        {
            if (decisao is null || !Luta.IsAguardandoConfirmacao) return;

            if (decisao.Voltar)
            {
                MudarEstado(MatchStatusEnum.Paused);
                Registrar("Volta à luta");
                return;
            }

            Luta.AthleteWinner = decisao.Vencedor;
            Luta.MotivoVitoria = decisao.Motivo;
            _proposta = null;
            MudarEstado(MatchStatusEnum.Finished);
            Avisar(nameof(CurrentMatch.IsFinished));
            Registrar("Fim da luta", decisao.Vencedor, null, Operador, decisao.Motivo);
            IGuardaDeRetrato? guarda = GuardaDeRetrato;
            Depois(() => guarda?.Apagar());
        });
    }

    // ---- Scoring ----

    public void DevicePressPunch(DeviceEnum juiz, AthleteWinnerEnum atleta) => Agir(() => Votar(juiz, atleta, HitEnum.punch));

    public void DevicePressBody(DeviceEnum juiz, AthleteWinnerEnum atleta) => Agir(() => Votar(juiz, atleta, HitEnum.body));

    public void DevicePressBodyTech(DeviceEnum juiz, AthleteWinnerEnum atleta) => Agir(() => Votar(juiz, atleta, HitEnum.turningBody));

    /// <param name="isSingle">The operator's point stands alone, without the judges' confirmation.</param>
    public void AddBlueBodyPoint(bool isSingle) => PontoDoOperador(AthleteWinnerEnum.Blue, HitEnum.body);
    public void AddBlueHeadPoint(bool isSingle) => PontoDoOperador(AthleteWinnerEnum.Blue, HitEnum.head);
    public void AddBluePunchPoint(bool isSingle) => PontoDoOperador(AthleteWinnerEnum.Blue, HitEnum.punch);
    public void AddRedBodyPoint(bool isSingle) => PontoDoOperador(AthleteWinnerEnum.Red, HitEnum.body);
    public void AddRedHeadPoint(bool isSingle) => PontoDoOperador(AthleteWinnerEnum.Red, HitEnum.head);
    public void AddRedPunchPoint(bool isSingle) => PontoDoOperador(AthleteWinnerEnum.Red, HitEnum.punch);

    /// <summary>
    /// A registered hit: no points, counted for the tiebreak.
    /// </summary>
    public void AddBlueHit() => PontoDoOperador(AthleteWinnerEnum.Blue, HitEnum.hit);
    public void AddRedHit() => PontoDoOperador(AthleteWinnerEnum.Red, HitEnum.hit);

    private void PontoDoOperador(AthleteWinnerEnum atleta, HitEnum golpe) => Agir(() =>
    {
        if (PodePontuar) Pontuar(atleta, golpe, Operador);
    });

    private bool PodePontuar => Luta.IsRunning && !HardwareTest;

    private void Votar(DeviceEnum juiz, AthleteWinnerEnum atleta, HitEnum golpe)
    {
        if (!PodePontuar || atleta is not (AthleteWinnerEnum.Blue or AthleteWinnerEnum.Red)
            || golpe is not (HitEnum.punch or HitEnum.body or HitEnum.turningBody or HitEnum.head))
        {
            return;
        }

        long agora = _tempo.GetTimestamp();
        if (golpe == HitEnum.turningBody && _ultimaCabeca.TryGetValue(atleta, out long cabeca)
            && _tempo.GetElapsedTime(cabeca, agora) <= JanelaDoGiroDeCabeca)
        {
            golpe = HitEnum.turningHead;
        }

        if (!_votos.TryGetValue((atleta, golpe), out var votos))
        {
            _votos[(atleta, golpe)] = votos = [];
        }

        votos.RemoveAll(v => _tempo.GetElapsedTime(v.Quando, agora) > JanelaDosJuizes);
        if (!votos.Exists(v => v.Juiz == juiz)) votos.Add((juiz, agora));

        bool confirmado = votos.Count >= PontuacaoPadrao.NormalizarConfirmacaoDeJuizes(GlobalRules.GetInstance().JudgesCountToConfirm);
        if (confirmado) Pontuar(atleta, golpe, string.Join(", ", votos.Select(v => v.Juiz)));

        // The confirming judges are published with the point, so the scoreboard's row shows them;
        // the next tick publishes the emptied list.
        PublicarVotos();
        if (confirmado) votos.Clear();
    }

    private void PodarVotos()
    {
        long agora = _tempo.GetTimestamp();
        foreach (var votos in _votos.Values) votos.RemoveAll(v => _tempo.GetElapsedTime(v.Quando, agora) > JanelaDosJuizes);
        PublicarVotos();
    }

    /// <summary>
    /// The pending votes into the six lists the scoreboard shows; turning votes show with their
    /// body or head kind. New lists, so a window reading the old one is not disturbed.
    /// </summary>
    private void PublicarVotos()
    {
        List<DeviceEnum> Juizes(AthleteWinnerEnum atleta, params HitEnum[] golpes) => golpes
            .SelectMany(g => _votos.TryGetValue((atleta, g), out var votos) ? votos.Select(v => v.Juiz) : [])
            .Distinct().ToList();

        void Publicar(List<DeviceEnum> atual, List<DeviceEnum> novo, Action<List<DeviceEnum>> definir, string nome)
        {
            if (atual.SequenceEqual(novo)) return;
            definir(novo);
            Avisar(nome);
        }

        const AthleteWinnerEnum azul = AthleteWinnerEnum.Blue, vermelho = AthleteWinnerEnum.Red;
        Publicar(Luta.JudgeBluePunch, Juizes(azul, HitEnum.punch), l => Luta.JudgeBluePunch = l, nameof(CurrentMatch.JudgeBluePunch));
        Publicar(Luta.JudgeBlueBody, Juizes(azul, HitEnum.body, HitEnum.turningBody), l => Luta.JudgeBlueBody = l, nameof(CurrentMatch.JudgeBlueBody));
        Publicar(Luta.JudgeBlueHead, Juizes(azul, HitEnum.head, HitEnum.turningHead), l => Luta.JudgeBlueHead = l, nameof(CurrentMatch.JudgeBlueHead));
        Publicar(Luta.JudgeRedPunch, Juizes(vermelho, HitEnum.punch), l => Luta.JudgeRedPunch = l, nameof(CurrentMatch.JudgeRedPunch));
        Publicar(Luta.JudgeRedBody, Juizes(vermelho, HitEnum.body, HitEnum.turningBody), l => Luta.JudgeRedBody = l, nameof(CurrentMatch.JudgeRedBody));
        Publicar(Luta.JudgeRedHead, Juizes(vermelho, HitEnum.head, HitEnum.turningHead), l => Luta.JudgeRedHead = l, nameof(CurrentMatch.JudgeRedHead));
    }

    /// <summary>
    /// A sensor hit scores at the configured power when the receiver has that sensor kind enabled;
    /// a judge device's frame is that judge's press.
    /// </summary>
    private void ReceberQuadro(FrameRecept quadro, SerialConnection receptor) => Agir(() =>
    {
        if (!PodePontuar) return;

        MatchConfiguration configuracao = Luta.MatchConfiguration;
        switch (quadro.Device)
        {
            case DeviceEnum.Judge1 or DeviceEnum.Judge2 or DeviceEnum.Judge3
                or DeviceEnum.AccessoryCPB1 or DeviceEnum.AccessoryCPB2 or DeviceEnum.AccessoryCPB3:
                Votar(quadro.Device, quadro.AthleteWinner, quadro.Hit);
                break;
            case var _ when quadro.Hit == HitEnum.body && receptor.BodyEnabled && quadro.Power >= configuracao.BodyLevel:
            case var _ when quadro.Hit == HitEnum.head && receptor.HeadEnabled && quadro.Power >= configuracao.HeadLevel:
                if (quadro.AthleteWinner is AthleteWinnerEnum.Blue or AthleteWinnerEnum.Red)
                    Pontuar(quadro.AthleteWinner, quadro.Hit, quadro.Device.ToString());
                break;
        }
    });

    private void Pontuar(AthleteWinnerEnum atleta, HitEnum golpe, string origem)
    {
        bool azul = atleta == AthleteWinnerEnum.Blue;
        if (azul)
        {
            Luta.BlueHits = [.. Luta.BlueHits, golpe];
            Luta.TotalBluePoints += Valor(golpe);
        }
        else
        {
            Luta.RedHits = [.. Luta.RedHits, golpe];
            Luta.TotalRedPoints += Valor(golpe);
        }

        if (golpe == HitEnum.head) _ultimaCabeca[atleta] = _tempo.GetTimestamp();

        Registrar(golpe == HitEnum.hit ? "Hit" : "Ponto", atleta, golpe, origem);
        Avisar(azul ? nameof(CurrentMatch.TotalBluePoints) : nameof(CurrentMatch.TotalRedPoints));
        AtualizarLider();

        if (golpe is HitEnum.head or HitEnum.turningHead) Depois(() => PlayHitHead?.Invoke());
        else if (golpe != HitEnum.hit) Depois(() => PlayHitBody?.Invoke());

        VerificarFim();
    }

    /// <summary>
    /// Points of a technique under the rules in force; a registered hit gives none.
    /// </summary>
    internal static int Valor(HitEnum golpe)
    {
        GlobalRules regras = GlobalRules.GetInstance();
        return golpe switch
        {
            HitEnum.punch => regras.PunchPoints,
            HitEnum.body => regras.BodyPoints,
            HitEnum.turningBody => regras.BodyTechPoints,
            HitEnum.head => regras.HeadPoints,
            HitEnum.turningHead => regras.HeadTechPoints,
            _ => 0,
        };
    }

    // ---- Gam-jeom ----

    /// <param name="pontos">Points to the opponent: one, or what the operator chose in the last seconds.</param>
    public void AddBlueGamJeom(int pontos = 1) => Agir(() => AplicarGamJeom(AthleteWinnerEnum.Blue, pontos));

    public void AddRedGamJeom(int pontos = 1) => Agir(() => AplicarGamJeom(AthleteWinnerEnum.Red, pontos));

    public void RemoveBlueGamJeom() => Agir(() => RetirarGamJeom(AthleteWinnerEnum.Blue));

    public void RemoveRedGamJeom() => Agir(() => RetirarGamJeom(AthleteWinnerEnum.Red));

    private bool PodePunir => (Luta.IsRunning || Luta.IsPaused) && !HardwareTest;

    private void AplicarGamJeom(AthleteWinnerEnum atleta, int pontos)
    {
        if (!PodePunir) return;

        if (atleta == AthleteWinnerEnum.Blue)
        {
            Luta.BlueGamJeom++;
            Luta.PontosDosGamJeomsAzul = [.. Luta.PontosDosGamJeomsAzul, pontos];
            Luta.TotalRedPoints += pontos;
        }
        else
        {
            Luta.RedGamJeom++;
            Luta.PontosDosGamJeomsVermelho = [.. Luta.PontosDosGamJeomsVermelho, pontos];
            Luta.TotalBluePoints += pontos;
        }

        Registrar("Gam-jeom", atleta, null, Operador);
        AvisarGamJeom();
        Depois(() => PlayDeduction?.Invoke());
        VerificarFim();
    }

    private void RetirarGamJeom(AthleteWinnerEnum atleta)
    {
        bool azul = atleta == AthleteWinnerEnum.Blue;
        if (!PodePunir || (azul ? Luta.BlueGamJeom : Luta.RedGamJeom) == 0) return;

        List<int> lista = azul ? Luta.PontosDosGamJeomsAzul : Luta.PontosDosGamJeomsVermelho;
        int pontos = lista.Count > 0 ? lista[^1] : 1;
        List<int> restantes = lista.Count > 0 ? lista[..^1] : [];
        if (azul)
        {
            Luta.BlueGamJeom--;
            Luta.PontosDosGamJeomsAzul = restantes;
            Luta.TotalRedPoints -= pontos;
        }
        else
        {
            Luta.RedGamJeom--;
            Luta.PontosDosGamJeomsVermelho = restantes;
            Luta.TotalBluePoints -= pontos;
        }

        Registrar("Gam-jeom removido", atleta, null, Operador);
        AvisarGamJeom();
        VerificarFim();
    }

    private void AvisarGamJeom()
    {
        Avisar(nameof(CurrentMatch.BlueGamJeom));
        Avisar(nameof(CurrentMatch.RedGamJeom));
        Avisar(nameof(CurrentMatch.TotalBluePoints));
        Avisar(nameof(CurrentMatch.TotalRedPoints));
        AtualizarLider();
    }

    protected AthleteWinnerEnum Lider() => Math.Sign(Luta.TotalBluePoints - Luta.TotalRedPoints) switch
    {
        1 => AthleteWinnerEnum.Blue,
        -1 => AthleteWinnerEnum.Red,
        _ => AthleteWinnerEnum.None,
    };

    private void AtualizarLider()
    {
        Luta.AthleteWinning = Lider();
        Avisar("Winning");
    }

    /// <summary>
    /// After a change of score: the gam-jeom limit, the golden point and the point gap end the
    /// round or bout early.
    /// </summary>
    private void VerificarFim()
    {
        if (!Luta.IsRunning && !Luta.IsPaused) return;

        MatchConfiguration configuracao = Luta.MatchConfiguration;
        AthleteWinnerEnum lider = Lider();
        (AthleteWinnerEnum Vencedor, MotivoVitoriaEnum Motivo)? fim =
            configuracao.MaxGamJeom > 0 && Luta.BlueGamJeom >= configuracao.MaxGamJeom ? (AthleteWinnerEnum.Red, MotivoVitoriaEnum.GamJeomMaximo)
            : configuracao.MaxGamJeom > 0 && Luta.RedGamJeom >= configuracao.MaxGamJeom ? (AthleteWinnerEnum.Blue, MotivoVitoriaEnum.GamJeomMaximo)
            : Luta.IsGoldenRound && lider != AthleteWinnerEnum.None ? (lider, MotivoVitoriaEnum.LimiteGoldenRound)
            : configuracao.DifferentialScore > 0 && Math.Abs(Luta.TotalBluePoints - Luta.TotalRedPoints) >= configuracao.DifferentialScore
                ? (lider, MotivoVitoriaEnum.DiferencaDePontos)
            : null;

        if (fim is not { } decidido) return;

        _relogio.Parar();
        AtualizarTexto();
        Vencer(decidido.Vencedor, decidido.Motivo);
        if (!Luta.IsAguardandoConfirmacao) Depois(() => PlayBoong?.Invoke());
    }

    /// <summary>
    /// The tiebreak facts of the round (by rounds) or bout (by points) as the score stands.
    /// </summary>
    protected DecisaoDeDesempate Desempate()
    {
        static FatosDoDesempate Fatos(List<HitEnum> golpes, int gamJeom, int pontos)
        {
            int Soma(params HitEnum[] tipos) => golpes.Where(tipos.Contains).Sum(Valor);
            return new(pontos, Soma(HitEnum.turningBody, HitEnum.turningHead), Soma(HitEnum.head), Soma(HitEnum.body),
                Soma(HitEnum.punch), gamJeom, golpes.Count(g => g == HitEnum.hit));
        }

        return DecisaoDeDesempate.De(Luta.CurrentRound,
            Fatos(Luta.BlueHits, Luta.BlueGamJeom, Luta.TotalBluePoints),
            Fatos(Luta.RedHits, Luta.RedGamJeom, Luta.TotalRedPoints));
    }

    // ---- Video replay ----

    /// <summary>
    /// Asks for a replay: true with quota left, the bout under way and no replay in progress. A
    /// running clock pauses.
    /// </summary>
    public bool IniciarReplay(AthleteWinnerEnum lado) => Agir(() =>
    {
        if (!ReplayDeVideo.BotaoHabilitado(Luta, lado, ReplayEmAndamento)) return false;

        if (Luta.IsRunning)
        {
            _relogio.Parar();
            AtualizarTexto();
            Registrar("Pausa");
        }

        MudarEstado(MatchStatusEnum.Paused);
        ReplayEmAndamento = lado;
        Avisar(nameof(CurrentMatch.Status));
        Registrar("Replay solicitado", lado, null, Operador);
        SituacaoDoReplay situacao = new(EtapaDoReplayEnum.Aguardando, lado);
        Depois(() => ReplayAlterado?.Invoke(situacao));
        return true;
    });

    /// <summary>
    /// Accepted keeps the quota, rejected spends one, null cancels.
    /// </summary>
    public void ConcluirReplay(ResultadoDoReplayEnum? resultado) => Agir(() =>
    {
        if (ReplayEmAndamento is not AthleteWinnerEnum lado) return;

        if (resultado == ResultadoDoReplayEnum.Rejeitado)
        {
            if (lado == AthleteWinnerEnum.Blue) Luta.CotaDeVideoAzul--;
            else Luta.CotaDeVideoVermelho--;
        }

        ReplayEmAndamento = null;
        EtapaDoReplayEnum etapa = resultado switch
        {
            ResultadoDoReplayEnum.Aceito => EtapaDoReplayEnum.Aceito,
            ResultadoDoReplayEnum.Rejeitado => EtapaDoReplayEnum.Rejeitado,
            _ => EtapaDoReplayEnum.Nenhuma,
        };
        Registrar($"Replay {etapa}", lado, null, Operador);
        Avisar("currentMatch");
        SituacaoDoReplay situacao = new(etapa, lado);
        Depois(() => ReplayAlterado?.Invoke(situacao));
    });

    // ---- Score editor, round correction, resuming ----

    /// <summary>
    /// Applies the score editor's copy (techniques, hits, gam-jeoms) to the live bout with the
    /// editor's log lines, recomputes totals and leader, and checks the gap and gam-jeom limit.
    /// </summary>
    public void AplicarEdicaoDoPlacar(CurrentMatch copia, IEnumerable<MatchLog> logs) => Agir(() =>
    {
        static List<int> Ajustar(List<int> pontos, int quantidade) =>
            [.. pontos.Take(quantidade), .. Enumerable.Repeat(1, Math.Max(0, quantidade - pontos.Count))];

        Luta.BlueHits = [.. copia.BlueHits];
        Luta.RedHits = [.. copia.RedHits];
        Luta.BlueGamJeom = copia.BlueGamJeom;
        Luta.RedGamJeom = copia.RedGamJeom;
        Luta.PontosDosGamJeomsAzul = Ajustar(copia.PontosDosGamJeomsAzul, copia.BlueGamJeom);
        Luta.PontosDosGamJeomsVermelho = Ajustar(copia.PontosDosGamJeomsVermelho, copia.RedGamJeom);
        Luta.TotalBluePoints = Luta.BlueHits.Sum(Valor) + Luta.PontosDosGamJeomsVermelho.Sum();
        Luta.TotalRedPoints = Luta.RedHits.Sum(Valor) + Luta.PontosDosGamJeomsAzul.Sum();

        foreach (MatchLog log in logs)
        {
            log.FightId = Luta.FightId;
            log.RoundNumber = Luta.CurrentRound;
            log.RemainingTime = Luta.CurrentRoundTimeString;
            if (log.Timestamp == default) log.Timestamp = _tempo.GetLocalNow().DateTime;
            if (string.IsNullOrEmpty(log.RefereeButtons)) log.RefereeButtons = Operador;
            Guardar(log);
        }

        Avisar("currentMatch");
        // Rebuilds the point matrices, which only grow on "currentMatch".
        Avisar(nameof(CurrentMatch.CurrentRound));
        AvisarGamJeom();
        VerificarFim();
        if (Luta.IsRestTime) RoundEditadoNoDescanso();
    });

    /// <summary>
    /// The score editor opened for a tied round has closed: the round is decided again.
    /// </summary>
    public virtual void ConcluirCorrecaoDoRound()
    {
    }

    /// <summary>
    /// The score of the round just played was edited during the rest.
    /// </summary>
    protected virtual void RoundEditadoNoDescanso()
    {
    }

    /// <summary>
    /// Puts back the saved clock, round, quota and golden-round state, and leaves the bout paused
    /// (or ready for the next round when it was saved between rounds, or awaiting the decision
    /// it was saved awaiting).
    /// </summary>
    public void ConcluirRetomada(RetratoDaLuta retrato) => Agir(() =>
    {
        Luta.CurrentRound = retrato.CurrentRound;
        Luta.IsGoldenRound = retrato.IsGoldenRound;
        Luta.CotaDeVideoAzul = retrato.CotaDeVideoAzul;
        Luta.CotaDeVideoVermelho = retrato.CotaDeVideoVermelho;
        _relogio.Parar();
        _relogio.Definir(retrato.TempoRestante);
        AtualizarTexto();

        switch (retrato.MatchStatus)
        {
            case MatchStatusEnum.RestTime:
                PrepararProximoRound();
                break;
            case MatchStatusEnum.ReadyToStart:
                MudarEstado(MatchStatusEnum.ReadyToStart);
                break;
            case MatchStatusEnum.AguardandoConfirmacao when retrato.Proposta is not null:
                Propor(retrato.Proposta);
                break;
            default:
                MudarEstado(MatchStatusEnum.Paused);
                break;
        }

        Registrar("Retomada");
        Avisar("currentMatch");
        Avisar(nameof(CurrentMatch.CurrentRound));
    });

    // ---- Plumbing ----

    protected void MudarEstado(MatchStatusEnum estado)
    {
        if (Luta.MatchStatus == estado) return;
        Luta.MatchStatus = estado;
        Avisar(nameof(CurrentMatch.Status));
    }

    private void AtualizarTexto()
    {
        string texto = CurrentMatch.FormatarTempo(_relogio.Restante);
        if (texto == Luta.CurrentRoundTimeString) return;
        Luta.CurrentRoundTimeString = texto;
        Avisar(nameof(CurrentMatch.CurrentRoundTimeString));
    }

    protected void Avisar(string nome)
    {
        if (!_avisos.Contains(nome)) _avisos.Add(nome);
    }

    protected void Depois(Action acao) => _depois.Add(acao);

    protected void Registrar(string evento, AthleteWinnerEnum atleta = AthleteWinnerEnum.None, HitEnum? golpe = null,
        string origem = "", MotivoVitoriaEnum? motivo = null)
    {
        Guardar(new MatchLog
        {
            FightId = Luta.FightId,
            Timestamp = _tempo.GetLocalNow().DateTime,
            RoundNumber = Luta.CurrentRound,
            RemainingTime = CurrentMatch.FormatarTempo(Luta.IsKyeShi ? _relogioKyeShi.Restante : _relogio.Restante),
            Technique = golpe,
            Athlete = atleta,
            RefereeButtons = origem,
            TypeOfEvent = evento,
            MatchWinnerReason = motivo,
            TotalBluePoints = Luta.TotalBluePoints,
            TotalRedPoints = Luta.TotalRedPoints,
        });
    }

    private void Guardar(MatchLog log)
    {
        Luta.MatchLogs = [.. Luta.MatchLogs, log];
        if (log.FightId is null) return;

        Depois(() =>
        {
            // A database that cannot be written must not stop the bout; the log stays in memory.
            try
            {
                new MatchLogService().Salvar(log);
            }
            catch (Exception)
            {
            }
        });
    }

    /// <summary>
    /// Runs a change under the lock, then tells the windows, saves the snapshot when anything
    /// changed, and runs the queued sounds and hooks, all outside the lock.
    /// </summary>
    protected void Agir(Action acao) => Agir(() =>
    {
        acao();
        return true;
    });

    private T Agir<T>(Func<T> acao)
    {
        T resultado;
        string[] avisos;
        Action[] depois;
        lock (_trava)
        {
            if (_descartado) return default!;

            resultado = acao();
            avisos = [.. _avisos];
            _avisos.Clear();
            if (avisos.Length > 0 && GuardaDeRetrato is IGuardaDeRetrato guarda && Retrato() is RetratoDaLuta retrato)
            {
                _depois.Insert(0, () => guarda.Salvar(retrato));
            }

            depois = [.. _depois];
            _depois.Clear();
        }

        foreach (string nome in avisos) Luta.OnPropertyChanged(nome);
        foreach (Action acaoDepois in depois) acaoDepois();
        return resultado;
    }

    /// <summary>
    /// The snapshot of a bout under way; none before the start or once decided.
    /// </summary>
    private RetratoDaLuta? Retrato() => Luta.IsNotInitialized || Luta.IsFinished
        ? null
        : RetratoDaLuta.De(Luta, _relogio.Restante, _tempo.GetUtcNow().UtcDateTime, _proposta);

    /// <summary>
    /// Stops the clock and lets go of the receivers and listeners, saving a last snapshot of a
    /// bout under way.
    /// </summary>
    public void Dispose()
    {
        RetratoDaLuta? retrato;
        lock (_trava)
        {
            if (_descartado) return;
            _descartado = true;
            retrato = Retrato();
        }

        _timer.Dispose();
        foreach (ObservadorDoReceptor observador in _observadores) observador.Receptor.Detach(observador);
        _observadores.Clear();
        ReplayAlterado = null;
        if (retrato is not null) GuardaDeRetrato?.Salvar(retrato);
    }

    private sealed class ObservadorDoReceptor(MatchServiceBase servico, SerialConnection receptor) : IObserver
    {
        public SerialConnection Receptor => receptor;

        public void Update(FrameRecept? frameRecept)
        {
            if (frameRecept is not null) servico.ReceberQuadro(frameRecept, receptor);
        }
    }

    /// <summary>
    /// A countdown that runs only between Iniciar and Parar.
    /// </summary>
    private sealed class Relogio(TimeProvider tempo)
    {
        private TimeSpan _restante;
        private long? _desde;

        public TimeSpan Restante => _desde is long desde
            ? TimeSpan.FromTicks(Math.Max(0, (_restante - tempo.GetElapsedTime(desde)).Ticks))
            : _restante;

        public void Definir(TimeSpan restante)
        {
            _restante = restante;
            if (_desde is not null) _desde = tempo.GetTimestamp();
        }

        public void Iniciar() => _desde ??= tempo.GetTimestamp();

        public void Parar()
        {
            _restante = Restante;
            _desde = null;
        }
    }
}
