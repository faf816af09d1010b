using System.Text.Json;
using System.Text.Json.Serialization;

namespace Service.Wt;

/// <summary>
/// The court's address in the results system and its number, kept in a file in the application
/// data folder. The address's last path segment is the court's token (see ServicoWt).
/// </summary>
public sealed class ConfiguracaoWt
{
    /// <summary>Where the configuration is kept; tests point it at a temporary folder.</summary>
    public static string Arquivo { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScoreTaekwondo", "wt.json");

    public string Url { get; init; } = string.Empty;

    public int Quadra { get; init; }

    public bool Habilitado { get; init; }

    [JsonIgnore]
    public bool Ativa => Habilitado && UrlValida(Url) && QuadraValida(Quadra);

    /// <summary>The address with its token replaced by asterisks.</summary>
    [JsonIgnore]
    public string UrlMascarada
    {
        get
        {
            int barra = Url.LastIndexOf('/');
            return barra < 0 || barra == Url.Length - 1 || !UrlValida(Url) ? Url : Url[..(barra + 1)] + "****";
        }
    }

    public static string Normalizar(string? texto) => (texto ?? string.Empty).Trim().TrimEnd('/');

    public static bool UrlValida(string? url) =>
        Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) &&
        (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) &&
        uri.AbsolutePath.Trim('/').Length > 0;

    public static bool QuadraValida(int quadra) => quadra is >= 1 and <= 99;

    /// <summary>A missing or unreadable file gives an empty configuration.</summary>
    public static ConfiguracaoWt Carregar()
    {
        try
        {
            return JsonSerializer.Deserialize<ConfiguracaoWt>(File.ReadAllText(Arquivo)) ?? new ConfiguracaoWt();
        }
        catch (Exception erro) when (erro is IOException or JsonException or UnauthorizedAccessException)
        {
            return new ConfiguracaoWt();
        }
    }

    public void Salvar()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Arquivo)!);
        File.WriteAllText(Arquivo, JsonSerializer.Serialize(this));
    }
}
