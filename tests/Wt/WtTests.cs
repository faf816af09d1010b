/*
 * Tests the link between the scoring program and the results server, using an in-process server
 * that reads bouts from a JSON file. The constructor points the static configuration file,
 * database path and pairing address into a new temporary folder and starts the server. Dispose
 * restores those statics and deletes the folder. Each test pairs with court 1 and saves an enabled
 * configuration. It then fetches bouts, finishes bouts on screen through Decidir, and calls
 * TestarConexaoAsync, after which the queue counters show the results as sent, pending or refused.
 */
using Data;
using Domain.Entities;
using Domain.Enums;
using Microsoft.Data.Sqlite;
using Service.Wt;
using ServidorWt;

namespace Tests.Wt;

/// <summary>The results system link against its stand-in server on a free loopback port.</summary>
public sealed class WtTests : IDisposable
{
    /// <summary>
    /// Court 1 (area A) holds bout "7", configured as 2 rounds of 90 seconds won by rounds, and
    /// bout "102", whose situation "Outra" is expected to come back as Desconhecida. Court 2 holds
    /// "201", which a court-1 fetch must leave out. Tests rewrite this file to change what the
    /// server knows.
    /// </summary>
    private const string Lutas = """
        {"evento":"Aberto","quadras":[
          {"quadra":1,"area":"A","lutas":[
            {"numero":"7","fase":"Final","situacao":"Carregada","nomeAzul":"Ana","paisAzul":"BRA","nomeVermelho":"Eva",
             "paisVermelho":"ARG","categoria":"-57","configuracao":{"rounds":2,"tempoRound":90,"criterioVitoria":"Rounds"}},
            {"numero":"102","situacao":"Outra","nomeAzul":"Bia","nomeVermelho":"Lia"}]},
          {"quadra":2,"area":"B","lutas":[{"numero":"201","nomeAzul":"Rui","nomeVermelho":"Ivo"}]}]}
        """;

    /// <summary>
    /// Field initializers run before the constructor body, so these capture the static values
    /// before the constructor redirects them, and Dispose can put them back.
    /// </summary>
    private readonly string _configuracaoOriginal = ConfiguracaoWt.Arquivo;
    private readonly string _bancoOriginal = BaseContext.CaminhoBanco;
    private readonly string _pareamentoOriginal = ServicoWt.EnderecoDePareamento;
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder, configuration
    /// file, database and bout file.
    /// </summary>
    private readonly string _pasta = Directory.CreateTempSubdirectory("wt").FullName;
    private readonly string _dados;
    private readonly Servidor _servidor;
    private readonly ServicoWt _servico;

    public WtTests()
    {
        ConfiguracaoWt.Arquivo = Path.Combine(_pasta, "wt.json");
        BaseContext.CaminhoBanco = Path.Combine(_pasta, "banco.db");
        _dados = Path.Combine(_pasta, "lutas.json");
        File.WriteAllText(_dados, Lutas);
        // The server must be started before its Endereco becomes the pairing address. The service
        // is created last so it loads configuration from the redirected file.
        _servidor = new Servidor(_dados);
        _servidor.Iniciar();
        ServicoWt.EnderecoDePareamento = _servidor.Endereco;
        _servico = new ServicoWt();
    }

    public void Dispose()
    {
        // ClearAllPools drops pooled SQLite connections that can keep banco.db open and block the
        // recursive delete.
        _servidor.Dispose();
        ConfiguracaoWt.Arquivo = _configuracaoOriginal;
        BaseContext.CaminhoBanco = _bancoOriginal;
        ServicoWt.EnderecoDePareamento = _pareamentoOriginal;
        SqliteConnection.ClearAllPools();
        Directory.Delete(_pasta, true);
    }

    [Fact]
    public async Task PareamentoTrocaOCodigoPeloEnderecoDaQuadraUmaVezSo()
    {
        // Codes are issued per court. A code in the wrong shape normalizes to null, while a
        // lowercased code with spaces instead of dashes normalizes back to a usable form.
        string codigo = _servidor.EmitirCodigo(1);
        Assert.Null(PareadorWt.NormalizarCodigo("ABC-123"));

        ResultadoPareamentoWt pareado = await _servico.ParearAsync(PareadorWt.NormalizarCodigo(codigo.ToLower().Replace("-", " "))!);
        Assert.Equal((EstadoPareamentoWt.Pareado, 1, "Aberto", "A"), (pareado.Estado, pareado.Quadra, pareado.Evento, pareado.Area));
        Assert.StartsWith(_servidor.Endereco + "/quadra/", pareado.Url);

        // A code is accepted once only; reusing it fails with a message.
        ResultadoPareamentoWt repetido = await _servico.ParearAsync(codigo);
        Assert.Equal(EstadoPareamentoWt.Falhou, repetido.Estado);
        Assert.False(string.IsNullOrEmpty(repetido.Mensagem));

        // The reused code was the first failure; once the attempts run out, even a good code is refused.
        for (int falha = 1; falha < Servidor.MaxTentativas; falha++)
            await _servico.ParearAsync("AAAA-AAAA");
        Assert.Equal(EstadoPareamentoWt.MuitasTentativas, (await _servico.ParearAsync(_servidor.EmitirCodigo(1))).Estado);

        // With the server stopped, the result is SemConexao rather than Falhou.
        _servidor.Parar();
        Assert.Equal(EstadoPareamentoWt.SemConexao, (await _servico.ParearAsync(_servidor.EmitirCodigo(1))).Estado);
    }

