// The link to the event's results system. Protocol (the project's own; HTTP + JSON, camelCase):
//
//   Pairing, at EnderecoDePareamento (a setting; 127.0.0.1 by default):
//     POST {pareamento}/parear  {"codigo":"ABCD-1234"}
//       200 {"url","quadra","evento","area"}   the court's address, with its token
//       404 {"mensagem"}                        unknown or already used code
//       429 {"mensagem"}                        too many failed attempts
//   The court's address is {servidor}/quadra/{token}; the token is its secret last segment
//   (ConfiguracaoWt.UrlMascarada hides it). Every call below answers 401 to an unknown or
//   revoked token.
//     GET  {url}             200 {"quadra","evento","area"}   connection test
//     GET  {url}/lutas       200 the court's bouts not yet decided: [{"numero","fase",
//                             "situacao":"Disponivel|Carregada|EmAndamento","nomeAzul","paisAzul",
//                             "nomeVermelho","paisVermelho","categoria","configuracao":{"rounds",
//                             "tempoRound","tempoDescanso","tempoGoldenRound" (seconds),
//                             "diferencaDePontos","maxGamJeom","criterioVitoria":"Points|Rounds"}}]
//                             (configuracao and each of its values may be missing)
//     POST {url}/resultados  {"numero","vencedor":"Blue|Red","decisao":"PTF|PTG|...",
//                             "pontosAzul","pontosVermelho","roundsAzul","roundsVermelho",
//                             "gamJeomAzul","gamJeomVermelho"}
//       200 accepted; 422 {"mensagem"} refused (unknown bout, already decided, result that does
//       not match its score).
//
// A decided bout's result is queued (Pendentes) and sent; a refused one moves to Recusados; one
// that cannot be sent stays queued and is sent again by a timer and on every contact.

using System.Net.Http.Json;
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using Domain.Entities;
using Domain.Enums;
using Domain.Rules;

namespace Service.Wt;

public sealed class ServicoWt
{
    private static readonly Lazy<ServicoWt> _instancia = new(() => new ServicoWt());

    public static ServicoWt Instancia => _instancia.Value;

    /// <summary>Where pairing codes are exchanged for a court's address.</summary>
    public static string EnderecoDePareamento { get; set; } = "http://127.0.0.1:5090";

