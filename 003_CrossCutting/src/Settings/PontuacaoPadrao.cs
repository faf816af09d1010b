namespace CrossCutting.Settings;

public static class PontuacaoPadrao
{
    /// <summary>
    /// How many judges must agree to score: a stored value is brought into 1..3, the choices the
    /// settings window offers (0 gives 1, 5 gives 3).
    /// </summary>
    public static int NormalizarConfirmacaoDeJuizes(int valor) => Math.Clamp(valor, 1, 3);
}
