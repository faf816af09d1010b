/*
 * Supplies the three log window texts in Portuguese, Spanish and English, one class per language
 * implementing ILabelsLogs; every property is expression-bodied and returns the same fixed literal
 * on each read, so nothing is stored.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

public class LabelsLogsPortuguese : ILabelsLogs
{
    public string Titulo => "Registro do programa";
    public string SemRegistros => "Nenhum registro até agora.";
    public string Fechar => "Fechar";
}

public class LabelsLogsSpanish : ILabelsLogs
{
    public string Titulo => "Registro del programa";
    public string SemRegistros => "Ningún registro hasta ahora.";
    public string Fechar => "Cerrar";
}

public class LabelsLogsEnglish : ILabelsLogs
{
    public string Titulo => "Program log";
    public string SemRegistros => "No entries yet.";
    public string Fechar => "Close";
}
