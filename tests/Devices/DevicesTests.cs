/*
 * Feeds raw bytes into SerialConnection, which decodes them with DecodificadorDeQuadros and passes
 * results to attached observers, and checks what those observers receive. A sensor's change of
 * presence arrives as Update(null) and a decoded frame as its FrameRecept; the silence test
 * injects a clock so the drop after LimiteDeSilencio is reached without waiting.
 */
using CrossCutting.Patterns.ObserverPattern;
using CrossCutting.Settings;
using Domain.Enums;

namespace Tests.Devices;

public class DevicesTests
{
    private sealed class Observador : IObserver
    {
        public List<FrameRecept?> Recebidos { get; } = [];

        public void Update(FrameRecept? frameRecept) => Recebidos.Add(frameRecept);
    }

    /// <summary>
    /// Builds a frame with the decoder's own framing, so the tests need not restate the byte
    /// layout.
    /// </summary>
    private static byte[] Quadro(params byte[] corpo) => DecodificadorDeQuadros.Quadro(corpo);

    // Hit on the red headgear by blue, power 37, battery 81; heartbeat of the blue chest, no battery.
    public static TheoryData<byte[], int, DeviceEnum, HitEnum, AthleteWinnerEnum, int, int> Quadros => new()
    {
        { Quadro((byte)'H', 7, 4, 1, 37, 81), 8, DeviceEnum.RedHead, HitEnum.head, AthleteWinnerEnum.Blue, 37, 81 },
        { Quadro((byte)'H', 7, 4, 1, 37, 81), 3, DeviceEnum.RedHead, HitEnum.head, AthleteWinnerEnum.Blue, 37, 81 },
        { [0x13, 0xA5, 0x99, .. Quadro((byte)'B', 4, 50)[..^1], 0x00, .. Quadro((byte)'H', 7, 4, 1, 37, 81)], 1, DeviceEnum.RedHead, HitEnum.head, AthleteWinnerEnum.Blue, 37, 81 },
        { Quadro((byte)'B', 4, 0xFF), 5, DeviceEnum.BlueBody, 0, AthleteWinnerEnum.None, 0, -1 },
    };

    /// <summary>
    /// The same bytes are cut at chunk sizes 8, 3 and 1, so frames arrive split across calls; one
    /// case adds leading noise and a frame with its last byte dropped, and the last expects a 0xFF
    /// battery byte reported as -1.
    /// </summary>
    [Theory]
    [MemberData(nameof(Quadros))]
    public void Bytes_EmPedacos_ViramUmQuadroParaOsObservadores(
        byte[] bytes, int pedaco, DeviceEnum device, HitEnum hit, AthleteWinnerEnum atleta, int potencia, int bateria)
    {
        SerialConnection receptor = new();
        Observador observador = new();
        receptor.Attach(observador);

        // Chunk yields arrays of at most pedaco bytes, the last one shorter when the length does
        // not divide evenly.
        foreach (byte[] parte in bytes.Chunk(pedaco))
            receptor.Receber(parte);

        // The sensor comes alive (Update(null)), then its frame; garbage and the bad-checksum frame give nothing.
        Assert.Equal(2, observador.Recebidos.Count);
        Assert.Null(observador.Recebidos[0]);
        FrameRecept quadro = observador.Recebidos[1]!;
        Assert.Equal((device, hit, atleta, potencia, bateria),
            (quadro.Device, quadro.Hit, quadro.AthleteWinner, quadro.Power, quadro.Battery));
    }

    // FrmSettings attaches on SelectionChanged and again in its constructor, then detaches once on closing.
    [Fact]
    public void Observador_AnexadoDuasVezes_SaiComUmDetach()
    {
        SerialConnection receptor = new();
        Observador observador = new();
        receptor.Attach(observador);
        receptor.Attach(observador);
        // Whether Attach ignores the repeat or Detach removes every entry, one Detach must leave
        // the observer receiving nothing.
        receptor.Detach(observador);

        receptor.Notify(null);

        Assert.Empty(observador.Recebidos);
    }

    [Fact]
    public void RespostaDaSonda_MarcaQueHaReceptorSemGerarQuadro()
    {
        DecodificadorDeQuadros decodificador = new();

        // An 'R' frame produces nothing for observers but records that a receiver answered.
        Assert.Empty(decodificador.Alimentar(Quadro((byte)'R')));
        Assert.True(decodificador.Respondeu);
    }

    [Fact]
    public void SensorCalado_AlemDoLimite_CaiEOsObservadoresSaoAvisados()
    {
        DateTime agora = new(2026, 1, 1);
        // The lambda captures the local, so moving agora below moves the receiver's clock.
        SerialConnection receptor = new(() => agora);
        Observador observador = new();
        receptor.Attach(observador);

        receptor.Receber(Quadro((byte)'B', (byte)DeviceEnum.BlueBody, 90));
        // One millisecond short of the limit, the sensor still counts as connected.
        agora += SerialConnection.LimiteDeSilencio - TimeSpan.FromMilliseconds(1);
        receptor.VerificarSensores();
        Assert.True(receptor.BlueBodyIsConnected);
        Assert.False(receptor.RedBodyIsConnected);

        // Reaching the limit exactly is enough to drop it, so the check is inclusive.
        agora += TimeSpan.FromMilliseconds(1);
        receptor.VerificarSensores();

        Assert.False(receptor.BlueBodyIsConnected);
        // Notifications: null when it came alive, its frame, then null when it dropped.
        Assert.Equal(3, observador.Recebidos.Count);
        Assert.Equal(90, observador.Recebidos[1]!.Battery);
        Assert.Null(observador.Recebidos[2]);
    }
}
