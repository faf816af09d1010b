/*
 * Guards text resources and two settings helpers. Reflection walks every string label of each
 * language set, checking that it is filled in and that its {n} placeholders match the argument
 * count its caller passes, as listed in Formatos; other tests cover victory-reason texts, the
 * joystick map's serialization round trip and the clamping of the judge confirmation count.
 */
using System.Text.RegularExpressions;
using CrossCutting.Settings;
using Domain.Entities;
using Domain.Enums;
using Domain.Settings;

namespace Tests.Labels;

public class LabelsTests
{
    // Set.Member => arguments its caller in 002_Application passes to string.Format.
    private static readonly Dictionary<string, int> Formatos = new()
    {
        ["Atualizacao.FalhaNaVerificacao"] = 1, ["Atualizacao.FalhaNaInstalacao"] = 1,
        ["GamJeomTardio.Pontos"] = 1, ["Settings.ReceiversFound"] = 1, ["Retomada.LutaEncontrada"] = 7,
        ["MatchManager.DatabaseBackupCreated"] = 1, ["MatchManager.MatchLogHeader"] = 3,
        ["MatchManager.ErrorLoadingFights"] = 1, ["MatchManager.ErrorClearingFights"] = 1,
        ["MatchManager.ErrorSavingFight"] = 1, ["MatchManager.ErrorLoadingMatchLog"] = 1,
        ["Replay.Pergunta"] = 1, ["Replay.BotaoAzul"] = 1, ["Replay.BotaoVermelho"] = 1,
        ["Ovr.ErroBusca"] = 1, ["Ovr.NenhumaLuta"] = 1, ["Ovr.ErroGravar"] = 1, ["Ovr.ConfirmarLutaOcupada"] = 2,
        ["Ovr.LutaCarregada"] = 3, ["Ovr.AvisoConfiguracao"] = 2, ["Ovr.TituloJanelaLutas"] = 1,
        ["Ovr.EstadoConectado"] = 1, ["Ovr.Pendentes"] = 1, ["Ovr.Recusados"] = 1, ["Ovr.ParearSucesso"] = 3,
        ["Ovr.TesteFalhou"] = 1, ["Ovr.ParearFalhou"] = 1, ["Ovr.ConfirmarTrocaDeUrl"] = 1,
    };

    [Fact]
    public void Todo_texto_existe_e_usa_os_marcadores_que_o_chamador_passa()
    {
        // Keys seen with at least one placeholder; the final check then also catches Formatos
        // entries whose label no longer exists.
        var achados = new HashSet<string>();
        foreach (LanguageEnum idioma in new[] { LanguageEnum.Portuguese, LanguageEnum.Spanish, LanguageEnum.English })
        {
            Language lingua = Language.GetInstance(idioma);
            // Each GetLabels property returns one set object; its suffix plus the member name
            // makes the key, so GetLabelsOvr and ErroBusca give "Ovr.ErroBusca".
            foreach (var conjunto in typeof(Language).GetProperties().Where(p => p.Name.StartsWith("GetLabels")))
            {
                object labels = conjunto.GetValue(lingua)!;
                foreach (var membro in conjunto.PropertyType.GetProperties().Where(p => p.PropertyType == typeof(string)))
                {
                    string chave = $"{conjunto.Name["GetLabels".Length..]}.{membro.Name}";
                    string texto = (string)membro.GetValue(labels)!;
                    Assert.False(string.IsNullOrWhiteSpace(texto), $"{idioma} {chave}");

                    // Captures the digits after each opening brace, so "{0}" and "{1:N2}" both
                    // yield their index.
                    var indices = Regex.Matches(texto, @"\{(\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToHashSet();
                    // Keys not in Formatos expect no placeholders, since the default is 0.
                    int esperado = Formatos.GetValueOrDefault(chave);
                    // The set must be exactly 0 to n-1: Retomada.LutaEncontrada needs {0} through
                    // {6}, none skipped and none extra; repeating an index is allowed.
                    Assert.True(indices.SetEquals(Enumerable.Range(0, esperado)), $"{idioma} {chave}: {texto}");
                    if (esperado > 0)
                    {
                        achados.Add(chave);
                    }
                }
            }
        }

        // Sorted on both sides so the comparison ignores dictionary and discovery order.
        Assert.Equal(Formatos.Keys.Order(), achados.Order());
    }

    [Fact]
    public void Todo_motivo_de_vitoria_tem_texto_em_todo_idioma()
    {
        foreach (LanguageEnum idioma in new[] { LanguageEnum.Portuguese, LanguageEnum.Spanish, LanguageEnum.English })
        {
            foreach (MotivoVitoriaEnum motivo in Enum.GetValues<MotivoVitoriaEnum>())
            {
                string texto = TradutorDeMotivoVitoria.Traduzir(motivo, Language.GetInstance(idioma).GetLabelsMotivoVitoria);
                Assert.False(string.IsNullOrWhiteSpace(texto), $"{idioma} {motivo}");
            }
        }
    }

    [Fact]
    public void Mapa_do_joystick_sobrevive_a_ida_e_volta()
    {
        var origem = new JoystickConfiguration();
        origem.Buttons[4].JoystickOffset = 48;
        origem.Buttons[4].Value = 128;

        var destino = new JoystickConfiguration();
        List<Button> lista = destino.Buttons;
        // Serialize, read back, then copy into an existing configuration.
        destino.AplicarDe(JoystickConfigSerializer.Desserializar(JoystickConfigSerializer.Serializar(origem)));

        // AplicarDe fills the existing list instead of replacing it, so anything holding that list
        // sees the new values.
        Assert.Same(lista, destino.Buttons);
        Assert.Equal(18, destino.Buttons.Count);
        Button slot = destino.Buttons[4];
        // Only offset and value were changed; the other fields must match the source's defaults.
        Assert.Equal((origem.Buttons[4].Joystick, origem.Buttons[4].HitEnum, origem.Buttons[4].AthleteWinnerEnum, 48, 128),
            (slot.Joystick, slot.HitEnum, slot.AthleteWinnerEnum, slot.JoystickOffset, slot.Value));
    }

    /// <summary>
    /// Empty, null and malformed text all fall back to the default map of 18 buttons with no
    /// offsets.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData(null)]
    [InlineData("{not json")]
    public void Texto_vazio_ou_ilegivel_da_o_mapa_padrao(string? texto)
    {
        List<Button> botoes = JoystickConfigSerializer.Desserializar(texto).Buttons;

        Assert.Equal(18, botoes.Count);
        Assert.All(botoes, b => Assert.Null(b.JoystickOffset));
    }

    /// <summary>
    /// Values below 1 become 1 and values above 3 become 3.
    /// </summary>
    [Theory]
    [InlineData(-1, 1)]
    [InlineData(0, 1)]
    [InlineData(2, 2)]
    [InlineData(3, 3)]
    [InlineData(5, 3)]
    public void Confirmacao_de_juizes_fica_entre_1_e_3(int valor, int esperado) =>
        Assert.Equal(esperado, PontuacaoPadrao.NormalizarConfirmacaoDeJuizes(valor));
}
