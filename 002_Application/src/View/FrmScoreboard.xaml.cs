/*
 * Builds the score editor's grid in code. It has a header row with the two names, one counter row
 * per item in EdicaoDoPlacar.Itens, a gam-jeom row and a read-only total row. Every number shown
 * comes from a closure stored in _atualizacoes. Each − or + click calls EdicaoDoPlacar and then
 * Atualizar, which reads every value again, so the counters and totals show whatever the edit
 * logic accepted. Confirming only sets DialogResult; the edits already live in the copy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CrossCutting.Settings;
using Domain.Entities;
using Domain.Enums;
using Service.Placar;

namespace Application.View;

/// <summary>
/// The score editor: shows and changes a copy of the bout through EdicaoDoPlacar. When confirmed,
/// CurrentMatch is the edited copy and LogsDaEdicao holds one line per change.
/// </summary>
public partial class FrmScoreboard : Window
{
    private static readonly SolidColorBrush Azul = new(Color.FromRgb(0x21, 0x96, 0xF3));
    private static readonly SolidColorBrush Vermelho = new(Color.FromRgb(0xF4, 0x43, 0x36));

    private readonly EdicaoDoPlacar _edicao;
    /// <summary>
    /// Holds one refresher per value TextBlock, added by Valor in the order the TextBlocks are
    /// created. Atualizar runs them all.
    /// </summary>
    private readonly List<Action> _atualizacoes = [];

    public CurrentMatch CurrentMatch => _edicao.Copia;

    public List<MatchLog> LogsDaEdicao => _edicao.Logs;

    public FrmScoreboard(CurrentMatch luta)
    {
        InitializeComponent();
        _edicao = new EdicaoDoPlacar(luta);

        var labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsScoreboard;
        Title = labels.Titulo;
        lblTitulo.Text = labels.Titulo.ToUpper();
        bttnConfirmar.Content = labels.Confirmar.ToUpper();
        bttnCancelar.Content = labels.Cancelar.ToUpper();

        // Row 0 has an empty label cell and the two colored headers. Each name falls back to its
        // color label when blank.
        AdicionarLinha(string.Empty,
            Cabecalho(string.IsNullOrWhiteSpace(luta.BlueName) ? labels.Azul : luta.BlueName, Azul),
            Cabecalho(string.IsNullOrWhiteSpace(luta.RedName) ? labels.Vermelho : luta.RedName, Vermelho));

        foreach (var item in EdicaoDoPlacar.Itens)
        {
            // Any item not listed here falls back to the Hits label.
            var nome = item switch
            {
                HitEnum.punch => labels.Soco,
                HitEnum.body => labels.Tronco,
                HitEnum.turningBody => labels.GiroNoTronco,
                HitEnum.head => labels.Cabeca,
                HitEnum.turningHead => labels.GiroNaCabeca,
                _ => labels.Hits,
            };
            // Each row's closures capture that iteration's item. A C# foreach gives a fresh
            // variable on each pass, so every row changes its own item.
            AdicionarLinha(nome,
                Contador(() => _edicao.Quantidade(AthleteWinnerEnum.Blue, item), mais => _edicao.Alterar(AthleteWinnerEnum.Blue, item, mais)),
                Contador(() => _edicao.Quantidade(AthleteWinnerEnum.Red, item), mais => _edicao.Alterar(AthleteWinnerEnum.Red, item, mais)));
        }

        AdicionarLinha(labels.GamJeom,
            Contador(() => _edicao.GamJeom(AthleteWinnerEnum.Blue), mais => _edicao.AlterarGamJeom(AthleteWinnerEnum.Blue, mais)),
            Contador(() => _edicao.GamJeom(AthleteWinnerEnum.Red), mais => _edicao.AlterarGamJeom(AthleteWinnerEnum.Red, mais)));

        // The total gets a Valor with no buttons, so it changes only through Atualizar after a
        // click in another row.
        AdicionarLinha(labels.Total,
            Valor(() => _edicao.Total(AthleteWinnerEnum.Blue)),
            Valor(() => _edicao.Total(AthleteWinnerEnum.Red)));

        // This first refresh fills every value; until it runs, all the TextBlocks are empty.
        Atualizar();
    }

    private void AdicionarLinha(string nome, UIElement azul, UIElement vermelho)
    {
        // The row index is the count before the row is added, so rows stack in call order: the
        // header is 0 and the items start at 1.
        var linha = gradePlacar.RowDefinitions.Count;
        gradePlacar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var rotulo = new TextBlock { Text = nome, FontSize = 14, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 4, 16, 4) };
        UIElement[] celulas = [rotulo, azul, vermelho];
        for (var coluna = 0; coluna < celulas.Length; coluna++)
        {
            Grid.SetRow(celulas[coluna], linha);
            Grid.SetColumn(celulas[coluna], coluna);
            gradePlacar.Children.Add(celulas[coluna]);
        }
    }

    private static UIElement Cabecalho(string nome, Brush cor) => new Border
    {
        Background = cor,
        Margin = new Thickness(4),
        Padding = new Thickness(8, 6, 8, 6),
        Child = new TextBlock { Text = nome.ToUpper(), FontSize = 16, FontWeight = FontWeights.Bold, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center },
    };

    /// <summary>
    /// Minus calls alterar(false) and plus calls alterar(true). Whether a change is accepted, for
    /// example one that would go below zero, is decided by EdicaoDoPlacar.
    /// </summary>
    private UIElement Contador(Func<int> valor, Action<bool> alterar)
    {
        var painel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(4) };
        painel.Children.Add(Botao("−", () => alterar(false)));
        painel.Children.Add(Valor(valor));
        painel.Children.Add(Botao("+", () => alterar(true)));
        return painel;
    }

    private UIElement Botao(string texto, Action acao)
    {
        var botao = new System.Windows.Controls.Button { Content = texto, Width = 36, FontSize = 16, FontWeight = FontWeights.Bold };
        botao.Click += (_, _) =>
        {
            acao();
            // Refreshes every value, not just this counter, because one change can move the total
            // too.
            Atualizar();
        };
        return botao;
    }

    private TextBlock Valor(Func<int> valor)
    {
        var texto = new TextBlock { FontSize = 16, FontWeight = FontWeights.Bold, Foreground = Brushes.White, MinWidth = 48, TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
        _atualizacoes.Add(() => texto.Text = valor().ToString());
        return texto;
    }

    private void Atualizar() => _atualizacoes.ForEach(atualizar => atualizar());

    /// <summary>
    /// Only sets the result. The edits are already in the copy, which the caller reads through
    /// CurrentMatch and LogsDaEdicao.
    /// </summary>
    private void BttnConfirmar_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
