namespace Domain.Enums;

/// <summary>
/// Stage of a video replay: none, waiting for the operator's answer, accepted or rejected.
/// </summary>
public enum EtapaDoReplayEnum
{
    Nenhuma = 0,
    Aguardando = 1,
    Aceito = 2,
    Rejeitado = 3,
}
