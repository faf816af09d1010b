/*
 * Drives PointsMatchService and RoundsMatchService through whole bouts on a FakeTimeProvider. Nova
 * builds a configured CurrentMatch and the service matching its criterion, Passar moves the clock
 * in 100 ms steps, and tests check the match's state and logs, the result proposals gathered in
 * _propostas and the property names gathered in _avisos. The static hooks on MatchServiceBase and
 * the global judge count are shared between tests, so the constructor sets them and Dispose
 * disposes every service created and resets them all.
 */
using CrossCutting.Settings;
using Domain.Entities;
using Domain.Enums;
using Microsoft.Extensions.Time.Testing;
using Service;
using Service.Placar;
using Service.Retomada;

namespace Tests.Service;

/// <summary>
/// The match service through its two kinds, on a fake clock and bouts of a few seconds.
/// </summary>
public sealed class MatchServiceTests : IDisposable
{
    private const AthleteWinnerEnum Azul = AthleteWinnerEnum.Blue;
    private const AthleteWinnerEnum Vermelho = AthleteWinnerEnum.Red;

    /// <summary>
    /// One clock for every service a test creates, resumed ones included.
    /// </summary>
    private readonly FakeTimeProvider _tempo = new();
    private readonly List<MatchServiceBase> _servicos = [];
    private readonly List<string> _avisos = [];
    private readonly List<PropostaDeResultado> _propostas = [];
    /// <summary>
    /// Read before the constructor changes it, so Dispose can put it back.
    /// </summary>
    private readonly int _juizes = GlobalRules.GetInstance().JudgesCountToConfirm;

    public MatchServiceTests()
    {
        // Two judges confirm a point unless a test sets another count.
        GlobalRules.GetInstance().JudgesCountToConfirm = 2;
        // Proposals are recorded and left unanswered unless a test says otherwise.
        MatchServiceBase.SolicitarDecisaoFinal = proposta =>
        {
            _propostas.Add(proposta);
            // A null answer leaves the match waiting for the operator's decision.
            return null;
        };
    }

    public void Dispose()
    {
        _servicos.ForEach(servico => servico.Dispose());
        GlobalRules.GetInstance().JudgesCountToConfirm = _juizes;
        MatchServiceBase.RequestRoundWinner = null;
        MatchServiceBase.SolicitarDecisaoFinal = null;
        MatchServiceBase.SolicitarCorrecaoDoRound = null;
        MatchServiceBase.GuardaDeRetrato = null;
        // Chained assignment clears all three sound hooks.
        MatchServiceBase.PlayBoong = MatchServiceBase.PlayMboong = MatchServiceBase.PlayHitBody = null;
    }

    /// <summary>
    /// Durations are a DateTime counted from its default value, as MatchConfiguration stores them.
    /// </summary>
    private static DateTime Segundos(int segundos) => new DateTime().AddSeconds(segundos);

    /// <summary>
    /// Short bouts: 10 s rounds, 5 s rest, 10 s golden round, a 4-point difference ends the bout,
    /// two gam-jeoms lose it, a gam-jeom in the last 5 s is worth 2 points, and each athlete has
    /// one video quota.
    /// </summary>
    private static MatchConfiguration Configuracao(VictoryCriteriaEnum criterio = VictoryCriteriaEnum.Points, int rounds = 3) => new()
    {
        Rounds = rounds,
        RoundTime = Segundos(10),
        RestTime = Segundos(5),
        GoldenRoundTime = Segundos(10),
        KyeShiTime = Segundos(60),
        DifferentialScore = 4,
        MaxGamJeom = 2,
        GamJeomLateSeconds = 5,
        GamJeomLatePoints = 2,
        CotaDeVideo = 1,
        BodyLevel = 20,
        HeadLevel = 10,
        VictoryCriteria = criterio,
    };

