/*
 * Gives two scoreboard state words in three languages; the Portuguese and Spanish classes return
 * identical strings, yet each is its own class implementing ILabelsScore.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

public class LabelsScorePortuguese : ILabelsScore
{
    public string RestTime => "Descanso";
    public string Timeout => "Pausa";
}

public class LabelsScoreSpanish : ILabelsScore
{
    public string RestTime => "Descanso";
    public string Timeout => "Pausa";
}

public class LabelsScoreEnglish : ILabelsScore
{
    public string RestTime => "Rest";
    public string Timeout => "Time Out";
}
