using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Application.Views.Converters;

/// <summary>
/// Indica quais lutas possuem log importado. Recebe o Fight.Id. O conjunto e definido pela janela ao montar a grade.
/// </summary>
public sealed class LutaComLogConverter : IValueConverter
{
    /// <summary>
    /// Replaced as a whole, never mutated, so a converter reading during a swap sees either the old
    /// set or the new one.
    /// </summary>
    private static HashSet<int> _idsComLog = new();

    public static void DefinirLutasComLog( IEnumerable<int>? ids )
        => _idsComLog = ids is null ? new HashSet<int>() : new HashSet<int>( ids );

    public static bool PossuiLog( int fightId ) => _idsComLog.Contains( fightId );

    public object Convert( object? value, Type targetType, object? parameter, CultureInfo culture )
    {
        var possui = value is int fightId && _idsComLog.Contains( fightId );

        // In "opacidade" mode bouts without a log are dimmed to 0.35; otherwise the converter
        // returns a boolean.
        return parameter is string modo && modo.Equals( "opacidade", StringComparison.OrdinalIgnoreCase )
            ? (possui ? 1.0 : 0.35)
            : (object)possui;
    }

    public object ConvertBack( object? value, Type targetType, object? parameter, CultureInfo culture )
        => throw new NotSupportedException();
}