    private (CurrentMatch Luta, MatchServiceBase Servico) Nova(MatchConfiguration? configuracao = null, bool hardwareTest = false)
    {
        CurrentMatch luta = new(configuracao ?? Configuracao()) { IsConfigured = true };
        // Records every property name the match raises.
        luta.PropertyChanged += (_, e) => _avisos.Add(e.PropertyName!);
        // The criterion picks the service kind.
        MatchServiceBase servico = luta.MatchConfiguration.VictoryCriteria == VictoryCriteriaEnum.Rounds
            ? new RoundsMatchService(luta, hardwareTest, _tempo)
            : new PointsMatchService(luta, hardwareTest, _tempo);
        _servicos.Add(servico);
        return (luta, servico);
    }

    /// <summary>
    /// In steps of the service's tick, since the fake clock jumps straight to the end of an advance.
    /// </summary>
    private void Passar(double segundos)
    {
        // Math.Round keeps fractions exact: Passar(1.5) is 15 steps, Passar(3.2) is 32.
        for (int i = 0; i < Math.Round(segundos * 10); i++) _tempo.Advance(TimeSpan.FromMilliseconds(100));
    }

    [Fact]
    public void LutaPorPontosCorreAteOFimEADecisaoConfirmadaEncerra()
    {
        int gongos = 0, fins = 0, golpes = 0;
        MatchServiceBase.PlayBoong = () => gongos++;
        MatchServiceBase.PlayMboong = () => fins++;
        MatchServiceBase.PlayHitBody = () => golpes++;
        MatchServiceBase.SolicitarDecisaoFinal = proposta =>
        {
            _propostas.Add(proposta);
            // Accepts the proposal unchanged, so the bout ends.
            return DecisaoDoOperador.Confirmar(proposta.Vencedor, proposta.Motivo);
        };
        var (luta, servico) = Nova();

        Assert.True(luta.IsReady);
        // Round 1 starts; after 4 s the clock shows 0:06 and Blue scores a punch.
        servico.Run();
        Passar(4);
        Assert.Equal("0:06", luta.CurrentRoundTimeString);
        servico.AddBluePunchPoint(true);
        // The other 6 s end round 1 into the rest; 5 s of rest bring round 2, ready with a full
        // clock.
        Passar(6);
        Assert.True(luta.IsRestTime);
        Assert.False(luta.IsReady);
        Passar(5);
        Assert.True(luta.IsReady);
        Assert.Equal((2, "0:10"), (luta.CurrentRound, luta.CurrentRoundTimeString));
        servico.Run();
        // Round 2 plus its rest, then round 3 runs out and ends the bout on points.
        Passar(15);
        servico.Run();
        Passar(10);

        Assert.Equal([new PropostaDeResultado(Azul, MotivoVitoriaEnum.MaisPontos)], _propostas);
        Assert.True(luta.IsFinished);
        Assert.Equal((Azul, MotivoVitoriaEnum.MaisPontos), (luta.AthleteWinner, luta.MotivoVitoria));
        Assert.Contains(nameof(CurrentMatch.IsFinished), _avisos);
        Assert.Equal(MotivoVitoriaEnum.MaisPontos, luta.MatchLogs[^1].MatchWinnerReason);
        // Over the whole bout: four PlayBoong, one PlayMboong and one PlayHitBody.
        Assert.Equal((4, 1, 1), (gongos, fins, golpes));
    }

    [Fact]
    public void EmpateVaiAoGoldenRoundEOPrimeiroAPassarNaFrenteVence()
    {
        // One round at 0–0 ends level, so after the rest a golden round follows as round 2.
        var (luta, servico) = Nova(Configuracao(rounds: 1));

        servico.Run();
        Passar(10);
        Assert.True(luta.IsRestTime);
        Passar(5);
        Assert.True(luta.IsGoldenRound);
        Assert.Equal((2, "0:10", true), (luta.CurrentRound, luta.CurrentRoundTimeString, luta.IsReady));
        servico.Run();
        // The first point in the golden round proposes the win at once, without waiting for the
        // clock.
        servico.AddRedBodyPoint(true);

        Assert.Equal([new PropostaDeResultado(Vermelho, MotivoVitoriaEnum.LimiteGoldenRound)], _propostas);
        Assert.True(luta.IsAguardandoConfirmacao);
    }