    /// <summary>How often results that could not be sent are tried again.</summary>
    public static TimeSpan IntervaloDeReenvio { get; set; } = TimeSpan.FromSeconds(30);

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };

    private readonly object _trava = new();
    private readonly SemaphoreSlim _envio = new(1, 1);
    private readonly List<ResultadoWt> _pendentes = [];
    private readonly List<ResultadoWt> _recusados = [];
    // Court numbers (padded as CurrentMatch keeps them) of the bouts fetched from the results system,
    // kept in a file beside the configuration so that a restart still sends their results.
    private readonly Dictionary<string, string> _numerosDaQuadra = [];
    private readonly Timer _reenvio;
    private EstadoIntegracaoWt? _contato;
    private DateTime? _ultimoContato;
    private CurrentMatch? _luta;
    private ResultadoWt? _ultimoDaLuta;

    public ServicoWt()
    {
        Configuracao = ConfiguracaoWt.Carregar();
        try
        {
            _numerosDaQuadra = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(ArquivoDeNumeros)) ?? [];
        }
        catch (Exception erro) when (erro is IOException or JsonException or UnauthorizedAccessException)
        {
        }
        _reenvio = new Timer(_ => { if (Situacao.Pendentes > 0) _ = EnviarPendentesAsync(); },
            null, IntervaloDeReenvio, IntervaloDeReenvio);
    }

    public ConfiguracaoWt Configuracao { get; private set; }

    private static string ArquivoDeNumeros => Path.Combine(Path.GetDirectoryName(ConfiguracaoWt.Arquivo)!, "wt-lutas.json");

    public event Action<SituacaoWt>? SituacaoAlterada;

    public SituacaoWt Situacao
    {
        get
        {
            lock (_trava)
            {
                EstadoIntegracaoWt estado = !Configuracao.Habilitado ? EstadoIntegracaoWt.Desabilitada
                    : !Configuracao.Ativa ? EstadoIntegracaoWt.SemConfiguracao
                    : _contato ?? EstadoIntegracaoWt.Aguardando;
                return new SituacaoWt(estado, _ultimoContato, _pendentes.Count, _recusados.Count);
            }
        }
    }

    /// <summary>Saves the configuration (throws when it cannot) and starts a fresh contact state.</summary>
    public void AplicarConfiguracao(ConfiguracaoWt configuracao)
    {
        configuracao.Salvar();
        lock (_trava)
        {
            Configuracao = configuracao;
            _contato = null;
        }
        Avisar();
    }

    public async Task<ResultadoPareamentoWt> ParearAsync(string codigo)
    {
        var (resposta, corpo) = await ChamarAsync(HttpMethod.Post, EnderecoDePareamento.TrimEnd('/') + "/parear",
            new { codigo }).ConfigureAwait(false);
        try
        {
            return resposta.Estado switch
            {
                EstadoRespostaWt.Ok => JsonSerializer.Deserialize<ResultadoPareamentoWt>(corpo, Json)!
                    with { Estado = EstadoPareamentoWt.Pareado },
                EstadoRespostaWt.SemConexao => new(EstadoPareamentoWt.SemConexao, Mensagem: resposta.Mensagem),
                _ when resposta.Codigo == 429 => new(EstadoPareamentoWt.MuitasTentativas, Mensagem: resposta.Mensagem),
                EstadoRespostaWt.Recusado => new(EstadoPareamentoWt.Falhou, Mensagem: resposta.Mensagem),
                _ => new(EstadoPareamentoWt.Erro, Mensagem: resposta.Mensagem ?? $"HTTP {resposta.Codigo}"),
            };
        }
        catch (JsonException erro)
        {
            return new(EstadoPareamentoWt.Erro, Mensagem: erro.Message);
        }
    }

    /// <summary>Tests the given address, or the configured one when null.</summary>
    public async Task<RespostaWt> TestarConexaoAsync(string? url) =>
        (await ChamarDaQuadraAsync(HttpMethod.Get, url ?? Configuracao.Url, "").ConfigureAwait(false)).Resposta;

    public async Task<RespostaLutasWt> BuscarLutasAsync()
    {
        var (resposta, corpo) = await ChamarDaQuadraAsync(HttpMethod.Get, Configuracao.Url, "/lutas").ConfigureAwait(false);
        if (!resposta.Sucesso)
            return new RespostaLutasWt(resposta, []);

        try
        {
            List<LutaWt> lutas = JsonSerializer.Deserialize<List<LutaWt>>(corpo, Json) ?? [];
            lock (_trava)
            {
                foreach (LutaWt luta in lutas)
                    _numerosDaQuadra[CargaDeLutaWt.NormalizarNumero(luta.Numero)] = luta.Numero;
                File.WriteAllText(ArquivoDeNumeros, JsonSerializer.Serialize(_numerosDaQuadra));
            }
            return new RespostaLutasWt(resposta, lutas);
        }
        catch (JsonException erro)
        {
            return new RespostaLutasWt(new RespostaWt(EstadoRespostaWt.Erro, Mensagem: erro.Message), []);
        }
    }

    public void ReenviarRecusados()
    {
        lock (_trava)
        {
            _pendentes.AddRange(_recusados);
            _recusados.Clear();
        }
        Avisar();
        _ = EnviarPendentesAsync();
    }

    /// <summary>Follows the bout on screen: its result is sent once it is decided.</summary>
    public void DefinirLuta(CurrentMatch luta)
    {
        if (_luta is not null)
            _luta.PropertyChanged -= LutaAlterada;
        _luta = luta;
        _ultimoDaLuta = null;
        luta.PropertyChanged += LutaAlterada;
    }

    private void LutaAlterada(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(CurrentMatch.IsFinished) || sender is not CurrentMatch luta ||
            !luta.IsFinished || luta.AthleteWinner == AthleteWinnerEnum.None || !Configuracao.Ativa)
            return;

        lock (_trava)
        {
            // Only bouts loaded from the results system are sent, under the number the court knows.
            if (!_numerosDaQuadra.TryGetValue(CargaDeLutaWt.NormalizarNumero(luta.MatchNumber), out string? numero))
                return;

            var resultado = new ResultadoWt(numero, luta.AthleteWinner, CodigoDeDecisao.De(luta.MotivoVitoria),
                luta.TotalBluePoints, luta.TotalRedPoints, luta.BlueRoundsWin, luta.RedRoundsWin,
                luta.BlueGamJeom, luta.RedGamJeom);
            if (resultado == _ultimoDaLuta)
                return;

            // A decision reopened and changed before it was sent replaces the queued one.
            if (_ultimoDaLuta is not null)
                _pendentes.Remove(_ultimoDaLuta);
            _ultimoDaLuta = resultado;
            _pendentes.Add(resultado);
        }
        Avisar();
        _ = EnviarPendentesAsync();
    }

    private async Task EnviarPendentesAsync()
    {
        if (!Configuracao.Ativa)
            return;

        await _envio.WaitAsync().ConfigureAwait(false);
        try
        {
            ResultadoWt[] fila;
            lock (_trava)
                fila = [.. _pendentes];

            foreach (ResultadoWt resultado in fila)
            {
                var (resposta, _) = await ChamarDaQuadraAsync(HttpMethod.Post, Configuracao.Url, "/resultados",
                    resultado, enviarPendentes: false).ConfigureAwait(false);
                if (!resposta.Sucesso && resposta.Estado != EstadoRespostaWt.Recusado)
                    break;

                lock (_trava)
                {
                    _pendentes.Remove(resultado);
                    if (!resposta.Sucesso)
                        _recusados.Add(resultado);
                }
                Avisar();
            }
        }
        finally
        {
            _envio.Release();
        }
    }

    /// <summary>
    /// A call to a court's address. A call to the configured address sets the contact state, and
    /// once it succeeds the queued results are sent.
    /// </summary>
    private async Task<(RespostaWt Resposta, string Corpo)> ChamarDaQuadraAsync(
        HttpMethod metodo, string url, string caminho, object? corpo = null, bool enviarPendentes = true)
    {
        var chamada = await ChamarAsync(metodo, url.TrimEnd('/') + caminho, corpo).ConfigureAwait(false);
        if (url != Configuracao.Url)
            return chamada;

        lock (_trava)
        {
            _contato = chamada.Resposta.Estado switch
            {
                EstadoRespostaWt.Ok or EstadoRespostaWt.Recusado => EstadoIntegracaoWt.Conectada,
                EstadoRespostaWt.NaoAutorizado => EstadoIntegracaoWt.TokenInvalido,
                _ => EstadoIntegracaoWt.SemConexao,
            };
            if (_contato == EstadoIntegracaoWt.Conectada)
                _ultimoContato = DateTime.Now;
        }
        Avisar();

        if (chamada.Resposta.Sucesso && enviarPendentes && Situacao.Pendentes > 0)
            await EnviarPendentesAsync().ConfigureAwait(false);
        return chamada;
    }

    private static async Task<(RespostaWt Resposta, string Corpo)> ChamarAsync(HttpMethod metodo, string url, object? corpo)
    {
        try
        {
            using var pedido = new HttpRequestMessage(metodo, url)
            {
                Content = corpo is null ? null : JsonContent.Create(corpo, options: Json),
            };
            using HttpResponseMessage resposta = await Http.SendAsync(pedido).ConfigureAwait(false);
            string texto = await resposta.Content.ReadAsStringAsync().ConfigureAwait(false);
            int codigo = (int)resposta.StatusCode;
            EstadoRespostaWt estado = resposta.IsSuccessStatusCode ? EstadoRespostaWt.Ok
                : codigo is 401 or 403 ? EstadoRespostaWt.NaoAutorizado
                : codigo is >= 400 and < 500 ? EstadoRespostaWt.Recusado
                : EstadoRespostaWt.Erro;
            return (new RespostaWt(estado, codigo, estado == EstadoRespostaWt.Ok ? null : LerMensagem(texto)), texto);
        }
        catch (Exception erro) when (erro is HttpRequestException or TaskCanceledException or InvalidOperationException or UriFormatException)
        {
            return (new RespostaWt(EstadoRespostaWt.SemConexao, Mensagem: erro.Message), string.Empty);
        }
    }

    private static string? LerMensagem(string texto)
    {
        try
        {
            return JsonDocument.Parse(texto).RootElement.GetProperty("mensagem").GetString();
        }
        catch (Exception erro) when (erro is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            return null;
        }
    }

    private void Avisar() => SituacaoAlterada?.Invoke(Situacao);

    private sealed record ResultadoWt(string Numero, AthleteWinnerEnum Vencedor, string Decisao,
        int PontosAzul, int PontosVermelho, int RoundsAzul, int RoundsVermelho, int GamJeomAzul, int GamJeomVermelho);
}
