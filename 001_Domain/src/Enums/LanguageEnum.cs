/*
 * Interface language; PT_BR is an alias of Portuguese (0).
 */
namespace Domain.Enums;

public enum LanguageEnum
{
    Portuguese = 0,
    Spanish = 1,
    English = 2,

    PT_BR = Portuguese,
}
