/*
 * Checks pure decision rules: which victory reasons CodigoDeDecisao.Opcoes offers the operator,
 * how ReplayDeVideo clamps a stored video quota, and when the replay button is enabled for an
 * athlete.
 */
using Domain.Entities;
using Domain.Enums;
using Domain.Rules;

namespace Tests.Domain;

public class RegrasDeDecisaoTests
{
    [Fact]
    public void Opcoes_mantendo_o_vencedor_proposto_trazem_o_motivo_proposto_primeiro()
    {
        // Third argument: the athlete the options are for; fourth: the proposed winner, None when
        // there is none.
        var opcoes = CodigoDeDecisao.Opcoes(MotivoVitoriaEnum.DiferencaDePontos, VictoryCriteriaEnum.Points,
            AthleteWinnerEnum.Blue, AthleteWinnerEnum.Blue);

        Assert.Equal(MotivoVitoriaEnum.DiferencaDePontos, opcoes[0]);
        Assert.Contains(MotivoVitoriaEnum.MaisPontos, opcoes);
        Assert.Contains(MotivoVitoriaEnum.Desclassificacao, opcoes);
        // Each reason appears only once.
        Assert.Equal(opcoes.Count, opcoes.Distinct().Count());
    }

    [Fact]
    public void Opcoes_sem_vencedor_proposto_deixam_confirmar_a_superioridade()
    {
        var opcoes = CodigoDeDecisao.Opcoes(MotivoVitoriaEnum.DecisaoDeSuperioridade, VictoryCriteriaEnum.Points,
            AthleteWinnerEnum.Red, AthleteWinnerEnum.None);

        Assert.Equal(MotivoVitoriaEnum.DecisaoDeSuperioridade, opcoes[0]);
    }

    [Fact]
    public void Opcoes_para_o_outro_atleta_so_trazem_motivos_fora_do_placar()
    {
        // Choosing Red against a proposed Blue win leaves only reasons that do not come from the
        // score, in this fixed order.
        var opcoes = CodigoDeDecisao.Opcoes(MotivoVitoriaEnum.MaisPontos, VictoryCriteriaEnum.Rounds,
            AthleteWinnerEnum.Red, AthleteWinnerEnum.Blue);

        Assert.Equal(
            [MotivoVitoriaEnum.InterrupcaoPeloArbitro, MotivoVitoriaEnum.Desistencia,
             MotivoVitoriaEnum.Desclassificacao, MotivoVitoriaEnum.DesclassificacaoPorConduta],
            opcoes);
    }

    /// <summary>
    /// Out-of-range quotas are clamped: -3 gives 0, 500 gives CotaMaxima, 2 is kept.
    /// </summary>
    [Theory]
    [InlineData(-3, 0)]
    [InlineData(2, 2)]
    [InlineData(500, ReplayDeVideo.CotaMaxima)]
    public void NormalizarCota_fica_entre_zero_e_o_maximo(int guardada, int esperada)
    {
        Assert.Equal(esperada, ReplayDeVideo.NormalizarCota(guardada));
    }

    /// <summary>
    /// Only a paused bout with quota left and no replay open enables it; a running bout, zero
    /// quota, a replay already open, or a match not started or finished all disable it.
    /// </summary>
    [Theory]
    [InlineData(MatchStatusEnum.Paused, 1, null, true)]
    [InlineData(MatchStatusEnum.Running, 0, null, false)]
    [InlineData(MatchStatusEnum.Running, 1, AthleteWinnerEnum.Red, false)]
    [InlineData(MatchStatusEnum.NotInitialized, 1, null, false)]
    [InlineData(MatchStatusEnum.Finished, 1, null, false)]
    public void BotaoHabilitado_pede_cota_luta_em_andamento_e_nenhum_replay(
        MatchStatusEnum status, int cota, AthleteWinnerEnum? emReplay, bool habilitado)
    {
        var luta = new CurrentMatch(new MatchConfiguration { CotaDeVideo = cota }) { MatchStatus = status };

        Assert.Equal(habilitado, ReplayDeVideo.BotaoHabilitado(luta, AthleteWinnerEnum.Blue, emReplay));
    }
}