    [Fact]
    public async Task ConfiguracaoFicaNoArquivoComOTokenOcultoEFalhaAoGravarLanca()
    {
        Assert.Equal(EstadoIntegracaoWt.Desabilitada, _servico.Situacao.Estado);
        await ParearAsync();
        // The token is the last path segment of the paired URL.
        string token = _servico.Configuracao.Url.Split('/')[^1];

        // A fresh service reads the saved file back, and the masked URL hides the token. After
        // pairing, the state is Aguardando until the first contact.
        ConfiguracaoWt carregada = new ServicoWt().Configuracao;
        Assert.Equal((_servico.Configuracao.Url, 1, true), (carregada.Url, carregada.Quadra, carregada.Ativa));
        Assert.DoesNotContain(token, carregada.UrlMascarada);
        Assert.Equal(EstadoIntegracaoWt.Aguardando, _servico.Situacao.Estado);

        // Pointing the file path at a directory makes saving throw, and the earlier active
        // configuration stays in effect.
        ConfiguracaoWt.Arquivo = _pasta;
        Assert.ThrowsAny<Exception>(() => _servico.AplicarConfiguracao(new ConfiguracaoWt()));
        Assert.True(_servico.Configuracao.Ativa);
    }

    [Fact]
    public async Task TesteDeConexaoReconheceOTokenRevogado()
    {
        await ParearAsync();
        // A successful test moves the state to Conectada and records the time of last contact.
        Assert.True((await _servico.TestarConexaoAsync(null)).Sucesso);
        Assert.Equal(EstadoIntegracaoWt.Conectada, _servico.Situacao.Estado);
        Assert.NotNull(_servico.Situacao.UltimoContato);

        // Once court 1's token is revoked, the server answers NaoAutorizado and the service marks
        // the token invalid.
        _servidor.Revogar(1);
        Assert.Equal(EstadoRespostaWt.NaoAutorizado, (await _servico.TestarConexaoAsync(null)).Estado);
        Assert.Equal(EstadoIntegracaoWt.TokenInvalido, _servico.Situacao.Estado);
    }

    [Fact]
    public async Task LutasDaQuadraSaoGravadasComoLutasAtivasEAplicamSuasRegras()
    {
        await ParearAsync();
        RespostaLutasWt resposta = await _servico.BuscarLutasAsync();
        Assert.True(resposta.Resposta.Sucesso);
        // Only court 1's bouts come back, in file order.
        Assert.Equal(["7", "102"], resposta.Lutas.Select(l => l.Numero));
        Assert.Equal([SituacaoLutaWt.Carregada, SituacaoLutaWt.Desconhecida], resposta.Lutas.Select(l => l.Situacao));

        LutaWt luta = resposta.Lutas[0];
        using (BaseContext context = new())
        {
            // Recording the same bout twice, with a changed name, leaves one Fight that carries
            // the later name. The number "7" is stored padded as "007".
            CargaDeLutaWt.Gravar(context, luta, DateTime.Now);
            CargaDeLutaWt.Gravar(context, luta with { NomeAzul = "Ana Maria" }, DateTime.Now);
        }
        using (BaseContext context = new())
        {
            Fight fight = Assert.Single(context.Fights);
            Assert.Equal(("007", "Ana Maria", "BRA", "Eva", "ARG", true),
                (fight.MatchNumber, fight.BlueAthleteName, fight.BlueSigla, fight.RedAthleteName, fight.RedSigla, fight.IsActive));
        }

        // The screen uses 3 rounds of 2 minutes, body level 40 and a points win. Applying the bout
        // keeps its 2 rounds, 90 s (1:30) and win by rounds, and leaves body level 40, which the
        // bout does not set. It returns a new object, so tela.Rounds stays 3.
        var tela = new MatchConfiguration
        {
            Rounds = 3, RoundTime = new DateTime().AddMinutes(2), BodyLevel = 40, VictoryCriteria = VictoryCriteriaEnum.Points,
        };
        MatchConfiguration aplicada = CargaDeLutaWt.AplicarConfiguracao(luta.Configuracao, tela);
        Assert.Equal((2, 1, 30, 40, VictoryCriteriaEnum.Rounds, 3),
            (aplicada.Rounds, aplicada.RoundTime.Minute, aplicada.RoundTime.Second, aplicada.BodyLevel, aplicada.VictoryCriteria, tela.Rounds));
        // The bout and the screen diverge until the bout is applied, and a bout without
        // configuration never diverges.
        Assert.True(CargaDeLutaWt.ConfiguracaoDiverge(luta.Configuracao, tela));
        Assert.False(CargaDeLutaWt.ConfiguracaoDiverge(luta.Configuracao, aplicada));
        Assert.False(CargaDeLutaWt.ConfiguracaoDiverge(null, tela));
    }

