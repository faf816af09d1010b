/*
 * Gives a heading and the win-reason texts in Portuguese, Spanish and English, one
 * constant-returning class per language implementing ILabelsMotivoVitoria. Coluna is the heading
 * and the other twenty-one members are reason texts, so a new reason needs a new member on the
 * interface and a text in each of the three classes. No string here has a placeholder, so each is
 * shown as written.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

/// <summary>
/// Portuguese set; RoundsVencidos and LimiteGoldenRound keep "Rounds" and "Golden Round" in
/// English, as the Portuguese match setup labels do.
/// </summary>
public class LabelsMotivoVitoriaPortuguese : ILabelsMotivoVitoria
{
    public string Coluna => "Motivo da Vitória";
    /// <summary>
    /// NaoInformado is the text for a reason that was not given; it is a member like any other and
    /// gets no special handling in these classes.
    /// </summary>
    public string NaoInformado => "Não informado";
    public string MaisPontos => "Mais pontos";
    public string DiferencaDePontos => "Diferença de pontos";
    public string GamJeomMaximo => "Limite de Gam-Jeom";
    public string LimiteGoldenRound => "Pontos no Golden Round";
    /// <summary>
    /// The nine Desempate members are the tiebreak texts and begin with a shared phrase in each
    /// language ("Desempate por" or "Desempate pelo", "Desempate por", "Tiebreak by"); they are not
    /// declared together, because three of them come after the other reasons.
    /// </summary>
    public string DesempatePorTecnica => "Desempate por pontos técnicos";
    public string DesempatePorCabeca => "Desempate por golpes na cabeça";
    public string DesempatePorTronco => "Desempate por golpes no colete";
    public string DesempatePorPunho => "Desempate por socos";
    public string DesempatePorGamJeom => "Desempate por Gam-Jeom";
    public string DesempatePorGolpes => "Desempate por número de golpes";
    public string DecisaoDeSuperioridade => "Decisão de superioridade";
    public string BarraDeVida => "Barra de vida";
    public string RoundsVencidos => "Rounds vencidos";
    public string InterrupcaoPeloArbitro => "Interrupção pelo árbitro";
    public string Desistencia => "Desistência";
    /// <summary>
    /// Desclassificacao and DesclassificacaoPorConduta are separate texts, the second adding "por
    /// conduta", so the two kinds of disqualification stay distinct in every language.
    /// </summary>
    public string Desclassificacao => "Desclassificação";
    public string DesclassificacaoPorConduta => "Desclassificação por conduta";
    public string DesempatePorGiroDeCabeca => "Desempate por chutes giratórios na cabeça";
    public string DesempatePorPrimeiroPonto => "Desempate pelo primeiro ponto";
    public string DesempatePorPrimeiroHit => "Desempate pelo primeiro golpe";
}

/// <summary>
/// Spanish set; Desistencia is "Abandono", and RoundsVencidos uses "Asaltos", in line with the
/// Spanish match setup labels.
/// </summary>
public class LabelsMotivoVitoriaSpanish : ILabelsMotivoVitoria
{
    public string Coluna => "Motivo de la Victoria";
    public string NaoInformado => "No informado";
    public string MaisPontos => "Más puntos";
    public string DiferencaDePontos => "Diferencia de puntos";
    public string GamJeomMaximo => "Límite de Gam-Jeom";
    public string LimiteGoldenRound => "Puntos en el Golden Round";
    public string DesempatePorTecnica => "Desempate por puntos técnicos";
    public string DesempatePorCabeca => "Desempate por golpes a la cabeza";
    public string DesempatePorTronco => "Desempate por golpes al peto";
    public string DesempatePorPunho => "Desempate por puños";
    public string DesempatePorGamJeom => "Desempate por Gam-Jeom";
    public string DesempatePorGolpes => "Desempate por número de golpes";
    public string DecisaoDeSuperioridade => "Decisión de superioridad";
    public string BarraDeVida => "Barra de vida";
    public string RoundsVencidos => "Asaltos ganados";
    public string InterrupcaoPeloArbitro => "Detención por el árbitro";
    public string Desistencia => "Abandono";
    public string Desclassificacao => "Descalificación";
    public string DesclassificacaoPorConduta => "Descalificación por conducta";
    public string DesempatePorGiroDeCabeca => "Desempate por patadas giratorias a la cabeza";
    public string DesempatePorPrimeiroPonto => "Desempate por el primer punto";
    public string DesempatePorPrimeiroHit => "Desempate por el primer golpe";
}

/// <summary>
/// English set; Coluna is in title case ("Win Reason") while the reason texts use sentence case,
/// the same split as in the other two languages.
/// </summary>
public class LabelsMotivoVitoriaEnglish : ILabelsMotivoVitoria
{
    public string Coluna => "Win Reason";
    public string NaoInformado => "Not given";
    public string MaisPontos => "More points";
    public string DiferencaDePontos => "Point gap";
    public string GamJeomMaximo => "Gam-Jeom limit";
    public string LimiteGoldenRound => "Golden round points";
    public string DesempatePorTecnica => "Tiebreak by technical points";
    public string DesempatePorCabeca => "Tiebreak by head hits";
    public string DesempatePorTronco => "Tiebreak by body hits";
    public string DesempatePorPunho => "Tiebreak by punches";
    public string DesempatePorGamJeom => "Tiebreak by Gam-Jeom";
    public string DesempatePorGolpes => "Tiebreak by number of hits";
    public string DecisaoDeSuperioridade => "Superiority decision";
    public string BarraDeVida => "Life bar";
    public string RoundsVencidos => "Rounds won";
    public string InterrupcaoPeloArbitro => "Referee stops contest";
    public string Desistencia => "Withdrawal";
    public string Desclassificacao => "Disqualification";
    public string DesclassificacaoPorConduta => "Disqualification for misconduct";
    public string DesempatePorGiroDeCabeca => "Tiebreak by turning head kicks";
    public string DesempatePorPrimeiroPonto => "Tiebreak by first point";
    public string DesempatePorPrimeiroHit => "Tiebreak by first hit";
}
