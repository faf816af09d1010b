using Domain.Entities;
using Domain.Enums;

namespace Service.Retomada;

public static class RetomadaDeLuta
{
    /// <summary>
    /// Only a bout that had started and is not yet finished is offered for resuming.
    /// </summary>
    public static bool PodeRetomar(RetratoDaLuta? retrato) =>
        retrato is not null && retrato.MatchStatus is not (MatchStatusEnum.NotInitialized or MatchStatusEnum.Finished);
}
