using Data;
using Domain.Entities;

namespace Service.Wt;

/// <summary>A bout from the results system, brought into the local fights and the screen's rules.</summary>
public static class CargaDeLutaWt
{
    /// <summary>
    /// Stores the bout as an active fight, or updates the active fight with the same number
    /// (numbers padded to three digits, as the fights list keeps them).
    /// </summary>
    public static Fight Gravar(BaseContext context, LutaWt luta, DateTime now)
    {
        string numero = NormalizarNumero(luta.Numero);
        Fight? fight = context.Fights.FirstOrDefault(f => f.IsActive && f.MatchNumber == numero);
        if (fight is null)
        {
            fight = new Fight { MatchNumber = numero, IsActive = true, CreatedAt = now };
            context.Fights.Add(fight);
        }

        fight.BlueAthleteName = luta.NomeAzul;
        fight.RedAthleteName = luta.NomeVermelho;
        fight.BlueSigla = luta.PaisAzul;
        fight.RedSigla = luta.PaisVermelho;
        context.SaveChanges();
        return fight;
    }

    internal static string NormalizarNumero(string numero) => numero.Trim().PadLeft(3, '0');

    /// <summary>A copy of the screen's rules with the bout's own rules laid over them.</summary>
    public static MatchConfiguration AplicarConfiguracao(ConfiguracaoLutaWt? wt, MatchConfiguration tela) => new()
    {
        Rounds = wt?.Rounds ?? tela.Rounds,
        RoundTime = Tempo(wt?.TempoRound) ?? tela.RoundTime,
        RestTime = Tempo(wt?.TempoDescanso) ?? tela.RestTime,
        GoldenRoundTime = Tempo(wt?.TempoGoldenRound) ?? tela.GoldenRoundTime,
        KyeShiTime = tela.KyeShiTime,
        DifferentialScore = wt?.DiferencaDePontos ?? tela.DifferentialScore,
        MaxGamJeom = wt?.MaxGamJeom ?? tela.MaxGamJeom,
        GamJeomLateSeconds = tela.GamJeomLateSeconds,
        GamJeomLatePoints = tela.GamJeomLatePoints,
        CotaDeVideo = tela.CotaDeVideo,
        BodyLevel = tela.BodyLevel,
        HeadLevel = tela.HeadLevel,
        VictoryCriteria = wt?.CriterioVitoria ?? tela.VictoryCriteria,
    };

    /// <summary>True when the bout's rules would change any of the given ones.</summary>
    public static bool ConfiguracaoDiverge(ConfiguracaoLutaWt? wt, MatchConfiguration atual) =>
        Descrever(AplicarConfiguracao(wt, atual)) != Descrever(atual);

    public static string Descrever(MatchConfiguration c) => Descrever(new ConfiguracaoLutaWt
    {
        Rounds = c.Rounds,
        TempoRound = Segundos(c.RoundTime),
        TempoDescanso = Segundos(c.RestTime),
        TempoGoldenRound = Segundos(c.GoldenRoundTime),
        DiferencaDePontos = c.DifferentialScore,
        MaxGamJeom = c.MaxGamJeom,
        CriterioVitoria = c.VictoryCriteria,
    });

    /// <summary>Short text of the rules that are set, such as "3R 2:00 /1:00 GR 1:00 Δ20 GJ10 Rounds".</summary>
    public static string Descrever(ConfiguracaoLutaWt? c)
    {
        if (c is null)
            return string.Empty;

        string?[] partes =
        [
            c.Rounds is { } rounds ? $"{rounds}R" : null,
            c.TempoRound is { } round ? Texto(round) : null,
            c.TempoDescanso is { } descanso ? "/" + Texto(descanso) : null,
            c.TempoGoldenRound is { } golden ? "GR " + Texto(golden) : null,
            c.DiferencaDePontos is { } diferenca ? $"Δ{diferenca}" : null,
            c.MaxGamJeom is { } gamJeom ? $"GJ{gamJeom}" : null,
            c.CriterioVitoria?.ToString(),
        ];
        return string.Join(" ", partes.Where(p => p is not null));
    }

    // Times are kept as a time of day on the base date, read back through Minute and Second.
    private static DateTime? Tempo(int? segundos) => segundos is { } s ? new DateTime().AddSeconds(s) : null;

    private static int Segundos(DateTime tempo) => tempo.Minute * 60 + tempo.Second;

    private static string Texto(int segundos) => $"{segundos / 60}:{segundos % 60:00}";
}
