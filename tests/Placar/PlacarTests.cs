/*
 * Tests scoreboard helpers that work without a running match service. MatrizDePontos turns the
 * judges' pending votes and the list of scored hits into display rows; ApresentacaoDoPlacar
 * derives round results from logs and when to show them; EdicaoDoPlacar edits a copy of a match
 * and logs each change; the snapshot guards save, load and delete a RetratoDaLuta, and
 * RetomadaDeLuta decides whether one can be resumed.
 */
using Domain.Entities;
using Domain.Enums;
using Domain.Rules;
using Service.Placar;
using Service.Retomada;

namespace Tests.Placar;

public class PlacarTests
{
    private const AthleteWinnerEnum Azul = AthleteWinnerEnum.Blue;
    private const AthleteWinnerEnum Vermelho = AthleteWinnerEnum.Red;

    [Fact]
    public void Matriz_segue_votos_e_pontos_e_guarda_no_maximo_doze_linhas()
    {
        // Holds at most 12 rows, dropping the oldest.
        var matriz = new MatrizDePontos(12);
        var golpes = new List<HitEnum>();
        // Votes for each technique first, then points, so a vote row can become the scored row
        // once its point appears.
        void Sincronizar(List<DeviceEnum> soco, List<DeviceEnum> tronco)
        {
            matriz.SincronizarVotos(HitEnum.punch, soco);
            matriz.SincronizarVotos(HitEnum.body, tronco);
            matriz.SincronizarVotos(HitEnum.head, []);
            matriz.SincronizarPontos(golpes);
        }

        // Judge 1 votes a punch: a row without a point.
        Sincronizar([DeviceEnum.Judge1], []);
        Assert.Equal([(HitEnum.punch, "1", false)], matriz.Linhas.Select(Normal));

        // Judge 2 confirms: the service publishes both judges with the point, then empties the list.
        golpes.Add(HitEnum.punch);
        Sincronizar([DeviceEnum.Judge1, DeviceEnum.Judge2], []);
        // An empty vote list must not drop the row that now carries its point.
        Sincronizar([], []);
        Assert.Equal([(HitEnum.punch, "1,2", true)], matriz.Linhas.Select(Normal));

        // A body vote that lapses leaves nothing; a sensor turning kick sits in the body column.
        Sincronizar([], [DeviceEnum.Judge3]);
        // The pending body vote adds a row; the next empty sync removes it.
        Assert.Equal(2, matriz.Linhas.Count);
        Sincronizar([], []);
        golpes.AddRange([HitEnum.turningBody, HitEnum.hit]);
        Sincronizar([], []);
        // turningBody lands in the body column without judges, and HitEnum.hit adds no row,
        // leaving two rows.
        Assert.Equal([(HitEnum.punch, "1,2", true), (HitEnum.body, "", true)], matriz.Linhas.Select(Normal));

        // Fourteen points: only the newest twelve rows stay; a new vote pushes out the oldest.
        golpes.AddRange(Enumerable.Repeat(HitEnum.head, 12));
        // Punch, body and twelve heads make 14 scored rows, so the oldest two fall away.
        Sincronizar([], []);
        Assert.All(matriz.Linhas, linha => Assert.Equal(HitEnum.head, linha.Golpe));
        Sincronizar([DeviceEnum.Judge2], []);
        Assert.Equal(12, matriz.Linhas.Count);
        // The new vote row goes last and pushes out the oldest head, leaving 11 heads.
        Assert.Equal((HitEnum.punch, "2", false), Normal(matriz.Linhas[^1]));
        Assert.All(matriz.Linhas.Take(11), linha => Assert.Equal(HitEnum.head, linha.Golpe));

        // An edit that takes points away rebuilds the scored rows.
        golpes.RemoveRange(1, golpes.Count - 1);
        // Only the first hit, the punch, is left; rebuilt scored rows carry no judges, and the
        // pending vote row stays last.
        Sincronizar([DeviceEnum.Judge2], []);
        Assert.Equal([(HitEnum.punch, "", true), (HitEnum.punch, "2", false)], matriz.Linhas.Select(Normal));
    }

    // A row as (technique, judge numbers, scored), which compares by content.
    private static (HitEnum, string, bool) Normal(LinhaDaMatrizDePontos linha) =>
        (linha.Golpe, string.Join(",", linha.Juizes.Select(juiz => (int)juiz)), linha.TemPonto);

    [Fact]
    public void Rounds_disputados_saem_do_log_com_os_pontos_de_cada_round()
    {
        MatchLog Log(int round, int azul, int vermelho) => new() { RoundNumber = round, TotalBluePoints = azul, TotalRedPoints = vermelho };
        List<MatchLog> logs = [Log(1, 0, 0), Log(1, 2, 0), Log(1, 5, 1), Log(2, 0, 0), Log(2, 0, 3), Log(2, 4, 3)];

        // Each round is reported with its closing totals, 5–1 and 4–3; the earlier logs of a round
        // do not appear.
        Assert.Equal([new RoundDisputado(1, 5, 1), new RoundDisputado(2, 4, 3)], ApresentacaoDoPlacar.RoundsDisputados(logs));
    }

    [Theory]
    [InlineData(MatchStatusEnum.RestTime, VictoryCriteriaEnum.Rounds, true)]
    [InlineData(MatchStatusEnum.RestTime, VictoryCriteriaEnum.Points, false)]
    [InlineData(MatchStatusEnum.Running, VictoryCriteriaEnum.Rounds, false)]
    public void Rounds_aparecem_so_no_intervalo_da_vitoria_por_rounds(MatchStatusEnum estado, VictoryCriteriaEnum criterio, bool mostra)
    {
        var luta = new CurrentMatch(new MatchConfiguration { VictoryCriteria = criterio }) { MatchStatus = estado };
        Assert.Equal(mostra, ApresentacaoDoPlacar.MostraRoundsNoIntervalo(luta));
    }

