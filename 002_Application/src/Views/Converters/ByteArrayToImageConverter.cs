/*
 * Turns a byte array into a frozen WPF image for bindings. The converter parameter chooses what
 * comes back: the image itself, a Visibility that shows when an image exists ("visibility"), or
 * one that shows when it is absent ("ausente").
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
namespace Application.Views.Converters;
public sealed class ByteArrayToImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var imagem = CriarImagem(value);
        // An unrecognised parameter string behaves like no parameter and returns the image.
        var modo = parameter as string;

        if (modo is null)
            return imagem!; // null aqui e "nao definido"; em XAML, {x:Null}.

        if (modo.Equals("visibility", StringComparison.OrdinalIgnoreCase))
            return imagem is null ? Visibility.Collapsed : Visibility.Visible;

        if (modo.Equals("ausente", StringComparison.OrdinalIgnoreCase))
            return imagem is null ? Visibility.Visible : Visibility.Collapsed;

        return imagem!;
    }

    private static BitmapImage? CriarImagem(object? value)
    {
        // A value that is not a byte array, or an empty one, counts as no image, the same as a
        // decode failure.
        if (value is not byte[] bytes || bytes.Length == 0)
            return null;

        try
        {
            using var stream = new MemoryStream(bytes);

            var imagem = new BitmapImage();
            imagem.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the stream can be disposed when the
            // using scope ends.
            imagem.CacheOption = BitmapCacheOption.OnLoad;
            imagem.StreamSource = stream;
            imagem.EndInit();

            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // built it.
            imagem.Freeze();

            return imagem;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// One-way only; values pushed back from the target are ignored.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}
