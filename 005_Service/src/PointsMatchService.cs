using Domain.Entities;
using Domain.Enums;

namespace Service;

/// <summary>
/// Victory by points: the rounds add up. A tie after the last round goes to the golden round,
/// where the first athlete to lead wins, and a golden round still tied to the tiebreak order.
/// </summary>
public sealed class PointsMatchService(CurrentMatch luta, bool hardwareTest, TimeProvider? tempo = null)
    : MatchServiceBase(luta, hardwareTest, tempo)
{
    protected override void FimDoRound()
    {
        MatchConfiguration configuracao = Luta.MatchConfiguration;
        AthleteWinnerEnum lider = Lider();
        if (!Luta.IsGoldenRound && Luta.CurrentRound < configuracao.Rounds)
        {
            Descansar();
        }
        else if (lider != AthleteWinnerEnum.None)
        {
            Propor(new(lider, MotivoVitoriaEnum.MaisPontos));
        }
        else if (!Luta.IsGoldenRound && configuracao.GoldenRoundTime.TimeOfDay > TimeSpan.Zero)
        {
            Descansar();
        }
        else
        {
            DecisaoDeDesempate desempate = Desempate();
            Propor(new(desempate.VencedorSugerido, desempate.Motivo));
        }
    }

    protected override void PrepararRound()
    {
        if (Luta.CurrentRound > Luta.MatchConfiguration.Rounds) Luta.IsGoldenRound = true;
    }

    protected override void Vencer(AthleteWinnerEnum vencedor, MotivoVitoriaEnum motivo) => Propor(new(vencedor, motivo));

    protected override PropostaDeResultado PropostaAtual() => Lider() is var lider && lider != AthleteWinnerEnum.None
        ? new(lider, MotivoVitoriaEnum.MaisPontos)
        : new(AthleteWinnerEnum.None, MotivoVitoriaEnum.NaoInformado);
}