    [Fact]
    public void LutaPorRoundsVencidaPorDoisAZero()
    {
        MatchServiceBase.SolicitarDecisaoFinal = proposta =>
        {
            _propostas.Add(proposta);
            // Each proposal is answered by going back to the bout.
            return DecisaoDoOperador.VoltarALuta;
        };
        var (luta, servico) = Nova(Configuracao(VictoryCriteriaEnum.Rounds));

        servico.Run();
        servico.AddBluePunchPoint(true);
        Passar(10);
        // BlueRoundsWinList holds round numbers.
        Assert.Equal([1], luta.BlueRoundsWinList);
        Passar(5);
        // Points and hits reset for the new round.
        Assert.Equal((0, 0), (luta.TotalBluePoints, luta.BlueHits.Count));
        servico.Run();
        servico.AddBlueHeadPoint(true);
        Passar(10);
        // Back to the bout, Timeout decides the round again without counting it twice.
        servico.Timeout();

        // Two identical proposals: one at round 2's end and one from Timeout.
        Assert.Equal(Enumerable.Repeat(new PropostaDeResultado(Azul, MotivoVitoriaEnum.RoundsVencidos), 2), _propostas);
        Assert.Equal([1, 2], luta.BlueRoundsWinList);
    }

    [Fact]
    public void RoundEmpatadoVaiAoOperadorComOsFatosDoDesempate()
    {
        DecisaoDeDesempate? recebida = null;
        int gongos = 0, gongosAntes = -1;
        MatchServiceBase.PlayBoong = () => gongos++;
        // Called on a level round; the answer names Red.
        MatchServiceBase.RequestRoundWinner = decisao =>
        {
            recebida = decisao;
            gongosAntes = gongos;
            return new RespostaDoRound(Vermelho);
        };
        var (luta, servico) = Nova(Configuracao(VictoryCriteriaEnum.Rounds));

        servico.Run();
        servico.AddBluePunchPoint(true);
        servico.AddRedPunchPoint(true);
        // Level on points at 1–1, but Red's extra hit makes the suggested tie-break by hits go to
        // Red.
        servico.AddRedHit();
        Passar(10);

        Assert.Equal((Vermelho, MotivoVitoriaEnum.DesempatePorGolpes), (recebida!.VencedorSugerido, recebida.Motivo));
        Assert.Equal((1, 1), (recebida.Vermelho.PontosDeSoco, recebida.Vermelho.Hits));
        // One gong had played when the operator was asked, and Red got the round.
        Assert.Equal((1, 1), (luta.RedRoundsWin, gongosAntes));
        Assert.True(luta.IsRestTime);
    }

    [Fact]
    public void CorrecaoDoRoundEmpatadoDecideDeNovoPeloPlacarCorrigido()
    {
        int pedidos = 0, correcoes = 0;
        MatchServiceBase.RequestRoundWinner = _ =>
        {
            pedidos++;
            // Asking for a correction pauses the bout and calls SolicitarCorrecaoDoRound.
            return RespostaDoRound.Correcao();
        };
        MatchServiceBase.SolicitarCorrecaoDoRound = () => correcoes++;
        var (luta, servico) = Nova(Configuracao(VictoryCriteriaEnum.Rounds));

        servico.Run();
        Passar(10);
        Assert.Equal((1, 1, true), (pedidos, correcoes, luta.IsPaused));
        CurrentMatch copia = luta.Copiar();
        copia.BlueHits.Add(HitEnum.punch);
        // The corrected copy gives Blue a punch; no extra logs are passed.
        servico.AplicarEdicaoDoPlacar(copia, []);
        servico.ConcluirCorrecaoDoRound();

        // Completing the correction decides the round from the corrected score without asking the
        // operator again.
        Assert.Equal((1, 1), (pedidos, luta.BlueRoundsWin));
        Assert.True(luta.IsRestTime);
    }

