using Domain.Entities;
using Domain.Enums;

namespace Service;

/// <summary>
/// Victory by rounds: each round is scored apart and won on points; a tied round goes to the
/// operator with its tiebreak facts. Winning most of the rounds wins the bout.
/// </summary>
public sealed class RoundsMatchService(CurrentMatch luta, bool hardwareTest, TimeProvider? tempo = null)
    : MatchServiceBase(luta, hardwareTest, tempo)
{
    private bool _roundPendente;

    protected override void FimDoRound()
    {
        AthleteWinnerEnum lider = Lider();
        if (lider != AthleteWinnerEnum.None)
        {
            VencerRound(lider, MotivoVitoriaEnum.MaisPontos);
            return;
        }

        // Until the operator answers, the bout waits paused at the round's end; no answer leaves it
        // there, and Timeout or a correction asks again.
        _roundPendente = true;
        MudarEstado(MatchStatusEnum.Paused);
        DecisaoDeDesempate desempate = Desempate();
        Depois(() => PerguntarVencedor(desempate));
    }

    private void PerguntarVencedor(DecisaoDeDesempate desempate)
    {
        RespostaDoRound? resposta = RequestRoundWinner?.Invoke(desempate);
        Agir(() =>
        {
            if (!_roundPendente || resposta is null) return;

            if (resposta.SolicitouCorrecao)
            {
                Depois(() => SolicitarCorrecaoDoRound?.Invoke());
            }
            else if (resposta.Winner is AthleteWinnerEnum.Blue or AthleteWinnerEnum.Red)
            {
                VencerRound(resposta.Winner, resposta.Winner == desempate.VencedorSugerido
                    ? desempate.Motivo
                    : MotivoVitoriaEnum.DecisaoDeSuperioridade);
            }
        });
    }

    public override void ConcluirCorrecaoDoRound() => Agir(() =>
    {
        if (_roundPendente) FimDoRound();
    });

    /// <summary>
    /// The round is decided again from the edited score; a new winner stays in the rest.
    /// </summary>
    protected override void RoundEditadoNoDescanso() => FimDoRound();

    protected override void Vencer(AthleteWinnerEnum vencedor, MotivoVitoriaEnum motivo) => VencerRound(vencedor, motivo);

    private void VencerRound(AthleteWinnerEnum vencedor, MotivoVitoriaEnum motivo)
    {
        _roundPendente = false;
        // Decided again after going back to the bout: the round's earlier winner no longer counts.
        if (Luta.BlueRoundsWinList.Remove(Luta.CurrentRound)) Luta.BlueRoundsWin--;
        if (Luta.RedRoundsWinList.Remove(Luta.CurrentRound)) Luta.RedRoundsWin--;
        if (vencedor == AthleteWinnerEnum.Blue)
        {
            Luta.BlueRoundsWin++;
            Luta.BlueRoundsWinList = [.. Luta.BlueRoundsWinList, Luta.CurrentRound];
            Avisar(nameof(CurrentMatch.BlueRoundsWin));
        }
        else
        {
            Luta.RedRoundsWin++;
            Luta.RedRoundsWinList = [.. Luta.RedRoundsWinList, Luta.CurrentRound];
            Avisar(nameof(CurrentMatch.RedRoundsWin));
        }

        Registrar("Vencedor do round", vencedor, null, string.Empty, motivo);

        int configurados = Luta.MatchConfiguration.Rounds;
        if (Math.Max(Luta.BlueRoundsWin, Luta.RedRoundsWin) >= configurados / 2 + 1)
            Propor(new(vencedor, MotivoVitoriaEnum.RoundsVencidos));
        else if (Luta.CurrentRound >= configurados)
            Propor(PropostaAtual());
        else if (!Luta.IsRestTime)
            Descansar();
    }

    /// <summary>
    /// A new round starts from zero: points, techniques, hits and gam-jeoms.
    /// </summary>
    protected override void PrepararRound()
    {
        Luta.BlueHits = [];
        Luta.RedHits = [];
        Luta.BlueGamJeom = 0;
        Luta.RedGamJeom = 0;
        Luta.PontosDosGamJeomsAzul = [];
        Luta.PontosDosGamJeomsVermelho = [];
        Luta.TotalBluePoints = 0;
        Luta.TotalRedPoints = 0;
        Luta.AthleteWinning = AthleteWinnerEnum.None;
        Avisar("currentMatch");
    }

    protected override PropostaDeResultado PropostaAtual() => Math.Sign(Luta.BlueRoundsWin - Luta.RedRoundsWin) switch
    {
        1 => new(AthleteWinnerEnum.Blue, MotivoVitoriaEnum.RoundsVencidos),
        -1 => new(AthleteWinnerEnum.Red, MotivoVitoriaEnum.RoundsVencidos),
        _ => new(AthleteWinnerEnum.None, MotivoVitoriaEnum.NaoInformado),
    };
}
