/*
 * A WPF dialog where the operator confirms how a match ends. The constructor shows the match
 * number, round, athlete names and scoreboard, then preselects the proposal's winner. Choosing a
 * side recolors the two buttons and rebuilds the list of reasons that CodigoDeDecisao offers for
 * the current criterion and winner. The caller reads the outcome from Decisao and DialogResult: a
 * confirmed winner with a reason, a return to the fight, or null and false when Escape is pressed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Domain.Entities;
using Domain.Enums;
using Domain.Rules;
using CrossCutting.Settings;
using CrossCutting.Settings.Labels.Interfaces;

namespace Application.View;

public partial class FrmDecisaoFinal : Window
{
    private static readonly SolidColorBrush Neutro = new(Color.FromRgb(0x42, 0x42, 0x42));
    private static readonly SolidColorBrush BordaNeutra = new(Color.FromRgb(0x61, 0x61, 0x61));
    private static readonly SolidColorBrush Azul = new(Color.FromRgb(0x21, 0x96, 0xF3));
    private static readonly SolidColorBrush Vermelho = new(Color.FromRgb(0xF4, 0x43, 0x36));

    /// <summary>
    /// Starts as the proposal's winner. If that is neither Blue nor Red, no side is highlighted and
    /// confirming shows the error.
    /// </summary>
    private AthleteWinnerEnum _vencedor;
    private readonly PropostaDeResultado _proposta;
    private readonly VictoryCriteriaEnum _criterio;

    public DecisaoDoOperador? Decisao { get; private set; }

    public FrmDecisaoFinal(PropostaDeResultado proposta, CurrentMatch luta)
    {
        InitializeComponent();

        var labels = Labels;
        var labelsDoMotivo = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsMotivoVitoria;

        Title = labels.Titulo;
        lblTitulo.Text = labels.Titulo.ToUpper();
        lblDecisao.Text = labels.Decisao;
        lblErro.Text = labels.SelecioneOVencedor;
        bttnVoltar.Content = labels.VoltarALuta.ToUpper();
        bttnConfirmar.Content = labels.Confirmar.ToUpper();
        lblSelecionadoAzul.Text = "✓ " + labels.Vencedor.ToUpper();
        lblSelecionadoVermelho.Text = "✓ " + labels.Vencedor.ToUpper();

        // A blank or whitespace match number is displayed as "--".
        var numeroDaLuta = string.IsNullOrWhiteSpace(luta.MatchNumber) ? "--" : luta.MatchNumber;
        lblLutaRound.Text = $"{labels.Luta} {numeroDaLuta} · {labels.Round} {luta.CurrentRound}";
        lblNomeAzul.Text = (string.IsNullOrWhiteSpace(luta.BlueName) ? labels.Azul : luta.BlueName).ToUpper();
        lblNomeVermelho.Text = (string.IsNullOrWhiteSpace(luta.RedName) ? labels.Vermelho : luta.RedName).ToUpper();
        lblPlacarAzul.Text = $"{labels.Pontos} {luta.TotalBluePoints}   {labels.GamJeom} {luta.BlueGamJeom}   {labels.Rounds} {luta.BlueRoundsWin}";
        lblPlacarVermelho.Text = $"{labels.Pontos} {luta.TotalRedPoints}   {labels.GamJeom} {luta.RedGamJeom}   {labels.Rounds} {luta.RedRoundsWin}";

        _proposta = proposta;
        _criterio = luta.MatchConfiguration.VictoryCriteria;
        // This runs last because AtualizarOpcoes reads _proposta and _criterio to build the list.
        Selecionar(proposta.Vencedor);
    }

    private static ILabelsDecisaoFinal Labels =>
        CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsDecisaoFinal;

    private static string MontarTexto(MotivoVitoriaEnum motivo, MotivoVitoriaEnum proposto, ILabelsDecisaoFinal labels, ILabelsMotivoVitoria labelsDoMotivo)
    {
        var texto = CodigoDeDecisao.De(motivo) + " — " + TradutorDeMotivoVitoria.Traduzir(motivo, labelsDoMotivo);
        // Gives "code — translated reason", and the proposed reason also gets the "Sugerida" label
        // in parentheses as a suffix.
        return motivo == proposto ? texto + "   (" + labels.Sugerida + ")" : texto;
    }

    private void Selecionar(AthleteWinnerEnum vencedor)
    {
        _vencedor = vencedor;

        var azul = vencedor == AthleteWinnerEnum.Blue;
        var vermelho = vencedor == AthleteWinnerEnum.Red;

        bttnAzul.Background = azul ? Azul : Neutro;
        bttnAzul.BorderBrush = azul ? Azul : BordaNeutra;
        bttnVermelho.Background = vermelho ? Vermelho : Neutro;
        bttnVermelho.BorderBrush = vermelho ? Vermelho : BordaNeutra;

        lblSelecionadoAzul.Visibility = azul ? Visibility.Visible : Visibility.Collapsed;
        lblSelecionadoVermelho.Visibility = vermelho ? Visibility.Visible : Visibility.Collapsed;

        // The error is hidden only once a real side is chosen. Otherwise it keeps its current
        // visibility.
        if (azul || vermelho)
            lblErro.Visibility = Visibility.Collapsed;

        AtualizarOpcoes();
    }

    private void AtualizarOpcoes()
    {
        var labels = Labels;
        var labelsDoMotivo = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsMotivoVitoria;
        // The current reason is read before ItemsSource is replaced, so the choice can survive a
        // change of winner.
        var selecionado = (listaDecisoes.SelectedItem as OpcaoDeDecisao)?.Motivo;
        var opcoes = CodigoDeDecisao
            .Opcoes(_proposta.Motivo, _criterio, _vencedor, _proposta.Vencedor)
            .Select(motivo => new OpcaoDeDecisao(motivo, MontarTexto(motivo, _proposta.Motivo, labels, labelsDoMotivo)))
            .ToList();

        listaDecisoes.ItemsSource = opcoes;
        // FindIndex returns -1 when nothing was selected or the old reason is no longer offered.
        // Math.Max turns that into 0, which selects the first option.
        listaDecisoes.SelectedIndex = Math.Max(0, opcoes.FindIndex(opcao => opcao.Motivo == selecionado));
    }

    private void BttnAzul_Click(object sender, RoutedEventArgs e)
    {
        Selecionar(AthleteWinnerEnum.Blue);
    }

    private void BttnVermelho_Click(object sender, RoutedEventArgs e)
    {
        Selecionar(AthleteWinnerEnum.Red);
    }

    private void BttnConfirmar_Click(object sender, RoutedEventArgs e)
    {
        // With no winner chosen, the error is shown and the dialog stays open.
        if (_vencedor is not (AthleteWinnerEnum.Blue or AthleteWinnerEnum.Red))
        {
            lblErro.Visibility = Visibility.Visible;
            return;
        }

        // If no reason is selected, the click is ignored and the dialog stays open.
        if (listaDecisoes.SelectedItem is not OpcaoDeDecisao opcao) return;

        Decisao = DecisaoDoOperador.Confirmar(_vencedor, opcao.Motivo);
        DialogResult = true;
    }

    private void BttnVoltar_Click(object sender, RoutedEventArgs e)
    {
        // This also closes with true, so the caller must check Decisao to tell it apart from a
        // confirmation.
        Decisao = DecisaoDoOperador.VoltarALuta;
        DialogResult = true;
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape) return;

        // Escape closes with false and a null Decisao. Setting Handled stops further handling of
        // the key.
        Decisao = null;
        DialogResult = false;
        e.Handled = true;
    }

    /// <summary>
    /// A list item that pairs a reason with the text built by MontarTexto.
    /// </summary>
    public sealed record OpcaoDeDecisao(MotivoVitoriaEnum Motivo, string Texto);
}
