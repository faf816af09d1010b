/*
 * Gives two words, Vitory and Winner, in three languages, one constant-returning class per
 * language implementing ILabelsWinner, whose member keeps the spelling Vitory.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

public class LabelsWinnerPortuguese : ILabelsWinner
{
    public string Vitory => "Vitória";
    public string Winner => "Vencedor";
}

public class LabelsWinnerSpanish : ILabelsWinner
{
    public string Vitory => "Victoria";
    public string Winner => "Ganador";
}

public class LabelsWinnerEnglish : ILabelsWinner
{
    public string Vitory => "Victory";
    public string Winner => "Winner";
}
