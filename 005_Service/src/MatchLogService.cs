using Data;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace Service;

/// <summary>
/// The stored log of registered fights.
/// </summary>
public class MatchLogService
{
    /// <summary>
    /// The fight's logs in event order (the order they were saved in).
    /// </summary>
    public List<MatchLog> ObterLogsDaLuta(int fightId)
    {
        using BaseContext context = new();
        return context.MatchLogs.AsNoTracking()
            .Where(x => x.FightId == fightId)
            .OrderBy(x => x.Id)
            .ToList();
    }

    /// <summary>
    /// Which of the given fights have any log.
    /// </summary>
    public List<int> ObterLutasComLog(IEnumerable<int> fightIds)
    {
        List<int> ids = fightIds.ToList();
        using BaseContext context = new();
        return context.MatchLogs.AsNoTracking()
            .Where(x => x.FightId != null && ids.Contains(x.FightId.Value))
            .Select(x => x.FightId!.Value)
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Stores one event of a bout tied to a registered fight (log.FightId set). Throws when the
    /// database cannot be written; the caller decides whether the bout goes on.
    /// </summary>
    public void Salvar(MatchLog log)
    {
        using BaseContext context = new();
        context.MatchLogs.Add(log);
        context.SaveChanges();
    }
}
