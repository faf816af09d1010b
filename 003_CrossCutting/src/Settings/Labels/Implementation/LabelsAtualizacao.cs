/*
 * Provides the update window's texts in Portuguese, Spanish and English, one class per language
 * behind ILabelsAtualizacao, each returning fixed strings. FalhaNaVerificacao and
 * FalhaNaInstalacao are format strings whose {0} receives the error text, so every translation has
 * to keep that placeholder. LutaEmAndamento is added after NovaVersaoDisponivel with a space
 * between them, so it reads as a second sentence.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

public class LabelsAtualizacaoPortuguese : ILabelsAtualizacao
{
    public string Titulo => "Atualização do programa";
    public string VersaoEmUso => "Versão em uso";
    public string VersaoMaisRecente => "Versão mais recente";
    public string Novidades => "Novidades";
    public string Verificando => "Verificando atualizações...";
    public string EmDia => "O programa está atualizado.";
    public string NovaVersaoDisponivel => "Há uma nova versão disponível.";
    /// <summary>
    /// string.Format reads this text, so any literal brace added to a translation would have to be
    /// doubled.
    /// </summary>
    public string FalhaNaVerificacao => "Não foi possível verificar atualizações: {0}";
    /// <summary>
    /// Shown after NovaVersaoDisponivel when an update exists but a bout is running.
    /// </summary>
    public string LutaEmAndamento => "Não é possível instalar com uma luta em andamento.";
    public string Instalar => "Instalar";
    /// <summary>
    /// Shown while the download runs; if it fails, FalhaNaInstalacao replaces it.
    /// </summary>
    public string Baixando => "Baixando o instalador...";
    public string FalhaNaInstalacao => "Não foi possível baixar ou iniciar o instalador: {0}";
    public string Fechar => "Fechar";
}

/// <summary>
/// Same members and the same {0} placeholders as the Portuguese set.
/// </summary>
public class LabelsAtualizacaoSpanish : ILabelsAtualizacao
{
    public string Titulo => "Actualización del programa";
    public string VersaoEmUso => "Versión en uso";
    public string VersaoMaisRecente => "Versión más reciente";
    public string Novidades => "Novedades";
    public string Verificando => "Buscando actualizaciones...";
    public string EmDia => "El programa está actualizado.";
    public string NovaVersaoDisponivel => "Hay una nueva versión disponible.";
    public string FalhaNaVerificacao => "No fue posible buscar actualizaciones: {0}";
    public string LutaEmAndamento => "No es posible instalar con un combate en curso.";
    public string Instalar => "Instalar";
    public string Baixando => "Descargando el instalador...";
    public string FalhaNaInstalacao => "No fue posible descargar o iniciar el instalador: {0}";
    public string Fechar => "Cerrar";
}

/// <summary>
/// Same members and the same {0} placeholders as the other two sets.
/// </summary>
public class LabelsAtualizacaoEnglish : ILabelsAtualizacao
{
    public string Titulo => "Program update";
    public string VersaoEmUso => "Running version";
    public string VersaoMaisRecente => "Newest version";
    public string Novidades => "What's new";
    public string Verificando => "Checking for updates...";
    public string EmDia => "The program is up to date.";
    public string NovaVersaoDisponivel => "A new version is available.";
    public string FalhaNaVerificacao => "Could not check for updates: {0}";
    public string LutaEmAndamento => "The update cannot be installed while a bout is running.";
    public string Instalar => "Install";
    public string Baixando => "Downloading the installer...";
    public string FalhaNaInstalacao => "Could not download or start the installer: {0}";
    public string Fechar => "Close";
}
