/*
 * Fetches the fights offered by the remote service, lets the user pick one and saves it locally,
 * returning the saved Fight paired with the fight it came from. SelecionarAsync runs the whole
 * sequence: it checks that the integration is active, disables the button while fetching, and
 * reports a failed or empty result with a message. It then opens the selection dialog, asks for
 * confirmation when the fight is not available, and runs the optional callback before writing
 * through CargaDeLutaWt.Gravar. Every early exit returns null; a cancelled dialog is the only one
 * that shows no message.
 */
namespace Application.Views;

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;

using CrossCutting.Settings;
using CrossCutting.Settings.Labels.Interfaces;

using Data;

using Domain.Entities;

using Service.Wt;

/// <summary>
/// Luta is the locally saved record and Ovr is the remote fight it was built from.
/// </summary>
public sealed record CargaOvr(Fight Luta, LutaWt Ovr);

public static class SeletorLutaOvr
{
    /// <summary>
    /// Resolved again on every access, so a language change in GlobalRules applies to the next
    /// message.
    /// </summary>
    public static ILabelsOvr Labels => Language.GetInstance(GlobalRules.GetInstance().Language).GetLabelsOvr;

    public static async Task<CargaOvr?> SelecionarAsync(Window dono, Button botao, Action? antesDeGravar = null)
    {
        var labels = Labels;
        var servico = ServicoWt.Instancia;
        var configuracao = servico.Configuracao;

        if (!configuracao.Ativa)
        {
            MessageBox.Show(dono, labels.NaoConfigurada, labels.TituloMensagem,
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return null;
        }

        var conteudoOriginal = botao.Content;
        botao.IsEnabled = false;
        botao.Content = labels.Buscando;

        RespostaLutasWt resultado;

        // The finally restores the button even if the fetch throws; that exception is not caught
        // here and reaches the caller.
        try
        {
            resultado = await servico.BuscarLutasAsync();
        }
        finally
        {
            botao.IsEnabled = true;
            botao.Content = conteudoOriginal;
        }

        if (!resultado.Resposta.Sucesso)
        {
            MessageBox.Show(dono, string.Format(labels.ErroBusca, FrmSettings.DescreverFalha(resultado.Resposta, labels)),
                labels.TituloMensagem, MessageBoxButton.OK, MessageBoxImage.Warning);
            return null;
        }

        if (resultado.Lutas.Count == 0)
        {
            // The court number fills the {0} placeholder, so the user sees which court returned no
            // fights.
            MessageBox.Show(dono, string.Format(labels.NenhumaLuta, configuracao.Quadra), labels.TituloMensagem,
                MessageBoxButton.OK, MessageBoxImage.Information);
            return null;
        }

        var tela = new FrmLutasOvr(resultado.Lutas, configuracao.Quadra) { Owner = dono };
        // A cancelled dialog, or one closed with no selection, ends here without a message.
        if (tela.ShowDialog() != true || tela.LutaSelecionada is not { } luta)
            return null;

        if (!ConfirmarSeOcupada(dono, luta))
            return null;

        try
        {
            // The callback runs inside the try and before the context is opened, so its exceptions
            // are shown as save errors and nothing is written.
            antesDeGravar?.Invoke();

            using var contexto = new BaseContext();
            var carga = CargaDeLutaWt.Gravar(contexto, luta, DateTime.Now);
            return new CargaOvr(carga, luta);
        }
        catch (Exception erro)
        {
            MessageBox.Show(dono, string.Format(labels.ErroGravar, erro.Message), labels.TituloMensagem,
                MessageBoxButton.OK, MessageBoxImage.Error);
            return null;
        }
    }

    /// <summary>
    /// Any value not listed falls back to the generic "unknown" label instead of throwing.
    /// </summary>
    public static string DescreverSituacao(SituacaoLutaWt situacao) => situacao switch
    {
        SituacaoLutaWt.Disponivel => Labels.SituacaoDisponivel,
        SituacaoLutaWt.Carregada => Labels.SituacaoCarregada,
        SituacaoLutaWt.EmAndamento => Labels.SituacaoEmAndamento,
        _ => Labels.SituacaoDesconhecida
    };

    /// <summary>
    /// Available fights pass straight through; any other status needs an explicit Yes, and No is
    /// the default button, so Enter declines.
    /// </summary>
    private static bool ConfirmarSeOcupada(Window dono, LutaWt luta)
    {
        if (luta.Situacao == SituacaoLutaWt.Disponivel)
            return true;

        var labels = Labels;

        var resposta = MessageBox.Show(dono,
            string.Format(labels.ConfirmarLutaOcupada, luta.Numero, DescreverSituacao(luta.Situacao)),
            labels.TituloMensagem, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

        return resposta == MessageBoxResult.Yes;
    }

    /// <summary>
    /// Fills the label with the fight number, then the blue name, then the red name, in that order.
    /// </summary>
    public static string DescreverCarga(LutaWt luta) => string.Format(
        Labels.LutaCarregada, luta.Numero, luta.NomeAzul, luta.NomeVermelho);
}
