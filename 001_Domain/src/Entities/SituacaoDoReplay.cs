using Domain.Enums;

namespace Domain.Entities;

/// <summary>
/// What the scoreboards show of a video replay: its stage and the athlete who asked for it.
/// </summary>
public sealed record SituacaoDoReplay(EtapaDoReplayEnum Etapa, AthleteWinnerEnum Lado);
