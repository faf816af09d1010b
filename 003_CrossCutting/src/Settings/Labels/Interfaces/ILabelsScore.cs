/*
 * Two read-only texts, one implementation per language, returned by Language.GetLabelsScore.
 */
namespace CrossCutting.Settings.Labels.Interfaces;

public interface ILabelsScore
{
    string RestTime { get; }
    string Timeout { get; }
}
