/*
 * Shows the fights of one quadra in a grid and lets the user pick one to load. Each LutaWt is
 * wrapped in a LinhaLutaOvr row that formats its fields as text, and the headers and buttons take
 * their text from the current language's OVR labels. Load, double-click and Enter all go through
 * Confirmar, which stores the chosen fight in LutaSelecionada and sets DialogResult, so the caller
 * opens the window with ShowDialog and reads the property afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CrossCutting.Settings;
using CrossCutting.Settings.Labels.Interfaces;
using Service.Wt;

namespace Application.Views;

public sealed record LinhaLutaOvr(LutaWt Luta)
{
    public string Numero => Luta.Numero;
    public string Fase => Luta.Fase;
    public string Situacao => SeletorLutaOvr.DescreverSituacao(Luta.Situacao);
    public string Azul => Descrever(Luta.NomeAzul, Luta.PaisAzul);
    public string Vermelho => Descrever(Luta.NomeVermelho, Luta.PaisVermelho);
    public string Categoria => Luta.Categoria;
    /// <summary>
    /// A null Configuracao leaves the cell empty instead of calling CargaDeLutaWt.Descrever.
    /// </summary>
    public string Configuracao => Luta.Configuracao is { } c ? CargaDeLutaWt.Descrever(c) : string.Empty;

    /// <summary>
    /// The country is added only when there is one: nome "A" with pais "B" gives "A (B)", and an
    /// empty pais gives just "A".
    /// </summary>
    private static string Descrever(string nome, string pais) =>
        string.IsNullOrEmpty(pais) ? nome : $"{nome} ({pais})";
}

public partial class FrmLutasOvr : Window
{
    /// <summary>
    /// Stays null on cancel, or when confirming with no row selected.
    /// </summary>
    public LutaWt? LutaSelecionada { get; private set; }

    public FrmLutasOvr(IReadOnlyList<LutaWt> lutas, int quadra)
    {
        InitializeComponent();

        ILabelsOvr labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsOvr;

        // The quadra number fills the placeholder in the localized title.
        Title = string.Format(labels.TituloJanelaLutas, quadra);
        colNumero.Header = labels.ColunaNumero;
        colFase.Header = labels.ColunaFase;
        colSituacao.Header = labels.ColunaSituacao;
        colAzul.Header = labels.ColunaAzul;
        colVermelho.Header = labels.ColunaVermelho;
        colCategoria.Header = labels.ColunaCategoria;
        colConfiguracao.Header = labels.ColunaConfiguracao;
        bttnCarregar.Content = labels.Carregar;
        bttnCancelar.Content = labels.Cancelar;

        // Wrapping each fight keeps the original LutaWt reachable from the selected row, which
        // Confirmar relies on.
        dgvLutas.ItemsSource = lutas.Select(luta => new LinhaLutaOvr(luta)).ToList();

        // Once the window has loaded, the first row is preselected and focused so Enter can load
        // it at once, and an empty list is left without a selection.
        Loaded += (_, _) =>
        {
            if (dgvLutas.Items.Count == 0)
                return;
            dgvLutas.SelectedIndex = 0;
            dgvLutas.Focus();
        };
    }

    private void Confirmar()
    {
        // With no row selected the dialog stays open and nothing is stored.
        if (dgvLutas.SelectedItem is not LinhaLutaOvr linha)
            return;
        LutaSelecionada = linha.Luta;
        DialogResult = true;
    }

    private void BttnCarregar_Click(object sender, RoutedEventArgs e) => Confirmar();
    private void BttnCancelar_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    private void DgvLutas_MouseDoubleClick(object sender, MouseButtonEventArgs e) => Confirmar();

    /// <summary>
    /// PreviewKeyDown runs before the DataGrid gets the key, and marking Enter as handled stops the
    /// grid from moving its selection down a row before the fight is confirmed.
    /// </summary>
    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
            return;
        e.Handled = true;
        Confirmar();
    }
}
