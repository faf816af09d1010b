using System.Text.Json;
using Domain.Entities;
using Domain.Rules;

namespace Service.Retomada;

/// <summary>
/// Keeps the snapshot of the bout as a JSON file in a folder. No operation throws.
/// </summary>
public sealed class GuardaDeRetratoEmArquivo : IGuardaDeRetrato
{
    public static string PastaPadrao { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScoreTaekwondo");

    private readonly string _pasta;
    private readonly string _arquivo;

    public GuardaDeRetratoEmArquivo(string pasta)
    {
        _pasta = pasta;
        _arquivo = Path.Combine(pasta, "retrato-da-luta.json");
    }

    public void Salvar(RetratoDaLuta retrato)
    {
        try
        {
            Directory.CreateDirectory(_pasta);
            // Written beside and moved over the old file, so a crash mid-write leaves the last
            // complete snapshot.
            var temporario = _arquivo + ".tmp";
            File.WriteAllText(temporario, JsonSerializer.Serialize(retrato));
            File.Move(temporario, _arquivo, overwrite: true);
        }
        catch
        {
        }
    }

    public RetratoDaLuta? Carregar()
    {
        try
        {
            return File.Exists(_arquivo) ? JsonSerializer.Deserialize<RetratoDaLuta>(File.ReadAllText(_arquivo)) : null;
        }
        catch
        {
            return null;
        }
    }

    public void Apagar()
    {
        try
        {
            File.Delete(_arquivo);
        }
        catch
        {
        }
    }
}
