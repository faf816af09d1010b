/*
 * Holds one country's name, code and flag file name for display, builds a "Code - Name" label, and
 * asks CountryFlagService for the flag image on every read.
 */
using System.Windows.Media;
using Application.Services;

namespace Application.Views;

public class CountryFlagItem
{
    public string CountryName { get; set; } = string.Empty;

    public string Code { get; set; } = string.Empty;

    public string FlagFileName { get; set; } = string.Empty;

    public ImageSource? FlagImage => CountryFlagService.ObterMiniatura(FlagFileName);

    public string DisplayName => $"{Code} - {CountryName}";
}
