/*
 * Two read-only texts, chosen per language through Language.GetLabelsWinner.
 */
namespace CrossCutting.Settings.Labels.Interfaces;

public interface ILabelsWinner
{
    string Vitory { get; }
    string Winner { get; }
}
