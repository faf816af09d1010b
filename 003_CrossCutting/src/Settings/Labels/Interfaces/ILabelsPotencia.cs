namespace CrossCutting.Settings.Labels.Interfaces;

/// <summary>
/// Texts of the sensors' power window (FrmPotencia).
/// </summary>
public interface ILabelsPotencia
{
    string Titulo { get; }
    string Sensor { get; }
    string Nivel { get; }
    string UltimosGolpes { get; }
    string CorpoAzul { get; }
    string CorpoVermelho { get; }
    string CabecaAzul { get; }
    string CabecaVermelha { get; }
    string Fechar { get; }
}