    [Fact]
    public void Edicao_do_placar_muda_a_copia_e_registra_cada_mudanca()
    {
        var luta = new CurrentMatch(new MatchConfiguration()) { BlueHits = [HitEnum.punch, HitEnum.body] };
        var edicao = new EdicaoDoPlacar(luta);

        edicao.Alterar(Azul, HitEnum.head, mais: true);
        edicao.Alterar(Azul, HitEnum.punch, mais: false);
        // Red has no punch to remove, so this call changes nothing and logs nothing, which is why
        // Red ends with a single log.
        edicao.Alterar(Vermelho, HitEnum.punch, mais: false);
        edicao.AlterarGamJeom(Vermelho, mais: true);

        Assert.Equal([HitEnum.body, HitEnum.head], edicao.Copia.BlueHits);
        Assert.Equal(1, edicao.Copia.RedGamJeom);
        Assert.Equal(2, edicao.Logs.Count(log => log.Athlete == Azul));
        var ultimo = Assert.Single(edicao.Logs, log => log.Athlete == Vermelho);
        // Red's gam-jeom was the last edit, so its log carries the copy's final totals.
        Assert.Equal((6, 0), (ultimo.TotalBluePoints, ultimo.TotalRedPoints));
        // The match passed in stays untouched; only Copia changes.
        Assert.Equal([HitEnum.punch, HitEnum.body], luta.BlueHits);
        Assert.Equal(0, luta.RedGamJeom);
    }

    [Theory]
    [InlineData(MatchStatusEnum.Paused, true)]
    [InlineData(MatchStatusEnum.RestTime, true)]
    [InlineData(MatchStatusEnum.NotInitialized, false)]
    [InlineData(MatchStatusEnum.Finished, false)]
    public void Retrato_gravado_e_lido_so_e_oferecido_para_luta_iniciada_e_nao_terminada(MatchStatusEnum estado, bool oferece)
    {
        var pasta = Pasta();
        new GuardaDeRetratoEmArquivo(pasta).Salvar(new RetratoDaLuta { MatchStatus = estado, CurrentRound = 2 });

        // A second guard on the same folder reads from disk, not from memory.
        var lido = new GuardaDeRetratoEmArquivo(pasta).Carregar();

        Assert.Equal(2, lido?.CurrentRound);
        // Only a started, unfinished bout (paused or resting here) is offered for resuming.
        Assert.Equal(oferece, RetomadaDeLuta.PodeRetomar(lido));
    }

    [Fact]
    public void Retrato_corrompido_le_como_nulo_e_nao_e_oferecido()
    {
        var pasta = Pasta();
        var guarda = new GuardaDeRetratoEmArquivo(pasta);
        guarda.Salvar(new RetratoDaLuta { MatchStatus = MatchStatusEnum.Paused });
        // Overwrites the single snapshot file with truncated JSON.
        File.WriteAllText(Directory.GetFiles(pasta).Single(), "{ \"MatchStatus\": ");

        var lido = guarda.Carregar();

        Assert.Null(lido);
        Assert.False(RetomadaDeLuta.PodeRetomar(lido));
        guarda.Apagar();
        // A second delete with no file left must not throw.
        guarda.Apagar();
        Assert.Empty(Directory.GetFiles(pasta));
    }

    [Fact]
    public void Guarda_em_segundo_plano_grava_o_pendente_ao_ser_descartada()
    {
        var interna = new GuardaQueSegura();
        var guarda = new GuardaDeRetratoEmSegundoPlano(interna);
        guarda.Salvar(new RetratoDaLuta { CurrentRound = 1 });
        // Waits until the writer is blocked inside the first Salvar, so the second snapshot stays
        // pending.
        Assert.True(interna.Gravando.Wait(TimeSpan.FromSeconds(5)));
        guarda.Salvar(new RetratoDaLuta { CurrentRound = 2 });

        // The writer is held until Dispose has begun, so only Dispose can write the pending one.
        var descarte = Task.Run(guarda.Dispose);
        // Gives Dispose time to begin before the writer is let go.
        Thread.Sleep(200);
        interna.Liberar.Set();
        Assert.True(descarte.Wait(TimeSpan.FromSeconds(5)));

        // The pending snapshot is written after the first rather than lost.
        Assert.Equal([1, 2], interna.Gravados.Select(retrato => retrato.CurrentRound));
    }

    private static string Pasta() => Directory.CreateTempSubdirectory("placar-tests").FullName;

    /// <summary>
    /// Records what it is given; its first write waits for Liberar.
    /// </summary>
    private sealed class GuardaQueSegura : IGuardaDeRetrato
    {
        public ManualResetEventSlim Gravando { get; } = new();
        public ManualResetEventSlim Liberar { get; } = new();
        public List<RetratoDaLuta> Gravados { get; } = [];

        public void Salvar(RetratoDaLuta retrato)
        {
            Gravados.Add(retrato);
            Gravando.Set();
            // Liberar stays set once set, so only writes started before the release block here.
            Liberar.Wait();
        }

        /// <summary>
        /// Null until something has been written.
        /// </summary>
        public RetratoDaLuta? Carregar() => Gravados.LastOrDefault();

        public void Apagar() => Gravados.Clear();
    }
}
