/*
 * Reads the country list from an embedded CSV on first use and builds small flag images cached by
 * file name, ignoring case. Lazy keeps the parsed list for every later call. The dictionary keeps
 * each flag, including a failed load stored as null, so a missing flag is not tried again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Application.Services;

public sealed record CountryInfo(string CountryName, string Code, string FlagFileName);

/// <summary>
/// Countries from the embedded list Resources/Paises.csv (code;name;flag file); the flags are
/// resources under Resources/Flag.
/// </summary>
public static class CountryFlagService
{
    /// <summary>
    /// Decoded width in pixels; with no height set, the height keeps the flag's proportions.
    /// </summary>
    private const int LarguraDaMiniatura = 24;

    private static readonly Lazy<IReadOnlyList<CountryInfo>> Paises = new(LerPaises);
    private static readonly ConcurrentDictionary<string, ImageSource?> Miniaturas = new(StringComparer.OrdinalIgnoreCase);

    public static IReadOnlyList<CountryInfo> GetAllCountries() => Paises.Value;

    public static ImageSource? ObterMiniatura(string flagFileName)
    {
        if (string.IsNullOrWhiteSpace(flagFileName))
            return null;

        return Miniaturas.GetOrAdd(flagFileName, CriarMiniatura);
    }

    private static ImageSource? CriarMiniatura(string flagFileName)
    {
        try
        {
            var imagem = new BitmapImage();
            imagem.BeginInit();
            imagem.UriSource = new Uri($"pack://application:,,,/Resources/Flag/{flagFileName}", UriKind.Absolute);
            imagem.DecodePixelWidth = LarguraDaMiniatura;
            // OnLoad reads the whole image during EndInit, and Freeze lets the cached image be
            // used from any thread.
            imagem.CacheOption = BitmapCacheOption.OnLoad;
            imagem.EndInit();
            imagem.Freeze();
            return imagem;
        }
        catch
        {
            return null;
        }
    }

    private static IReadOnlyList<CountryInfo> LerPaises()
    {
        using Stream? stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Paises.csv");
        if (stream is null)
            return [];

        using var leitor = new StreamReader(stream);
        // TrimEntries also drops the carriage return of CRLF lines; a line "XX;Name;xx.png"
        // becomes CountryInfo("Name", "XX", "xx.png"), and lines without exactly three fields are
        // skipped.
        return leitor.ReadToEnd()
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(linha => linha.Split(';'))
            .Where(campos => campos.Length == 3)
            .Select(campos => new CountryInfo(campos[1], campos[0], campos[2]))
            .ToList();
    }
}
