/*
 * Provides the resume-match prompt in three languages, one constant-returning class per language
 * implementing ILabelsRetomada; LutaEncontrada uses placeholders {0} to {6}, so a format call
 * needs at least seven arguments.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

public class LabelsRetomadaPortuguese : ILabelsRetomada
{
    public string Titulo => "Retomar Luta";
    /// <summary>
    /// Portuguese separates the two scores with "x", while Spanish and English use "-"; round 2
    /// with scores 5 and 3 reads "Round 2, placar 5 x 3".
    /// </summary>
    public string LutaEncontrada => "Foi encontrada uma luta em andamento que não foi encerrada.\n\nLuta {0}: {1} x {2}\nRound {3}, placar {4} x {5}\nSalva às {6}\n\nDeseja retomar esta luta?";
}

public class LabelsRetomadaSpanish : ILabelsRetomada
{
    public string Titulo => "Reanudar Combate";
    public string LutaEncontrada => "Se encontró un combate en curso que no fue terminado.\n\nCombate {0}: {1} vs {2}\nAsalto {3}, marcador {4} - {5}\nGuardado a las {6}\n\n¿Desea reanudar este combate?";
}

public class LabelsRetomadaEnglish : ILabelsRetomada
{
    public string Titulo => "Resume Match";
    public string LutaEncontrada => "A match in progress that was not finished was found.\n\nMatch {0}: {1} vs {2}\nRound {3}, score {4} - {5}\nSaved at {6}\n\nDo you want to resume this match?";
}
