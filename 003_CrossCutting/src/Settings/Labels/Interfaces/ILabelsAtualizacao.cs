namespace CrossCutting.Settings.Labels.Interfaces;

/// <summary>
/// Texts of the update window (FrmAtualizacao).
/// </summary>
public interface ILabelsAtualizacao
{
    string Titulo { get; }
    string VersaoEmUso { get; }
    string VersaoMaisRecente { get; }
    string Novidades { get; }
    string Verificando { get; }
    string EmDia { get; }
    string NovaVersaoDisponivel { get; }

    /// <summary>{0}: the reason.</summary>
    string FalhaNaVerificacao { get; }

    string LutaEmAndamento { get; }
    string Instalar { get; }
    string Baixando { get; }

    /// <summary>{0}: the reason.</summary>
    string FalhaNaInstalacao { get; }

    string Fechar { get; }
}
