namespace CrossCutting.Settings.Labels.Interfaces;

public interface ILabelsRetomada
{
    string Titulo { get; }
    // {0} match number, {1} blue name, {2} red name, {3} round, {4} blue points, {5} red points, {6} time saved
    string LutaEncontrada { get; }
}
