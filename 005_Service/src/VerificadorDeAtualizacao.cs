// The update feed (the project's own format): an HTTP GET on EnderecoDoFeed answers a JSON object
//   { "versao": "1.2.0", "notas": "What changed, free text", "instalador": "instalador/Setup.exe" }
// "versao" is the newest version (two to four numbers); "instalador" is the installer's download
// address, absolute or relative to the feed's address.
using System.Net.Http.Json;

namespace Service;

public enum SituacaoDaAtualizacao
{
    EmDia,
    NovaVersaoDisponivel,
    Falhou,
}

/// <summary>
/// What a check found: the newer version with its notes and installer, "up to date", or the failure (Erro).
/// </summary>
public sealed record ResultadoDaAtualizacao(
    SituacaoDaAtualizacao Situacao,
    Version VersaoEmUso,
    Version? VersaoMaisRecente = null,
    string Notas = "",
    Uri? Instalador = null,
    string? Erro = null);

public class VerificadorDeAtualizacao
{
    private static readonly HttpClient Cliente = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>
    /// The feed's address; by default the stand-in feed on this machine (stubs/FeedDeAtualizacao).
    /// </summary>
    public static string EnderecoDoFeed { get; set; } = "http://127.0.0.1:5080/atualizacao";

    /// <summary>
    /// Where the installer is downloaded to before it is started.
    /// </summary>
    public static string PastaDeDownload { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScoreTaekwondo", "Atualizacao");

    public async Task<ResultadoDaAtualizacao> VerificarAsync(Version versaoEmUso, CancellationToken cancelamento = default)
    {
        try
        {
            Uri feed = new(EnderecoDoFeed);
            Feed? conteudo = await Cliente.GetFromJsonAsync<Feed>(feed, cancelamento);
            if (conteudo is null || !Version.TryParse(conteudo.Versao, out Version? maisRecente) || string.IsNullOrWhiteSpace(conteudo.Instalador))
            {
                return new(SituacaoDaAtualizacao.Falhou, versaoEmUso, Erro: "Feed sem versão ou instalador.");
            }

            return Completa(maisRecente) > Completa(versaoEmUso)
                ? new(SituacaoDaAtualizacao.NovaVersaoDisponivel, versaoEmUso, maisRecente, conteudo.Notas ?? "", new Uri(feed, conteudo.Instalador))
                : new(SituacaoDaAtualizacao.EmDia, versaoEmUso, maisRecente, conteudo.Notas ?? "");
        }
        catch (Exception erro)
        {
            return new(SituacaoDaAtualizacao.Falhou, versaoEmUso, Erro: erro.Message);
        }
    }

    /// <summary>
    /// Downloads the installer into PastaDeDownload and gives the file's path. Throws on failure.
    /// </summary>
    public async Task<string> BaixarInstaladorAsync(Uri instalador, CancellationToken cancelamento = default)
    {
        Directory.CreateDirectory(PastaDeDownload);
        string nome = Path.GetFileName(Uri.UnescapeDataString(instalador.AbsolutePath));
        string destino = Path.Combine(PastaDeDownload, string.IsNullOrEmpty(nome) ? "instalador.exe" : nome);

        using HttpResponseMessage resposta = await Cliente.GetAsync(instalador, HttpCompletionOption.ResponseHeadersRead, cancelamento);
        resposta.EnsureSuccessStatusCode();
        await using (FileStream arquivo = File.Create(destino))
        {
            await resposta.Content.CopyToAsync(arquivo, cancelamento);
        }

        return destino;
    }

    // 1.2 and 1.2.0.0 are the same version.
    private static Version Completa(Version v) => new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));

    // Read with the web defaults: names match case-insensitively.
    private sealed record Feed(string? Versao, string? Notas, string? Instalador);
}
