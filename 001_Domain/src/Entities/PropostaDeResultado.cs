using Domain.Enums;

namespace Domain.Entities;

/// <summary>
/// The result the match service proposes when a bout ends, for the operator to confirm.
/// </summary>
public sealed record PropostaDeResultado(AthleteWinnerEnum Vencedor, MotivoVitoriaEnum Motivo);
