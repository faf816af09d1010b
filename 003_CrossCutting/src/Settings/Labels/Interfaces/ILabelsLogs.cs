namespace CrossCutting.Settings.Labels.Interfaces;

/// <summary>
/// Texts of the program's log window (FrmLogs).
/// </summary>
public interface ILabelsLogs
{
    string Titulo { get; }
    string SemRegistros { get; }
    string Fechar { get; }
}