    [Fact]
    public void TimeoutEncerraORoundPausadoEDepoisODescanso()
    {
        var (luta, servico) = Nova();

        servico.Run();
        Passar(2);
        servico.RunOrPause();
        // Timeout on a paused round ends it into a rest with the full 0:05.
        servico.Timeout();
        Assert.True(luta.IsRestTime);
        Assert.Equal("0:05", luta.CurrentRoundTimeString);
        // A second Timeout cuts the rest short and readies round 2.
        servico.Timeout();

        Assert.True(luta.IsReady);
        Assert.Equal((2, "0:10"), (luta.CurrentRound, luta.CurrentRoundTimeString));
    }

    [Fact]
    public void KyeShiComecaEParaComALutaPausadaSemMexerNoRelogioDoRound()
    {
        var (luta, servico) = Nova();

        servico.Run();
        Passar(3);
        // While running, KyeShiTime has no effect; it needs a paused bout.
        servico.KyeShiTime();
        Assert.True(luta.IsRunning);
        servico.RunOrPause();
        servico.KyeShiTime();
        Assert.True(luta.IsKyeShi);
        Passar(20);
        // Kye-shi counts down on its own clock while the round stays at 0:07.
        Assert.Equal(("0:40", "0:07"), (luta.CurrentKyeShiTimeString, luta.CurrentRoundTimeString));
        servico.KyeShiTime();
        // Pressing again stops kye-shi and returns to paused.
        Assert.Equal((true, "0:07"), (luta.IsPaused, luta.CurrentKyeShiTimeString));
        servico.KyeShiTime();
        // Even after a full 60 s of kye-shi, the bout ends up paused with the round clock
        // unchanged.
        Passar(60);

        Assert.True(luta.IsPaused);
        Assert.Equal("0:07", luta.CurrentRoundTimeString);
        servico.KyeShiTime();
        // Cleared so only notices raised by resuming are checked.
        _avisos.Clear();
        servico.RunOrPause();
        // Resuming must announce the round time.
        Assert.Contains(nameof(CurrentMatch.CurrentRoundTimeString), _avisos);
    }

    [Fact]
    public void EndMatchReabreADecisaoCanceladaEVoltarALutaDeixaPausada()
    {
        // Answers in turn: no answer, back to the bout, then a confirmed win for Red by withdrawal
        // instead of the proposed Blue win.
        Queue<DecisaoDoOperador?> respostas = new([null, DecisaoDoOperador.VoltarALuta,
            DecisaoDoOperador.Confirmar(Vermelho, MotivoVitoriaEnum.Desistencia)]);
        MatchServiceBase.SolicitarDecisaoFinal = proposta =>
        {
            _propostas.Add(proposta);
            return respostas.Dequeue();
        };
        var (luta, servico) = Nova();

        servico.Run();
        servico.AddBluePunchPoint(true);
        servico.RunOrPause();
        // A manual end proposes the score leader, Blue on points; the null answer leaves it
        // waiting.
        servico.EncerrarManualmente();
        Assert.True(luta.IsAguardandoConfirmacao);
        // Reopening asks again; going back to the bout leaves it paused.
        servico.ReabrirDecisaoFinal();
        Assert.True(luta.IsPaused);
        servico.EncerrarManualmente();

        Assert.Equal(3, _propostas.Count);
        // All three proposals are the same; only the operator's answers differ.
        Assert.All(_propostas, p => Assert.Equal(new PropostaDeResultado(Azul, MotivoVitoriaEnum.MaisPontos), p));
        Assert.Equal((true, Vermelho, MotivoVitoriaEnum.Desistencia), (luta.IsFinished, luta.AthleteWinner, luta.MotivoVitoria));
    }

