using Domain.Enums;

namespace Domain.Entities;

/// <summary>
/// The operator's answer for a tied round: its winner, or a request to correct the score first.
/// </summary>
public sealed class RespostaDoRound
{
    public RespostaDoRound(AthleteWinnerEnum winner)
    {
        Winner = winner;
    }

    public AthleteWinnerEnum Winner { get; }

    public bool SolicitouCorrecao { get; private init; }

    public static RespostaDoRound Correcao() => new(AthleteWinnerEnum.None) { SolicitouCorrecao = true };
}
