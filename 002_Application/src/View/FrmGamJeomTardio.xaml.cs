using System.Windows;
using CrossCutting.Settings;

namespace Application.View;

/// <summary>
/// In the last seconds of a round the operator picks what a gam-jeom is worth: one point or the
/// configuration's GamJeomLatePoints. Cancelling leaves PontosSelecionados null.
/// </summary>
public partial class FrmGamJeomTardio : Window
{
    private readonly int _pontosTardios;

    public int? PontosSelecionados { get; private set; }

    public FrmGamJeomTardio()
    {
        InitializeComponent();

        _pontosTardios = GlobalRules.GetInstance().GeneralConfiguration.GamJeomLatePoints;
        var labels = CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsGamJeomTardio;

        Title = labels.Titulo;
        lblTitulo.Text = labels.Titulo.ToUpper();
        lblPergunta.Text = labels.Pergunta;
        bttnUmPonto.Content = labels.UmPonto.ToUpper();
        bttnPontosTardios.Content = string.Format(labels.Pontos, _pontosTardios).ToUpper();
        bttnCancelar.Content = labels.Cancelar.ToUpper();
    }

    private void BttnUmPonto_Click(object sender, RoutedEventArgs e) => Escolher(1);

    private void BttnPontosTardios_Click(object sender, RoutedEventArgs e) => Escolher(_pontosTardios);

    private void Escolher(int pontos)
    {
        PontosSelecionados = pontos;
        DialogResult = true;
    }
}
