using Domain.Entities;
using Domain.Enums;

namespace Domain.Rules;

/// <summary>
/// The video replay quota and when its buttons may be pressed.
/// </summary>
public static class ReplayDeVideo
{
    public const int CotaMaxima = 10;

    /// <summary>
    /// A stored or typed quota adjusted into 0 to CotaMaxima.
    /// </summary>
    public static int NormalizarCota(int cota) => Math.Clamp(cota, 0, CotaMaxima);

    /// <summary>
    /// A replay may be asked for with quota left, no replay in progress and a bout under way
    /// (running or paused).
    /// </summary>
    public static bool BotaoHabilitado(CurrentMatch luta, AthleteWinnerEnum lado, AthleteWinnerEnum? emReplay)
    {
        int cota = lado == AthleteWinnerEnum.Blue ? luta.CotaDeVideoAzul : luta.CotaDeVideoVermelho;

        return cota > 0 && emReplay is null && (luta.IsRunning || luta.IsPaused);
    }
}
