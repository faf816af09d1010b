/*
 * Lists the reasons a match can be recorded as won. Each reason has an explicit number from 0 to
 * 20.
 */
namespace Domain.Enums;

public enum MotivoVitoriaEnum
{
    /// <summary>
    /// Zero is the C# default, so a reason field that is never assigned reads as NaoInformado.
    /// </summary>
    NaoInformado = 0,

    MaisPontos = 1,
    DiferencaDePontos = 2,
    GamJeomMaximo = 3,
    LimiteGoldenRound = 4,
    DesempatePorTecnica = 5,
    DesempatePorCabeca = 6,
    DesempatePorTronco = 7,
    DesempatePorPunho = 8,
    DesempatePorGamJeom = 9,
    DesempatePorGolpes = 10,
    DecisaoDeSuperioridade = 11,

    BarraDeVida = 12,
    RoundsVencidos = 13,

    InterrupcaoPeloArbitro = 14,
    Desistencia = 15,
    Desclassificacao = 16,
    DesclassificacaoPorConduta = 17,
    DesempatePorGiroDeCabeca = 18,
    DesempatePorPrimeiroPonto = 19,
    DesempatePorPrimeiroHit = 20,
}
