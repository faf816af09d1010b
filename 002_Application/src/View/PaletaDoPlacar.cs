/*
 * Holds four brushes that paint one athlete's side of the scoreboard, plus one shared yellow
 * highlight brush. The two palettes, red and blue, are built once when the type is first used. Do
 * is the only selector between them. Every brush passes through Congelar, so the same instances
 * can be reused by any scoreboard window and thread.
 */
using Domain.Enums;
namespace Application.View
{
    public sealed record PaletaDoPlacar(
        System.Windows.Media.Brush FaixaNome,
        System.Windows.Media.Brush PainelPontos,
        System.Windows.Media.Brush PainelApagado,
        System.Windows.Media.Brush ColunaExterna)
    {
        // Amarelo de destaque. Igual nos dois.
        public static readonly System.Windows.Media.Brush AmareloDestaque =
            Congelar(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 0)));

        // Vermelha.
        public static readonly PaletaDoPlacar Vermelha = new(
            FaixaNome: Solido(114, 6, 3),
            PainelPontos: Congelar(new System.Windows.Media.RadialGradientBrush
            {
                // gradiente radial, com o brilho na base do painel
                GradientOrigin = new System.Windows.Point(0.5, 0.78),
                Center = new System.Windows.Point(0.5, 0.78),
                RadiusX = 0.5,
                RadiusY = 0.42,
                GradientStops = new()
                {
                    new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(249, 114, 64), 0.0),   // #F97240
                    new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(238, 69, 35), 0.5),
                    new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(223, 35, 17), 1.0),  // #DF2311
                },
            }),
            PainelApagado: Solido(84, 9, 5),
            ColunaExterna: Vertical(
                new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(145, 21, 11), 0.0),
                new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(158, 34, 19), 0.5),
                new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(137, 18, 10), 1.0)));

        // Azul.
        public static readonly PaletaDoPlacar Azul = new(
            FaixaNome: Solido(13, 26, 98),
            PainelPontos: Vertical(
                new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(31, 56, 196), 0.0),
                new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(36, 65, 228), 0.45),
                new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(29, 55, 201), 0.75),
                new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(20, 39, 149), 1.0)),
            PainelApagado: Solido(7, 15, 59),
            ColunaExterna: Vertical(
                new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(19, 38, 132), 0.0),
                new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(26, 49, 160), 0.5),
                new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(16, 32, 120), 1.0)));

        /// <summary>
        /// Only Red maps to the red palette; Blue, None and any other value get the blue one.
        /// </summary>
        public static PaletaDoPlacar Do(AthleteWinnerEnum atleta)
            => atleta == AthleteWinnerEnum.Red ? Vermelha : Azul;

        /// <summary>
        /// Builds a frozen solid brush from RGB bytes, e.g. Solido(84, 9, 5) for the red palette's
        /// PainelApagado.
        /// </summary>
        private static System.Windows.Media.Brush Solido(byte r, byte g, byte b)
            => Congelar(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(r, g, b)));

        /// <summary>
        /// Start (0.5, 0) and end (0.5, 1) are relative to the painted area, so offset 0 is the top
        /// edge and 1 the bottom. In the blue PainelPontos, the stop at 0.45 sits just above half
        /// the height.
        /// </summary>
        private static System.Windows.Media.Brush Vertical(params System.Windows.Media.GradientStop[] paradas)
            => Congelar(new System.Windows.Media.LinearGradientBrush(
                new System.Windows.Media.GradientStopCollection(paradas),
                new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1)));

        // Pincel congelado: imutável e acessível de qualquer thread
        private static System.Windows.Media.Brush Congelar(System.Windows.Media.Brush pincel)
        {
            // Freezing must happen before the brush is stored in a static field. An unfrozen brush
            // belongs to the thread that created it, which is whichever thread first touches this
            // type, and other threads could not use it. Once frozen, any attempt to modify it
            // throws.
            pincel.Freeze();
            return pincel;
        }
    }
}
