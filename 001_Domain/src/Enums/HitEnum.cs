namespace Domain.Enums;

/// <summary>
/// One value per technique. The hardware test, the scoreboard and the settings spell some of them
/// in another way; those spellings are aliases of the same value so every caller agrees.
/// </summary>
public enum HitEnum
{
    punch = 1,
    body = 2,
    turningBody = 3,
    head = 4,
    turningHead = 5,
    hit = 6,
    HitToRemove = 7,

    Punch = punch,
    Body = body,
    BodyHit = body,
    Tech = turningBody,
    BodyTechHit = turningBody,
    HeadHit = head,
}
