using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CrossCutting.Settings;
using CrossCutting.Settings.Labels.Interfaces;
using Service;

namespace Application.View;

/// <summary>
/// The update check: the running and the newest version with its notes, and the install, which is
/// refused while a bout is running. The check and the download live in VerificadorDeAtualizacao.
/// </summary>
public partial class FrmAtualizacao : Window
{
    private readonly bool _lutaEmAndamento;
    private readonly VerificadorDeAtualizacao _verificador = new();
    private ResultadoDaAtualizacao? _resultado;

    /// <param name="resultado">What a background check already found; null checks when the window loads.</param>
    public FrmAtualizacao(bool lutaEmAndamento, ResultadoDaAtualizacao? resultado)
    {
        InitializeComponent();
        _lutaEmAndamento = lutaEmAndamento;

        var labels = Labels;
        Title = labels.Titulo;
        lblTitulo.Text = labels.Titulo.ToUpper();
        lblNovidades.Text = labels.Novidades;
        bttnInstalar.Content = labels.Instalar.ToUpper();
        bttnFechar.Content = labels.Fechar.ToUpper();
        Mostrar(resultado);
    }

    private static ILabelsAtualizacao Labels =>
        CrossCutting.Settings.Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsAtualizacao;

    private static Version VersaoEmUso => Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0);

    /// <summary>
    /// Checks quietly and opens the window over its owner only when a newer version exists and no
    /// bout is running; a failure shows nothing. The short timeout keeps a slow feed from opening
    /// the window long after start.
    /// </summary>
    public static async Task VerificarEmSegundoPlanoAsync(Window dono, bool lutaEmAndamento)
    {
        if (lutaEmAndamento)
        {
            return;
        }

        using CancellationTokenSource limite = new(TimeSpan.FromSeconds(10));
        ResultadoDaAtualizacao resultado = await new VerificadorDeAtualizacao().VerificarAsync(VersaoEmUso, limite.Token);
        if (resultado.Situacao == SituacaoDaAtualizacao.NovaVersaoDisponivel && dono.IsVisible)
        {
            new FrmAtualizacao(false, resultado) { Owner = dono }.ShowDialog();
        }
    }

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        if (_resultado is null)
        {
            Mostrar(await _verificador.VerificarAsync(VersaoEmUso));
        }
    }

    private void Mostrar(ResultadoDaAtualizacao? resultado)
    {
        var labels = Labels;
        _resultado = resultado;
        lblVersaoEmUso.Text = $"{labels.VersaoEmUso}: {VersaoEmUso}";
        lblVersaoMaisRecente.Text = $"{labels.VersaoMaisRecente}: {resultado?.VersaoMaisRecente?.ToString() ?? "--"}";
        txtNotas.Text = resultado?.Notas ?? string.Empty;
        lblSituacao.Text = resultado?.Situacao switch
        {
            null => labels.Verificando,
            SituacaoDaAtualizacao.EmDia => labels.EmDia,
            SituacaoDaAtualizacao.NovaVersaoDisponivel when _lutaEmAndamento => $"{labels.NovaVersaoDisponivel} {labels.LutaEmAndamento}",
            SituacaoDaAtualizacao.NovaVersaoDisponivel => labels.NovaVersaoDisponivel,
            _ => string.Format(labels.FalhaNaVerificacao, resultado.Erro),
        };
        bttnInstalar.IsEnabled = resultado?.Situacao == SituacaoDaAtualizacao.NovaVersaoDisponivel && !_lutaEmAndamento;
    }

    /// <summary>
    /// Downloads the installer to the download folder, starts it and closes the program, telling
    /// FrmManager to skip its exit question.
    /// </summary>
    private async void BttnInstalar_Click(object sender, RoutedEventArgs e)
    {
        if (_lutaEmAndamento || _resultado?.Instalador is not { } instalador)
        {
            return;
        }

        var labels = Labels;
        bttnInstalar.IsEnabled = false;
        lblSituacao.Text = labels.Baixando;
        try
        {
            string arquivo = await _verificador.BaixarInstaladorAsync(instalador);
            Process.Start(new ProcessStartInfo(arquivo) { UseShellExecute = true });
        }
        catch (Exception erro)
        {
            lblSituacao.Text = string.Format(labels.FalhaNaInstalacao, erro.Message);
            bttnInstalar.IsEnabled = true;
            return;
        }

        FrmManager.EncerrandoParaAtualizacao = true;
        Window? principal = System.Windows.Application.Current.MainWindow;
        Close();
        // After this dialog's modal loop has ended.
        principal?.Dispatcher.InvokeAsync(principal.Close);
    }
}
