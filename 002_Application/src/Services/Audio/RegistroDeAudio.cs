using System;
using System.IO;

namespace Application.Services.Audio;

/// <summary>The program's log: one line per entry, appended to a text file in the application data folder.</summary>
public static class RegistroDeAudio
{
    public static readonly string Caminho = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScoreTaekwondo", "programa.log");

    private static readonly object Trava = new();

    public static void Registrar(string mensagem)
    {
        try
        {
            lock (Trava)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Caminho)!);
                File.AppendAllText(Caminho, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {mensagem}{Environment.NewLine}");
            }
        }
        catch (Exception)
        {
            // Logging never stops the program.
        }
    }
}
