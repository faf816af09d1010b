// Stand-in for the event's results system server, for the tests and for trying the program by
// hand on this machine (127.0.0.1 only). It speaks the protocol written at the top of
// 005_Service/src/Wt/ServicoWt.cs: it issues single-use pairing codes (failed attempts are
// limited), hands out token-checked court addresses (a token can be revoked), lists each court's
// bouts from the data file it is given (read on every request) and accepts or refuses results
// by checking them.

using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ServidorWt;

public sealed class Servidor : IDisposable
{
    public const int MaxTentativas = 5;

    private const string Alfabeto = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private static readonly string[] Decisoes = ["PTF", "PTG", "GDP", "SUP", "PUN", "RSC", "WDR", "DSQ", "DQB"];

    private readonly string _arquivo;
    private readonly HttpListener _ouvinte = new();
    private readonly object _trava = new();
    private readonly Dictionary<string, int> _codigos = [];
    private readonly Dictionary<string, int> _tokens = [];
    private readonly HashSet<string> _decididas = [];
    private int _falhas;
    private DateTime _bloqueadoAte;

    /// <summary>Port 0 takes a free one.</summary>
    public Servidor(string arquivoDeLutas, int porta = 0)
    {
        _arquivo = arquivoDeLutas;
        Porta = porta > 0 ? porta : PortaLivre();
        _ouvinte.Prefixes.Add($"http://127.0.0.1:{Porta}/");
    }

    public int Porta { get; }

    public string Endereco => $"http://127.0.0.1:{Porta}";

    public void Iniciar()
    {
        _ouvinte.Start();
        _ = Task.Run(OuvirAsync);
    }

    public void Parar() => _ouvinte.Stop();

    public void Dispose() => _ouvinte.Close();

    public string EmitirCodigo(int quadra)
    {
        string codigo = new(RandomNumberGenerator.GetItems<char>(Alfabeto, 8));
        codigo = $"{codigo[..4]}-{codigo[4..]}";
        lock (_trava)
            _codigos[codigo] = quadra;
        return codigo;
    }

    /// <summary>Revokes every token handed out for the court.</summary>
    public void Revogar(int quadra)
    {
        lock (_trava)
        {
            foreach (string token in _tokens.Where(t => t.Value == quadra).Select(t => t.Key).ToList())
                _tokens.Remove(token);
        }
    }

    public IEnumerable<int> Quadras() =>
        LerDados()["quadras"]!.AsArray().Select(q => (int)q!["quadra"]!);

    private async Task OuvirAsync()
    {
        while (_ouvinte.IsListening)
        {
            HttpListenerContext contexto;
            try
            {
                contexto = await _ouvinte.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException)
            {
                return;
            }
            _ = Task.Run(() => Atender(contexto));
        }
    }

    private void Atender(HttpListenerContext contexto)
    {
        int status;
        JsonNode resposta;
        try
        {
            string corpo = new StreamReader(contexto.Request.InputStream).ReadToEnd();
            (status, resposta) = Responder(contexto.Request.HttpMethod, contexto.Request.Url!.AbsolutePath, corpo);
        }
        catch (Exception e) when (e is System.Text.Json.JsonException or FormatException or InvalidOperationException)
        {
            (status, resposta) = Mensagem(400, "Pedido inválido: " + e.Message);
        }

        byte[] bytes = Encoding.UTF8.GetBytes(resposta.ToJsonString());
        contexto.Response.StatusCode = status;
        contexto.Response.ContentType = "application/json; charset=utf-8";
        contexto.Response.OutputStream.Write(bytes);
        contexto.Response.Close();
    }

    private (int, JsonNode) Responder(string metodo, string caminho, string corpo)
    {
        string[] partes = caminho.Trim('/').Split('/');
        if (metodo == "POST" && partes is ["parear"])
            return Parear(JsonNode.Parse(corpo)?["codigo"]?.GetValue<string>());

        if (partes.Length < 2 || partes[0] != "quadra")
            return Mensagem(404, "Caminho desconhecido");

        int quadra;
        lock (_trava)
        {
            if (!_tokens.TryGetValue(partes[1], out quadra))
                return Mensagem(401, "Token inválido ou revogado");
        }

        return (metodo, partes.Length > 2 ? partes[2] : "") switch
        {
            ("GET", "") => (200, DadosDaQuadra(quadra)),
            ("GET", "lutas") => (200, new JsonArray(Lutas(quadra)
                .Where(l => !Decidida(quadra, (string)l["numero"]!)).Select(l => l.DeepClone()).ToArray())),
            ("POST", "resultados") => Registrar(quadra, JsonNode.Parse(corpo)!),
            _ => Mensagem(404, "Caminho desconhecido"),
        };
    }