    [Fact]
    public void DoisJuizesNaJanelaConfirmamUmSoNaoEVotoVencidoNaoConta()
    {
        var (luta, servico) = Nova();
        servico.Run();

        servico.DevicePressPunch(DeviceEnum.Judge1, Azul);
        Assert.Equal([DeviceEnum.Judge1], luta.JudgeBluePunch);
        // 1.5 s with no second judge lets Judge1's vote lapse without a point.
        Passar(1.5);
        Assert.Empty(luta.JudgeBluePunch);
        servico.DevicePressPunch(DeviceEnum.Judge2, Azul);
        // A judge pressing twice is still one vote.
        servico.DevicePressPunch(DeviceEnum.Judge2, Azul);
        Assert.Equal(0, luta.TotalBluePoints);
        Passar(0.5);
        // Judge3 arrives 0.5 s after Judge2, inside the window, and confirms.
        servico.DevicePressPunch(DeviceEnum.Judge3, Azul);

        Assert.Equal([HitEnum.punch], luta.BlueHits);
        // The log names both confirming judges.
        Assert.Equal("Judge2, Judge3", luta.MatchLogs[^1].RefereeButtons);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void LinhaDoPontoJulgadoMostraTodosOsJuizesQueOConfirmaram(int juizes)
    {
        GlobalRules.GetInstance().JudgesCountToConfirm = juizes;
        var (luta, servico) = Nova();
        // As FrmScore does on each change: votes first, then points.
        MatrizDePontos matriz = new(12);
        // Re-syncs the matrix on every property change.
        luta.PropertyChanged += (_, _) =>
        {
            matriz.SincronizarVotos(HitEnum.punch, luta.JudgeBluePunch);
            matriz.SincronizarVotos(HitEnum.body, luta.JudgeBlueBody);
            matriz.SincronizarVotos(HitEnum.head, luta.JudgeBlueHead);
            matriz.SincronizarPontos(luta.BlueHits);
        };
        servico.Run();

        // Judge3 before Judge1, so the row is expected to list judges in the order they pressed,
        // not by number.
        DeviceEnum[] confirmaram = new[] { DeviceEnum.Judge3, DeviceEnum.Judge1 }[..juizes];
        foreach (DeviceEnum juiz in confirmaram) servico.DevicePressPunch(juiz, Azul);
        // Pending or scored, the votes stay on one row.
        Assert.Single(matriz.Linhas);
        // Past the window, the row holds the point and its judges, and the vote list is empty.
        Passar(1.5);

        LinhaDaMatrizDePontos linha = Assert.Single(matriz.Linhas);
        Assert.Equal((HitEnum.punch, true), (linha.Golpe, linha.TemPonto));
        Assert.Equal(confirmaram, linha.Juizes);
        Assert.Empty(luta.JudgeBluePunch);

        // The same judges confirming the next punch show on its row too.
        foreach (DeviceEnum juiz in confirmaram) servico.DevicePressPunch(juiz, Azul);
        // Each of the two punches gets its own scored row with the same judges.
        Assert.Equal([true, true], matriz.Linhas.Select(l => l.TemPonto && l.Juizes.SequenceEqual(confirmaram)));
    }

    [Fact]
    public void GiroLogoDepoisDeUmPontoNaCabecaValeComoGiroNaCabeca()
    {
        var (luta, servico) = Nova();
        servico.Run();

        servico.AddRedHeadPoint(true);
        // Right after a Red head point, a body-tech vote is taken as a head vote.
        servico.DevicePressBodyTech(DeviceEnum.Judge1, Vermelho);
        Assert.Equal([DeviceEnum.Judge1], luta.JudgeRedHead);
        servico.DevicePressBodyTech(DeviceEnum.Judge3, Vermelho);

        // The second judge confirms, so the hit is recorded as turningHead and scores head tech
        // points on top.
        Assert.Equal([HitEnum.head, HitEnum.turningHead], luta.RedHits);
        Assert.Equal(GlobalRules.GetInstance().HeadPoints + GlobalRules.GetInstance().HeadTechPoints, luta.TotalRedPoints);
    }

    [Theory]
    [InlineData(HitEnum.body, 19, true, false)]
    [InlineData(HitEnum.body, 20, true, true)]
    [InlineData(HitEnum.body, 90, false, false)]
    [InlineData(HitEnum.head, 10, true, true)]
    [InlineData(HitEnum.head, 90, false, false)]
    public void SensorPontuaNoNivelQuandoOTipoEstaHabilitado(HitEnum golpe, int potencia, bool habilitado, bool pontua)
    {
        // finally puts both enabled flags back so later tests find them on.
        SerialConnection receptor = SerialConnection.GetInstance(3);
        var (luta, servico) = Nova();
        servico.Run();
        try
        {
            receptor.SetBodyEnabled(habilitado);
            receptor.SetHeadEnabled(habilitado);
            // Notified directly, as if a frame had arrived, with Blue as the athlete credited.
            receptor.Notify(new FrameRecept { Device = DeviceEnum.RedBody, Hit = golpe, AthleteWinner = Azul, Power = potencia });
        }
        finally
        {
            receptor.SetBodyEnabled(true);
            receptor.SetHeadEnabled(true);
        }

        // Body scores from level 20 and head from level 10, each inclusive; a disabled type never
        // scores.
        Assert.Equal(pontua ? [golpe] : [], luta.BlueHits);
    }

    [Fact]
    public void QuadroDeJuizPeloReceptorContaComoVoto()
    {
        var (luta, servico) = Nova();
        servico.Run();

        // A Judge1 frame from the receiver is one vote; the Judge2 button press confirms it.
        SerialConnection.GetInstance(1).Notify(new FrameRecept { Device = DeviceEnum.Judge1, Hit = HitEnum.body, AthleteWinner = Vermelho });
        servico.DevicePressBody(DeviceEnum.Judge2, Vermelho);

        Assert.Equal([HitEnum.body], luta.RedHits);
    }

    [Fact]
    public void GamJeomNosUltimosSegundosValeOsPontosEscolhidosERemoverDevolve()
    {
        var (luta, servico) = Nova();
        servico.Run();

        Passar(4);
        Assert.False(servico.EmUltimosSegundos);
        // 5.5 s into a 10 s round leaves 4.5 s, inside the last 5 s; at 4 s in, 6 s remain and it
        // is not.
        Passar(1.5);
        Assert.True(servico.EmUltimosSegundos);
        servico.AddBlueGamJeom(2);
        // The late gam-jeom passes the chosen 2 points to Red, putting Red ahead.
        Assert.Equal((1, 2, Vermelho), (luta.BlueGamJeom, luta.TotalRedPoints, luta.AthleteWinning));
        servico.RemoveBlueGamJeom();

        // Removing it takes the points back.
        Assert.Equal((0, 0, AthleteWinnerEnum.None), (luta.BlueGamJeom, luta.TotalRedPoints, luta.AthleteWinning));
        // Skip(1) leaves out the bout's first log.
        Assert.Equal(["Gam-jeom", "Gam-jeom removido"], luta.MatchLogs.Skip(1).Select(l => l.TypeOfEvent));
    }

    [Theory]
    [InlineData(true, MotivoVitoriaEnum.GamJeomMaximo)]
    [InlineData(false, MotivoVitoriaEnum.DiferencaDePontos)]
    public void LimiteDeGamJeomEDiferencaDePontosEncerramALuta(bool porGamJeom, MotivoVitoriaEnum motivo)
    {
        var (luta, servico) = Nova();
        servico.Run();

        // Two Red gam-jeoms reach the MaxGamJeom of 2, the second given while paused.
        if (porGamJeom)
        {
            servico.AddRedGamJeom();
            servico.RunOrPause();
            servico.AddRedGamJeom();
        }
        else
        {
            // Head plus punch make 4 points here, reaching DifferentialScore exactly.
            servico.AddBlueHeadPoint(true);
            servico.AddBluePunchPoint(true);
        }

        Assert.Equal([new PropostaDeResultado(Azul, motivo)], _propostas);
        Assert.True(luta.IsAguardandoConfirmacao);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NadaPontuaComARelogioParadoOuEmTesteDeHardware(bool hardwareTest)
    {
        var (luta, servico) = Nova(hardwareTest: hardwareTest);
        servico.Run();
        // Outside a hardware test the bout is paused; in a hardware test it is left running, yet
        // scoring is still ignored.
        if (!hardwareTest) servico.RunOrPause();

        servico.AddBlueBodyPoint(true);
        servico.AddBlueHit();
        servico.DevicePressPunch(DeviceEnum.Judge1, Azul);
        servico.DevicePressPunch(DeviceEnum.Judge2, Azul);
        // The sensor path is tried as well.
        SerialConnection.GetInstance(0).Notify(new FrameRecept { Device = DeviceEnum.RedHead, Hit = HitEnum.head, AthleteWinner = Azul, Power = 99 });

        Assert.Equal((0, 0), (luta.TotalBluePoints, luta.BlueHits.Count));
        Assert.Equal(hardwareTest, servico.HardwareTest);
    }

    [Fact]
    public void ReplayRejeitadoGastaACotaAceitoNaoESegundoPedidoERecusado()
    {
        var (luta, servico) = Nova();
        List<SituacaoDoReplay> situacoes = [];
        servico.ReplayAlterado += situacoes.Add;
        servico.Run();

        // Starting a replay pauses the bout; a second request while one is open is refused.
        Assert.True(servico.IniciarReplay(Azul));
        Assert.True(luta.IsPaused);
        Assert.False(servico.IniciarReplay(Vermelho));
        servico.ConcluirReplay(ResultadoDoReplayEnum.Aceito);
        // Accepted costs no quota and closes the replay.
        Assert.Equal((1, (AthleteWinnerEnum?)null), (luta.CotaDeVideoAzul, servico.ReplayEmAndamento));
        Assert.True(servico.IniciarReplay(Azul));
        servico.ConcluirReplay(ResultadoDoReplayEnum.Rejeitado);

        // Rejected spends Blue's only quota; Red's is untouched, and Blue cannot ask again.
        Assert.Equal((0, 1), (luta.CotaDeVideoAzul, luta.CotaDeVideoVermelho));
        Assert.False(servico.IniciarReplay(Azul));
        Assert.Equal([EtapaDoReplayEnum.Aguardando, EtapaDoReplayEnum.Aceito, EtapaDoReplayEnum.Aguardando, EtapaDoReplayEnum.Rejeitado],
            situacoes.Select(s => s.Etapa));
        // A change is raised under the name currentMatch.
        Assert.Contains("currentMatch", _avisos);
    }

    [Fact]
    public void EdicaoDoPlacarQueAbreADiferencaEncerraALuta()
    {
        var (luta, servico) = Nova();
        servico.Run();
        servico.RunOrPause();

        CurrentMatch copia = luta.Copiar();
        copia.BlueHits.AddRange([HitEnum.head, HitEnum.punch]);
        // Head plus punch take Blue to 4, enough for the difference to end the bout.
        servico.AplicarEdicaoDoPlacar(copia, [new MatchLog { TypeOfEvent = "Edição", Athlete = Azul, Technique = HitEnum.head }]);

        Assert.Equal(4, luta.TotalBluePoints);
        Assert.Equal([new PropostaDeResultado(Azul, MotivoVitoriaEnum.DiferencaDePontos)], _propostas);
        // The passed log is stamped with the current round and remaining time, 0:10 since no time
        // passed before the pause.
        Assert.Contains(luta.MatchLogs, l => l.TypeOfEvent == "Edição" && l.RoundNumber == 1 && l.RemainingTime == "0:10");
    }

    [Fact]
    public void EdicaoNoDescansoDecideDeNovoORoundJogadoSemReiniciarODescanso()
    {
        var (luta, servico) = Nova(Configuracao(VictoryCriteriaEnum.Rounds));
        servico.Run();
        servico.AddBluePunchPoint(true);
        // 10 s of round 1 and 2 s of its rest.
        Passar(12);
        Assert.Equal([1], luta.BlueRoundsWinList);

        EdicaoDoPlacar edicao = new(luta);
        edicao.Alterar(Vermelho, HitEnum.head, mais: true);
        // Red's head point now wins round 1 for Red.
        servico.AplicarEdicaoDoPlacar(edicao.Copia, edicao.Logs);

        Assert.Equal((0, 1), (luta.BlueRoundsWin, luta.RedRoundsWin));
        Assert.Equal([1], luta.RedRoundsWinList);
        Assert.True(luta.IsRestTime);
        Passar(3);
        // Only 3 s more finish the 5 s rest, so the rest was not restarted.
        Assert.Equal((true, 2), (luta.IsReady, luta.CurrentRound));
    }

    [Fact]
    public void LutaGuardadaAguardandoADecisaoVoltaAguardandoComAMesmaProposta()
    {
        // Two Blue gam-jeoms reach the limit, and the unanswered proposal is saved with the
        // snapshot.
        var (retomada, _) = GuardarERetomar((_, servico) =>
        {
            servico.Run();
            servico.AddBlueGamJeom();
            servico.AddBlueGamJeom();
        });

        PropostaDeResultado proposta = new(Vermelho, MotivoVitoriaEnum.GamJeomMaximo);
        Assert.True(retomada.IsAguardandoConfirmacao);
        // The original service proposed once and the resumed one again with the same result.
        Assert.Equal([proposta, proposta], _propostas);
    }

    [Fact]
    public void RetratoGravadoNoMeioDaLutaRetomaPlacarRoundERelogioPausado()
    {
        CurrentMatch? luta = null;
        var (retomada, novo) = GuardarERetomar((lutaGuardada, servico) =>
        {
            luta = lutaGuardada;
            servico.Run();
            // Round 1 and its rest, then into round 2.
            Passar(15);
            servico.Run();
            servico.AddBlueBodyPoint(true);
            servico.AddRedGamJeom();
            // 3.2 s into round 2 leaves 6.8 s, shown as 0:07.
            Passar(3.2);
        });

        Assert.True(retomada.IsPaused);
        Assert.Equal((2, 3, 0, 1), (retomada.CurrentRound, retomada.TotalBluePoints, retomada.TotalRedPoints, retomada.RedGamJeom));
        Assert.Equal(("0:07", "0:07"), (luta!.CurrentRoundTimeString, retomada.CurrentRoundTimeString));
        novo.RunOrPause();
        // The resumed clock runs the last 7 s of round 2 into the rest.
        Passar(7);
        Assert.True(retomada.IsRestTime);
    }

    /// <summary>
    /// Plays a bout with a file snapshot guard, closes it, and resumes the saved snapshot in a new
    /// service as FrmManager does.
    /// </summary>
    private (CurrentMatch Retomada, MatchServiceBase Novo) GuardarERetomar(Action<CurrentMatch, MatchServiceBase> lutar)
    {
        // A unique folder, deleted in finally even when the bout fails.
        string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        GuardaDeRetratoEmArquivo guarda = new(pasta);
        MatchServiceBase.GuardaDeRetrato = guarda;
        try
        {
            var (luta, servico) = Nova();
            lutar(luta, servico);
            // Disposed before the snapshot is read and a second service is built on the same
            // clock.
            servico.Dispose();

            RetratoDaLuta retrato = guarda.Carregar()!;
            CurrentMatch retomada = retrato.ParaLuta();
            // A points service, which fits the default configuration Nova uses in these tests.
            MatchServiceBase novo = new PointsMatchService(retomada, false, _tempo);
            _servicos.Add(novo);
            // Restores the snapshot's state on the new service; the tests expect a paused clock,
            // or the same proposal raised again.
            novo.ConcluirRetomada(retrato);
            return (retomada, novo);
        }
        finally
        {
            Directory.Delete(pasta, true);
        }
    }
}
