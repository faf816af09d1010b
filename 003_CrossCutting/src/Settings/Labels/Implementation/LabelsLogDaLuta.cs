/*
 * Provides the column headers of the bout log in three languages behind ILabelsLogDaLuta, one
 * fixed string per column. In English, Hora reads "Clock" and Tempo reads "Time", so those two
 * headers differ in every language.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

public class LabelsLogDaLutaPortuguese : ILabelsLogDaLuta
{
    public string ColunaHora => "Hora";
    public string ColunaRound => "Round";
    public string ColunaTempo => "Tempo";
    public string ColunaGolpe => "Golpe";
    public string ColunaAtleta => "Atleta";
    public string ColunaOrigem => "Origem";
    public string ColunaEvento => "Evento";
    public string ColunaPontos => "Pontos";
    public string ColunaPlacar => "Placar";
}

public class LabelsLogDaLutaSpanish : ILabelsLogDaLuta
{
    public string ColunaHora => "Hora";
    public string ColunaRound => "Asalto";
    public string ColunaTempo => "Tiempo";
    public string ColunaGolpe => "Golpe";
    public string ColunaAtleta => "Atleta";
    public string ColunaOrigem => "Origen";
    public string ColunaEvento => "Evento";
    public string ColunaPontos => "Puntos";
    public string ColunaPlacar => "Marcador";
}

public class LabelsLogDaLutaEnglish : ILabelsLogDaLuta
{
    public string ColunaHora => "Clock";
    public string ColunaRound => "Round";
    public string ColunaTempo => "Time";
    public string ColunaGolpe => "Technique";
    public string ColunaAtleta => "Athlete";
    public string ColunaOrigem => "Source";
    public string ColunaEvento => "Event";
    public string ColunaPontos => "Points";
    public string ColunaPlacar => "Score";
}
