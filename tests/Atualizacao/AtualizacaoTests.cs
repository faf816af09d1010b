/*
 * Runs the update checker against an in-process feed server that serves a three-byte installer. A
 * newer feed version must be reported and downloadable, the same version must be reported as up to
 * date, and a closed feed must be reported as a failure with an error. The checker's feed address
 * and download folder are static, so each test redirects them, and Dispose restores them and
 * deletes the temporary folder.
 */
using FeedDeAtualizacao;
using Service;

namespace Tests.Atualizacao;

public sealed class AtualizacaoTests : IDisposable
{
    private readonly string _feedOriginal = VerificadorDeAtualizacao.EnderecoDoFeed;
    private readonly string _pastaOriginal = VerificadorDeAtualizacao.PastaDeDownload;
    private readonly string _pasta = Directory.CreateTempSubdirectory("atualizacao").FullName;

    public AtualizacaoTests() => VerificadorDeAtualizacao.PastaDeDownload = Path.Combine(_pasta, "baixado");

    public void Dispose()
    {
        VerificadorDeAtualizacao.EnderecoDoFeed = _feedOriginal;
        VerificadorDeAtualizacao.PastaDeDownload = _pastaOriginal;
        Directory.Delete(_pasta, true);
    }

    private ServidorDeFeed Feed(string versao)
    {
        // The space in the name makes the feed escape it in the link and unescape it when serving
        // the file.
        string instalador = Path.Combine(_pasta, "Setup 2.exe");
        File.WriteAllBytes(instalador, [7, 8, 9]);
        ServidorDeFeed feed = new(versao, "Correções", instalador);
        VerificadorDeAtualizacao.EnderecoDoFeed = feed.Endereco;
        return feed;
    }

    [Fact]
    public async Task VersaoMaisNovaEhEncontradaEBaixada()
    {
        using ServidorDeFeed feed = Feed("1.2");
        VerificadorDeAtualizacao verificador = new();

        ResultadoDaAtualizacao resultado = await verificador.VerificarAsync(new Version(1, 1, 9, 0));

        Assert.Equal(SituacaoDaAtualizacao.NovaVersaoDisponivel, resultado.Situacao);
        Assert.Equal((new Version(1, 2), "Correções"), (resultado.VersaoMaisRecente, resultado.Notas));
        string baixado = await verificador.BaixarInstaladorAsync(resultado.Instalador!);
        // Matching the three bytes written by Feed shows the file was fetched through the feed's
        // link.
        Assert.Equal([7, 8, 9], File.ReadAllBytes(baixado));
    }

    [Fact]
    public async Task MesmaVersaoEstaEmDia()
    {
        using ServidorDeFeed feed = Feed("1.0.0");

        ResultadoDaAtualizacao resultado = await new VerificadorDeAtualizacao().VerificarAsync(new Version(1, 0, 0, 0));

        Assert.Equal(SituacaoDaAtualizacao.EmDia, resultado.Situacao);
        Assert.Null(resultado.Instalador);
    }

    [Fact]
    public async Task FeedInalcancavelEhFalha()
    {
        string endereco;
        // Starting and disposing the feed yields a loopback address where nothing answers any
        // more.
        using (ServidorDeFeed fechado = Feed("9.0"))
        {
            endereco = fechado.Endereco;
        }
        VerificadorDeAtualizacao.EnderecoDoFeed = endereco;

        ResultadoDaAtualizacao resultado = await new VerificadorDeAtualizacao().VerificarAsync(new Version(1, 0));

        Assert.Equal(SituacaoDaAtualizacao.Falhou, resultado.Situacao);
        Assert.False(string.IsNullOrEmpty(resultado.Erro));
    }
}
