namespace CrossCutting.Settings.Labels.Interfaces;

/// <summary>
/// Texts of the late gam-jeom window (FrmGamJeomTardio).
/// </summary>
public interface ILabelsGamJeomTardio
{
    string Titulo { get; }
    string Pergunta { get; }

    /// <summary>{0}: the number of points.</summary>
    string Pontos { get; }

    string UmPonto { get; }
    string Cancelar { get; }
}
