using Domain.Enums;

namespace Domain.Entities;

/// <summary>
/// One athlete's facts for the tiebreak of a tied round or bout: points by kind of technique,
/// gam-jeoms and registered hits.
/// </summary>
public sealed record FatosDoDesempate(
    int Pontos,
    int PontosDeGiro,
    int PontosDeCabeca,
    int PontosDeTronco,
    int PontosDeSoco,
    int GamJeom,
    int Hits);

/// <summary>
/// A tie and what the tiebreak order of MotivoVitoriaEnum makes of it: the first fact that tells
/// the athletes apart gives the suggested winner and its reason; when none does, no winner is
/// suggested and the reason is the referees' superiority decision.
/// </summary>
public sealed record DecisaoDeDesempate(
    int Round,
    FatosDoDesempate Azul,
    FatosDoDesempate Vermelho,
    AthleteWinnerEnum VencedorSugerido,
    MotivoVitoriaEnum Motivo)
{
    public static DecisaoDeDesempate De(int round, FatosDoDesempate azul, FatosDoDesempate vermelho)
    {
        (int Azul, int Vermelho, MotivoVitoriaEnum Motivo)[] ordem =
        [
            (azul.PontosDeGiro, vermelho.PontosDeGiro, MotivoVitoriaEnum.DesempatePorTecnica),
            (azul.PontosDeCabeca, vermelho.PontosDeCabeca, MotivoVitoriaEnum.DesempatePorCabeca),
            (azul.PontosDeTronco, vermelho.PontosDeTronco, MotivoVitoriaEnum.DesempatePorTronco),
            (azul.PontosDeSoco, vermelho.PontosDeSoco, MotivoVitoriaEnum.DesempatePorPunho),
            // Fewer gam-jeoms wins, so the counts are compared the other way round.
            (vermelho.GamJeom, azul.GamJeom, MotivoVitoriaEnum.DesempatePorGamJeom),
            (azul.Hits, vermelho.Hits, MotivoVitoriaEnum.DesempatePorGolpes),
        ];

        foreach (var (a, v, motivo) in ordem)
        {
            if (a != v)
            {
                return new(round, azul, vermelho, a > v ? AthleteWinnerEnum.Blue : AthleteWinnerEnum.Red, motivo);
            }
        }

        return new(round, azul, vermelho, AthleteWinnerEnum.None, MotivoVitoriaEnum.DecisaoDeSuperioridade);
    }
}
