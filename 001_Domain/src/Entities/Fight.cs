namespace Domain.Entities;

/// <summary>
/// A registered bout. Deleting clears IsActive, so the row and its logs remain.
/// </summary>
public class Fight
{
    public int Id { get; set; }

    public string MatchNumber { get; set; } = string.Empty;

    public string BlueAthleteName { get; set; } = string.Empty;

    public string RedAthleteName { get; set; } = string.Empty;

    public string BlueSigla { get; set; } = string.Empty;

    public string RedSigla { get; set; } = string.Empty;

    public byte[]? BlueLogoAcademia { get; set; }

    public byte[]? RedLogoAcademia { get; set; }

    public bool IsActive { get; set; }

    public DateTime CreatedAt { get; set; }

    public List<MatchLog> MatchLogs { get; set; } = [];
}
