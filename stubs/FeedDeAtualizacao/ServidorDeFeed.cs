// Stand-in of the update feed: a small HTTP server on 127.0.0.1 that serves the newest version,
// its notes and the installer file in the format written at the top of
// 005_Service/src/VerificadorDeAtualizacao.cs. GET /atualizacao gives the feed, GET /instalador/<name> the file.
// Tests start it in-process on a free loopback port; Program.Main runs it by hand.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace FeedDeAtualizacao;

public sealed class ServidorDeFeed : IDisposable
{
    private readonly HttpListener _ouvinte = new();
    private readonly string _versao;
    private readonly string _notas;
    private readonly string _instalador;

    /// <summary>The feed's address, e.g. http://127.0.0.1:5080/atualizacao.</summary>
    public string Endereco { get; }

    /// <param name="porta">0: a free loopback port.</param>
    public ServidorDeFeed(string versao, string notas, string caminhoDoInstalador, int porta = 0)
    {
        _versao = versao;
        _notas = notas;
        _instalador = caminhoDoInstalador;
        if (porta == 0)
        {
            using TcpListener livre = new(IPAddress.Loopback, 0);
            livre.Start();
            porta = ((IPEndPoint)livre.LocalEndpoint).Port;
        }

        _ouvinte.Prefixes.Add($"http://127.0.0.1:{porta}/");
        _ouvinte.Start();
        Endereco = $"http://127.0.0.1:{porta}/atualizacao";
        _ = Task.Run(AtenderAsync);
    }

    private async Task AtenderAsync()
    {
        while (_ouvinte.IsListening)
        {
            HttpListenerContext contexto;
            try
            {
                contexto = await _ouvinte.GetContextAsync();
            }
            catch (Exception) when (!_ouvinte.IsListening)
            {
                return;
            }

            using HttpListenerResponse resposta = contexto.Response;
            string nome = Path.GetFileName(_instalador);
            byte[] corpo;
            if (contexto.Request.Url!.AbsolutePath == "/atualizacao")
            {
                resposta.ContentType = "application/json";
                corpo = JsonSerializer.SerializeToUtf8Bytes(new
                {
                    versao = _versao,
                    notas = _notas,
                    instalador = "instalador/" + Uri.EscapeDataString(nome),
                });
            }
            else if (Uri.UnescapeDataString(contexto.Request.Url.AbsolutePath) == "/instalador/" + nome && File.Exists(_instalador))
            {
                resposta.ContentType = "application/octet-stream";
                corpo = await File.ReadAllBytesAsync(_instalador);
            }
            else
            {
                resposta.StatusCode = 404;
                corpo = [];
            }

            await resposta.OutputStream.WriteAsync(corpo);
        }
    }

    public void Dispose() => _ouvinte.Close();
}
