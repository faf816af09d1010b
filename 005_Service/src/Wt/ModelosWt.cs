/*
 * Data types for the link to the results system: enums for the link's state, each HTTP answer and
 * a pairing attempt, and records that carry those answers, the court's bouts and their optional
 * rules. LutaWt reads its situation through SituacaoLutaWtConverter, so an unknown value becomes
 * Desconhecida instead of failing the whole list.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Domain.Enums;

namespace Service.Wt;

/// <summary>
/// ServicoWt.Situacao chooses in order: Desabilitada when not enabled, SemConfiguracao when the
/// address or court is invalid, then the last contact's state, or Aguardando before any call to the
/// configured address.
/// </summary>
public enum EstadoIntegracaoWt
{
    Desabilitada,
    SemConfiguracao,
    Aguardando,
    Conectada,
    SemConexao,
    TokenInvalido,
}

/// <summary>
/// ChamarAsync maps success to Ok, 401 and 403 to NaoAutorizado, any other 4xx to Recusado and the
/// remaining codes to Erro; SemConexao means the call threw before any answer.
/// </summary>
public enum EstadoRespostaWt
{
    Ok,
    NaoAutorizado,
    /// <summary>The server understood the request and refused it (any other 4xx).</summary>
    Recusado,
    SemConexao,
    Erro,
}

public enum EstadoPareamentoWt
{
    Pareado,
    Falhou,
    MuitasTentativas,
    SemConexao,
    Erro,
}

public enum SituacaoLutaWt
{
    Desconhecida,
    Disponivel,
    Carregada,
    EmAndamento,
}

/// <summary>A situation the program does not know reads as Desconhecida.</summary>
internal sealed class SituacaoLutaWtConverter : JsonConverter<SituacaoLutaWt>
{
    /// <summary>
    /// The match ignores case, so "emandamento" reads as EmAndamento.
    /// </summary>
    public override SituacaoLutaWt Read(ref Utf8JsonReader reader, Type tipo, JsonSerializerOptions opcoes) =>
        Enum.TryParse(reader.GetString(), true, out SituacaoLutaWt situacao) ? situacao : SituacaoLutaWt.Desconhecida;

    public override void Write(Utf8JsonWriter writer, SituacaoLutaWt situacao, JsonSerializerOptions opcoes) =>
        writer.WriteStringValue(situacao.ToString());
}

public sealed record SituacaoWt(EstadoIntegracaoWt Estado, DateTime? UltimoContato, int Pendentes, int Recusados);

public sealed record RespostaWt(EstadoRespostaWt Estado, int? Codigo = null, string? Mensagem = null)
{
    /// <summary>
    /// Recusado is not a success, though it still marks the court as reached.
    /// </summary>
    public bool Sucesso => Estado == EstadoRespostaWt.Ok;
}

public sealed record RespostaLutasWt(RespostaWt Resposta, IReadOnlyList<LutaWt> Lutas);

public sealed record ResultadoPareamentoWt(
    EstadoPareamentoWt Estado, string? Url = null, int Quadra = 0, string? Evento = null, string? Area = null,
    string? Mensagem = null)
{
    public bool Sucesso => Estado == EstadoPareamentoWt.Pareado;
}

/// <summary>One of the court's bouts as the results system lists it.</summary>
public sealed record LutaWt
{
    public string Numero { get; init; } = string.Empty;
    public string Fase { get; init; } = string.Empty;
    [JsonConverter(typeof(SituacaoLutaWtConverter))]
    public SituacaoLutaWt Situacao { get; init; }
    public string NomeAzul { get; init; } = string.Empty;
    public string PaisAzul { get; init; } = string.Empty;
    public string NomeVermelho { get; init; } = string.Empty;
    public string PaisVermelho { get; init; } = string.Empty;
    public string Categoria { get; init; } = string.Empty;
    public ConfiguracaoLutaWt? Configuracao { get; init; }
}

/// <summary>
/// The rules the results system sets for a bout; a missing value keeps the screen's. Times in
/// seconds.
/// </summary>
public sealed record ConfiguracaoLutaWt
{
    public int? Rounds { get; init; }
    public int? TempoRound { get; init; }
    public int? TempoDescanso { get; init; }
    public int? TempoGoldenRound { get; init; }
    public int? DiferencaDePontos { get; init; }
    public int? MaxGamJeom { get; init; }
    public VictoryCriteriaEnum? CriterioVitoria { get; init; }
}
