/*
 * Holds the video replay dialog texts in three languages, one constant-returning class per
 * language implementing ILabelsReplay; Pergunta, BotaoAzul and BotaoVermelho each take one {0}
 * argument.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

public class LabelsReplayPortuguese : ILabelsReplay
{
    public string Titulo => "Replay de Vídeo";
    public string Azul => "Azul";
    public string Vermelho => "Vermelho";
    /// <summary>
    /// The text sets out three answers, yes, no and cancel, each with its outcome, so it only reads
    /// right in a dialog that offers those three buttons; with this class's Azul value as {0}, it
    /// begins "Replay de vídeo pedido pelo Azul."
    /// </summary>
    public string Pergunta => "Replay de vídeo pedido pelo {0}.\n\nO pedido foi aceito?\nSim: aceito, abre o editor do placar.\nNão: recusado.\nCancelar: anula o pedido.";
    public string BotaoAzul => "Replay Azul ({0})";
    public string BotaoVermelho => "Replay Vermelho ({0})";
}

public class LabelsReplaySpanish : ILabelsReplay
{
    public string Titulo => "Repetición de Video";
    public string Azul => "Azul";
    public string Vermelho => "Rojo";
    public string Pergunta => "Repetición de video solicitada por el {0}.\n\n¿Se aceptó la solicitud?\nSí: aceptada, abre el editor del marcador.\nNo: rechazada.\nCancelar: anula la solicitud.";
    public string BotaoAzul => "Repetición Azul ({0})";
    public string BotaoVermelho => "Repetición Rojo ({0})";
}

public class LabelsReplayEnglish : ILabelsReplay
{
    public string Titulo => "Video Replay";
    public string Azul => "Blue";
    public string Vermelho => "Red";
    public string Pergunta => "Video replay requested by {0}.\n\nWas the request accepted?\nYes: accepted, opens the score editor.\nNo: refused.\nCancel: withdraws the request.";
    public string BotaoAzul => "Blue Replay ({0})";
    public string BotaoVermelho => "Red Replay ({0})";
}