    [Fact]
    public async Task ResultadoAceitoSaiDaFilaEUmaLutaQueAQuadraNaoConheceNaoEEnviada()
    {
        await ParearAsync();
        await _servico.BuscarLutasAsync();

        // The loaded bouts do not include "999", so its result is not queued.
        Decidir("999", AthleteWinnerEnum.Blue, 5, 2);
        Assert.Equal(0, _servico.Situacao.Pendentes);

        CurrentMatch luta = Decidir("007", AthleteWinnerEnum.Blue, 5, 2);
        // Raising IsFinished a second time leaves nothing pending or refused.
        luta.OnPropertyChanged(nameof(CurrentMatch.IsFinished));
        await _servico.TestarConexaoAsync(null);

        Assert.Equal((0, 0), (_servico.Situacao.Pendentes, _servico.Situacao.Recusados));
        // Once the server accepts a result, that bout drops out of the court's list.
        Assert.Equal(["102"], (await _servico.BuscarLutasAsync()).Lutas.Select(l => l.Numero));
    }

    [Fact]
    public async Task ResultadoRecusadoVaiParaRecusadosEVoltaAFilaAoSerReenviado()
    {
        await ParearAsync();
        await _servico.BuscarLutasAsync();

        // The bout leaves the results system's data before its result arrives.
        File.WriteAllText(_dados, Lutas.Replace("\"102\"", "\"103\""));
        // The server no longer knows "102", so the result is refused rather than left pending.
        Decidir("102", AthleteWinnerEnum.Red, 1, 4);
        await _servico.TestarConexaoAsync(null);
        Assert.Equal((0, 1), (_servico.Situacao.Pendentes, _servico.Situacao.Recusados));

        File.WriteAllText(_dados, Lutas);
        // Refused results are put back in the queue and sent by the next connection test.
        _servico.ReenviarRecusados();
        await _servico.TestarConexaoAsync(null);
        Assert.Equal((0, 0), (_servico.Situacao.Pendentes, _servico.Situacao.Recusados));
    }

    [Fact]
    public async Task ResultadoFicaPendenteComOServidorForaEEEnviadoQuandoEleVolta()
    {
        await ParearAsync();
        await _servico.BuscarLutasAsync();
        _servidor.Parar();

        // With no server, the result waits in the queue and the state becomes SemConexao.
        Decidir("007", AthleteWinnerEnum.Blue, 5, 2);
        Assert.Equal(EstadoRespostaWt.SemConexao, (await _servico.TestarConexaoAsync(null)).Estado);
        Assert.Equal((EstadoIntegracaoWt.SemConexao, 1), (_servico.Situacao.Estado, _servico.Situacao.Pendentes));

        // The restarted server is reached again, and the successful test also empties the queue.
        _servidor.Iniciar();
        Assert.True((await _servico.TestarConexaoAsync(null)).Sucesso);
        Assert.Equal((0, 0), (_servico.Situacao.Pendentes, _servico.Situacao.Recusados));
    }

    [Fact]
    public async Task LutaListadaAntesDeReiniciarAindaTemOResultadoEnviado()
    {
        await ParearAsync();
        await _servico.BuscarLutasAsync();

        // A fresh service, as after the program restarts, follows the bout on screen.
        var reiniciado = new ServicoWt();
        // This service never fetched bouts itself, so the list fetched before must outlive the
        // earlier instance.
        Decidir("007", AthleteWinnerEnum.Blue, 5, 2, reiniciado);
        await reiniciado.TestarConexaoAsync(null);

        Assert.Equal((0, 0), (reiniciado.Situacao.Pendentes, reiniciado.Situacao.Recusados));
        Assert.Equal(["102"], (await reiniciado.BuscarLutasAsync()).Lutas.Select(l => l.Numero));
    }

    private async Task ParearAsync()
    {
        ResultadoPareamentoWt pareado = await _servico.ParearAsync(_servidor.EmitirCodigo(1));
        // Saves the pairing's URL and court as an enabled configuration, which every test needs
        // before fetching or sending.
        _servico.AplicarConfiguracao(new ConfiguracaoWt { Url = pareado.Url!, Quadra = pareado.Quadra, Habilitado = true });
    }

    /// <summary>A bout on screen decided by points, as the match service ends it.</summary>
    private CurrentMatch Decidir(string numero, AthleteWinnerEnum vencedor, int azul, int vermelho, ServicoWt? servico = null)
    {
        // The bout is handed to the service before it finishes, so the service sees the Finished
        // status. The explicit IsFinished notification is what triggers its handling.
        var luta = new CurrentMatch(new MatchConfiguration()) { MatchNumber = numero, TotalBluePoints = azul, TotalRedPoints = vermelho };
        (servico ?? _servico).DefinirLuta(luta);
        luta.AthleteWinner = vencedor;
        luta.MotivoVitoria = MotivoVitoriaEnum.MaisPontos;
        luta.MatchStatus = MatchStatusEnum.Finished;
        luta.OnPropertyChanged(nameof(CurrentMatch.IsFinished));
        return luta;
    }
}
