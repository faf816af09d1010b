namespace Domain.Rules;

/// <summary>
/// Port de persistência da memória burra da luta.
/// A Domain declara as assinaturas; a Aplicação define o caminho e o formato; o Infra implementa.
/// Todas as operações são silenciosas — nunca lançam exceção pública; erro de I/O é engolido.
/// A guarda é emburrecida: nenhuma lógica de orquestração existe aqui.
/// </summary>
public interface IGuardaDeRetrato
{
    /// <summary>
    /// Grava o retrato em arquivo, sobrescrevendo o anterior se existir.
    /// Silencioso em caso de erro de I/O (sem lançar exceção pública).
    /// </summary>
    void Salvar(Domain.Entities.RetratoDaLuta retrato);

    /// <summary>
    /// Lê e retorna o retrato do arquivo.
    /// Retorna null se o arquivo não existir ou estiver corrompido (nunca lança exceção pública).
    /// </summary>
    Domain.Entities.RetratoDaLuta? Carregar();

    /// <summary>
    /// Apaga o arquivo do retrato de forma idempotente.
    /// Silencioso se o arquivo não existir.
    /// </summary>
    void Apagar();
}
