/*
 * Fills a modal dialog from a tie decision and the current bout, then returns with DialogResult
 * true and either Winner or SolicitouCorrecao set, so the caller reads one of the two after
 * ShowDialog. Each athlete's name falls back to its color label when blank. Each side lists its
 * tiebreak facts, and only the side that matches VencedorSugerido shows the suggestion badge. The
 * correction button is shown only when the caller passes permiteCorrecao.
 */
using System.Windows;
using CrossCutting.Settings;
using CrossCutting.Settings.Labels.Interfaces;
using Domain.Entities;
using Domain.Enums;

namespace Application.View;

/// <summary>
/// The operator picks the winner of a tied round, seeing the tiebreak facts and the suggested
/// winner, or asks to correct the score first (SolicitouCorrecao).
/// </summary>
public partial class FrmFinishRound : Window
{
    /// <summary>
    /// Keeps its default until Escolher runs, so it means nothing when SolicitouCorrecao is true or
    /// the window was closed without a choice.
    /// </summary>
    public AthleteWinnerEnum Winner { get; private set; }

    public bool SolicitouCorrecao { get; private set; }

    public FrmFinishRound(bool permiteCorrecao, CurrentMatch luta, DecisaoDeDesempate decisao)
    {
        InitializeComponent();

        var idioma = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language);
        var labels = idioma.GetLabelsFinishRound;

        Title = labels.Titulo;
        lblTitulo.Text = labels.Titulo.ToUpper();
        lblRound.Text = $"{labels.Round} {decisao.Round} · {labels.EscolhaOVencedor}";
        lblNomeAzul.Text = (string.IsNullOrWhiteSpace(luta.BlueName) ? labels.Azul : luta.BlueName).ToUpper();
        lblNomeVermelho.Text = (string.IsNullOrWhiteSpace(luta.RedName) ? labels.Vermelho : luta.RedName).ToUpper();
        lblFatosAzul.Text = Fatos(decisao.Azul, labels);
        lblFatosVermelho.Text = Fatos(decisao.Vermelho, labels);

        // Both badges get the same text and visibility alone picks the side, so when
        // VencedorSugerido is neither Blue nor Red, no badge shows.
        lblSugeridoAzul.Text = lblSugeridoVermelho.Text = "✓ " + labels.Sugerido.ToUpper();
        lblSugeridoAzul.Visibility = decisao.VencedorSugerido == AthleteWinnerEnum.Blue ? Visibility.Visible : Visibility.Collapsed;
        lblSugeridoVermelho.Visibility = decisao.VencedorSugerido == AthleteWinnerEnum.Red ? Visibility.Visible : Visibility.Collapsed;
        lblSugestao.Text = $"{labels.Sugerido}: {TradutorDeMotivoVitoria.Traduzir(decisao.Motivo, idioma.GetLabelsMotivoVitoria)}";

        bttnCorrigir.Content = labels.CorrigirPlacar.ToUpper();
        bttnCorrigir.Visibility = permiteCorrecao ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Builds one "label: value" line per fact in a fixed order, for example "Points: 5" then
    /// "Turning: 2", joined with newlines so that a single TextBlock shows all seven.
    /// </summary>
    private static string Fatos(FatosDoDesempate fatos, ILabelsFinishRound labels) => string.Join("\n",
        $"{labels.Pontos}: {fatos.Pontos}",
        $"{labels.Giro}: {fatos.PontosDeGiro}",
        $"{labels.Cabeca}: {fatos.PontosDeCabeca}",
        $"{labels.Tronco}: {fatos.PontosDeTronco}",
        $"{labels.Soco}: {fatos.PontosDeSoco}",
        $"{labels.GamJeom}: {fatos.GamJeom}",
        $"{labels.Hits}: {fatos.Hits}");

    private void BttnAzul_Click(object sender, RoutedEventArgs e) => Escolher(AthleteWinnerEnum.Blue);

    private void BttnVermelho_Click(object sender, RoutedEventArgs e) => Escolher(AthleteWinnerEnum.Red);

    private void Escolher(AthleteWinnerEnum vencedor)
    {
        Winner = vencedor;
        DialogResult = true;
    }

    /// <summary>
    /// This also sets DialogResult to true, so a caller must check SolicitouCorrecao before it
    /// trusts Winner.
    /// </summary>
    private void BttnCorrigir_Click(object sender, RoutedEventArgs e)
    {
        SolicitouCorrecao = true;
        DialogResult = true;
    }
}
