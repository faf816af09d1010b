namespace CrossCutting.Settings.Labels.Interfaces;

public interface ILabelsReplay
{
    string Titulo { get; }
    string Azul { get; }
    string Vermelho { get; }
    // {0} the side that asked (Azul or Vermelho)
    string Pergunta { get; }
    // {0} replays left for that side
    string BotaoAzul { get; }
    string BotaoVermelho { get; }
}
