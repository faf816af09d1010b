namespace Service.Wt;

/// <summary>
/// Pairing codes are eight letters or digits, written "ABCD-1234"; case, spaces and dashes typed
/// by the operator do not matter.
/// </summary>
public static class PareadorWt
{
    /// <summary>The code in its "ABCD-1234" form, or null when it cannot be one.</summary>
    public static string? NormalizarCodigo(string? texto)
    {
        string codigo = new((texto ?? string.Empty).Where(c => c != '-' && !char.IsWhiteSpace(c))
            .Select(char.ToUpperInvariant).ToArray());
        return codigo.Length == 8 && codigo.All(char.IsAsciiLetterOrDigit) ? $"{codigo[..4]}-{codigo[4..]}" : null;
    }
}
