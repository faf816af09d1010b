using CrossCutting.Settings;

namespace CrossCutting.Patterns.ObserverPattern;

/// <summary>
/// Told of each frame a receiver reads, or of a change of connection (a null frame).
/// </summary>
public interface IObserver
{
    void Update(FrameRecept? frameRecept);
}