    private (int, JsonNode) Parear(string? codigo)
    {
        lock (_trava)
        {
            if (_falhas >= MaxTentativas)
            {
                if (DateTime.UtcNow < _bloqueadoAte)
                    return Mensagem(429, "Muitas tentativas; aguarde um minuto");
                _falhas = 0;
            }

            if (codigo is null || !_codigos.Remove(codigo, out int quadra))
            {
                if (++_falhas == MaxTentativas)
                    _bloqueadoAte = DateTime.UtcNow.AddMinutes(1);
                return Mensagem(404, "Código desconhecido ou já usado");
            }

            _falhas = 0;
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            _tokens[token] = quadra;
            JsonNode dados = DadosDaQuadra(quadra);
            dados["url"] = $"{Endereco}/quadra/{token}";
            return (200, dados);
        }
    }

    private (int, JsonNode) Registrar(int quadra, JsonNode r)
    {
        string numero = (string)r["numero"]!;
        if (!Lutas(quadra).Any(l => (string)l["numero"]! == numero))
            return Mensagem(422, $"Luta {numero} desconhecida nesta quadra");
        if (Decidida(quadra, numero))
            return Mensagem(422, $"Luta {numero} já tem resultado");

        string vencedor = (string)r["vencedor"]!;
        string decisao = (string)r["decisao"]!;
        if (vencedor is not ("Blue" or "Red"))
            return Mensagem(422, "Vencedor inválido");
        if (!Decisoes.Contains(decisao))
            return Mensagem(422, $"Decisão {decisao} desconhecida");

        bool azul = vencedor == "Blue";
        int Do(string campo, bool doAzul) => (int)r[campo + (doAzul ? "Azul" : "Vermelho")]!;
        bool maisPontos = Do("pontos", azul) > Do("pontos", !azul);
        bool maisRounds = Do("rounds", azul) > Do("rounds", !azul);
        if ((decisao == "PTG" && !maisPontos) || (decisao == "PTF" && !maisPontos && !maisRounds))
            return Mensagem(422, $"Vencedor não confere com o placar ({decisao})");

        lock (_trava)
        {
            if (!_decididas.Add($"{quadra}/{numero}"))
                return Mensagem(422, $"Luta {numero} já tem resultado");
        }
        Console.WriteLine($"Quadra {quadra}, luta {numero}: {vencedor} por {decisao}");
        return Mensagem(200, "Resultado registrado");
    }

    private bool Decidida(int quadra, string numero)
    {
        lock (_trava)
            return _decididas.Contains($"{quadra}/{numero}");
    }

    private JsonNode LerDados() => JsonNode.Parse(File.ReadAllText(_arquivo))!;

    private JsonNode? Quadra(JsonNode dados, int quadra) =>
        dados["quadras"]!.AsArray().FirstOrDefault(q => (int)q!["quadra"]! == quadra);

    private IEnumerable<JsonNode> Lutas(int quadra) =>
        Quadra(LerDados(), quadra)?["lutas"]?.AsArray().Select(l => l!) ?? [];

    private JsonNode DadosDaQuadra(int quadra)
    {
        JsonNode dados = LerDados();
        return new JsonObject
        {
            ["quadra"] = quadra,
            ["evento"] = (string?)dados["evento"],
            ["area"] = (string?)Quadra(dados, quadra)?["area"],
        };
    }

    private static (int, JsonNode) Mensagem(int status, string mensagem) =>
        (status, new JsonObject { ["mensagem"] = mensagem });

    private static int PortaLivre()
    {
        var sonda = new TcpListener(IPAddress.Loopback, 0);
        sonda.Start();
        int porta = ((IPEndPoint)sonda.LocalEndpoint).Port;
        sonda.Stop();
        return porta;
    }
}
