using System.Text.Json;
using Domain.Entities;

namespace Domain.Settings;

/// <summary>
/// Turns the joystick map into the text stored in GlobalRulesModel.JoystickConfig and back.
/// Empty or unreadable text gives the default map.
/// </summary>
public static class JoystickConfigSerializer
{
    public static string Serializar(JoystickConfiguration configuracao) =>
        JsonSerializer.Serialize(configuracao.Buttons);

    public static JoystickConfiguration Desserializar(string? texto)
    {
        JoystickConfiguration configuracao = new();
        if (string.IsNullOrWhiteSpace(texto))
        {
            return configuracao;
        }

        try
        {
            List<Button>? botoes = JsonSerializer.Deserialize<List<Button>>(texto);
            if (botoes is { Count: > 0 })
            {
                configuracao.Buttons.Clear();
                configuracao.Buttons.AddRange(botoes);
            }
        }
        catch (JsonException)
        {
        }

        return configuracao;
    }
}
