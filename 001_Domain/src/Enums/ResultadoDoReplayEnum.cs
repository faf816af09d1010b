/*
 * Two possible outcomes of a replay, numbered from one.
 */
namespace Domain.Enums;

public enum ResultadoDoReplayEnum
{
    /// <summary>
    /// The default value zero matches no member.
    /// </summary>
    Aceito = 1,
    Rejeitado = 2,
}
