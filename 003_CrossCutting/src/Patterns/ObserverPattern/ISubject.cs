/*
 * Receivers tell attached observers of each frame, or send null on a change of connection.
 */
namespace CrossCutting.Patterns.ObserverPattern;

public interface ISubject
{
    void Attach(IObserver observer);

    void Detach(IObserver observer);

    void Notify(CrossCutting.Settings.FrameRecept? frameRecept);
}
