/*
 * Declares nine get-only column heading texts, each named with the Coluna prefix.
 */
namespace CrossCutting.Settings.Labels.Interfaces;

public interface ILabelsLogDaLuta
{
    string ColunaHora { get; }
    string ColunaRound { get; }
    string ColunaTempo { get; }
    string ColunaGolpe { get; }
    string ColunaAtleta { get; }
    string ColunaOrigem { get; }
    string ColunaEvento { get; }
    string ColunaPontos { get; }
    string ColunaPlacar { get; }
}
