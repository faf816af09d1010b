using System.IO.Ports;
using System.Text.RegularExpressions;
using CrossCutting.Patterns.ObserverPattern;
using Domain.Enums;

namespace CrossCutting.Settings;

// The receiver's frames (the project's own format; serial 115200 baud, 8N1).
// Every frame: start byte 0xA5, a type byte, the type's fields, then a checksum that is the XOR of
// every byte after the start byte.
//   'H' (0x48) hit:       A5 48 device technique athlete power battery xor   (8 bytes)
//   'B' (0x42) heartbeat: A5 42 device battery xor                           (5 bytes; each sensor, about once a second)
//   'R' (0x52) handshake: A5 52 xor                                          (3 bytes; the answer to the probe)
//   probe, PC to receiver: A5 3F xor ('?')
// device = DeviceEnum value, technique = HitEnum value, athlete = AthleteWinnerEnum value,
// power 0..255, battery 0..100 or 0xFF for none (-1).
// A heartbeat reaches the observers as a FrameRecept with no technique (Hit 0) and Power 0: it only
// carries the battery. An unknown type or a bad checksum drops the start byte and the search for
// the next start byte goes on from the byte after it.

public sealed record AtribuicaoDeReceptor(int Receptor, int Porta);

/// <summary>Turns byte chunks, split anywhere, into frames.</summary>
public sealed class DecodificadorDeQuadros
{
    public const byte Inicio = 0xA5;

    private readonly List<byte> _pendentes = [];

    /// <summary>True once a handshake answer has arrived.</summary>
    public bool Respondeu { get; private set; }

    public static byte[] Quadro(params byte[] corpo) =>
        [Inicio, .. corpo, corpo.Aggregate((byte)0, (x, b) => (byte)(x ^ b))];

    public List<FrameRecept> Alimentar(ReadOnlySpan<byte> bytes)
    {
        _pendentes.AddRange(bytes);
        List<FrameRecept> quadros = [];
        while (true)
        {
            int inicio = _pendentes.IndexOf(Inicio);
            _pendentes.RemoveRange(0, inicio < 0 ? _pendentes.Count : inicio);
            if (_pendentes.Count < 2)
                return quadros;

            int tamanho = _pendentes[1] switch { (byte)'H' => 8, (byte)'B' => 5, (byte)'R' => 3, _ => 0 };
            if (tamanho > 0 && _pendentes.Count < tamanho)
                return quadros;

            byte xor = 0;
            for (int i = 1; i < tamanho - 1; i++)
                xor ^= _pendentes[i];
            if (tamanho == 0 || xor != _pendentes[tamanho - 1])
            {
                _pendentes.RemoveAt(0);
                continue;
            }

            byte bateria = _pendentes[tamanho - 2];
            if (_pendentes[1] == 'R')
                Respondeu = true;
            else
                quadros.Add(new FrameRecept
                {
                    Device = (DeviceEnum)_pendentes[2],
                    Hit = tamanho == 8 ? (HitEnum)_pendentes[3] : 0,
                    AthleteWinner = tamanho == 8 ? (AthleteWinnerEnum)_pendentes[4] : AthleteWinnerEnum.None,
                    Power = tamanho == 8 ? _pendentes[5] : 0,
                    Battery = bateria == 0xFF ? -1 : bateria,
                });
            _pendentes.RemoveRange(0, tamanho);
        }
    }
}

/// <summary>
/// One of the five sensor receivers. It tells its observers each frame, and Update(null) when the
/// receiver or one of its sensors connects or drops.
/// </summary>
public class SerialConnection : ISubject
{
    public static readonly TimeSpan LimiteDeSilencio = TimeSpan.FromSeconds(3);

    private static readonly TimeSpan TempoDaSonda = TimeSpan.FromSeconds(1);

    private static readonly SerialConnection[] Instancias = Enumerable.Range(0, 5).Select(_ => new SerialConnection()).ToArray();

    private static readonly DeviceEnum[] Sensores = [DeviceEnum.BlueBody, DeviceEnum.RedBody, DeviceEnum.BlueHead, DeviceEnum.RedHead];

    private readonly List<IObserver> _observadores = [];
    private readonly Dictionary<DeviceEnum, DateTime> _ultimoSinal = [];
    private readonly Func<DateTime> _relogio;
    private DecodificadorDeQuadros _decodificador = new();
    private volatile SerialPort? _porta;
    private int _sensoresVivos;

    internal SerialConnection(Func<DateTime>? relogio = null) => _relogio = relogio ?? (() => DateTime.UtcNow);

    public static SerialConnection GetInstance(int indice) => Instancias[indice];

    public static SerialConnection[] GetAllInstance() => Instancias;

    public static bool IsAnyConnected() => Instancias.Any(x => x.IsConnected);

    /// <summary>The COM numbers of the serial ports present, held ones included.</summary>
    public static int[] ObterPortasDisponiveis() => SerialPort.GetPortNames()
        .Select(nome => Regex.Match(nome, @"^COM(\d+)$", RegexOptions.IgnoreCase))
        .Where(m => m.Success)
        .Select(m => int.Parse(m.Groups[1].Value))
        .Distinct().Order().ToArray();

    /// <summary>Probes every free port and gives each one that answers to a free receiver slot.</summary>
    public static Task<IReadOnlyList<AtribuicaoDeReceptor>> ConectarTodosAsync(CancellationToken token = default) =>
        Task.Run(() =>
        {
            List<AtribuicaoDeReceptor> atribuicoes = [];
            foreach (int com in PortasLivres())
            {
                token.ThrowIfCancellationRequested();
                SerialPort? porta = Sondar(com);
                if (porta is null)
                    continue;

                lock (Instancias)
                {
                    int livre = Array.FindIndex(Instancias, x => !x.IsConnected);
                    if (livre < 0)
                    {
                        porta.Dispose();
                        break;
                    }

                    Instancias[livre].Assumir(porta, com);
                    atribuicoes.Add(new AtribuicaoDeReceptor(livre, com));
                }
            }

            return (IReadOnlyList<AtribuicaoDeReceptor>)atribuicoes;
        }, token);

    public int Port { get; private set; }

    public bool IsConnected => _porta is not null;

    public bool BodyEnabled { get; private set; } = true;

    public bool HeadEnabled { get; private set; } = true;

    public bool BlueBodyIsConnected => SensorVivo(DeviceEnum.BlueBody);

    public bool RedBodyIsConnected => SensorVivo(DeviceEnum.RedBody);

    public bool BlueHeadIsConnected => SensorVivo(DeviceEnum.BlueHead);

    public bool RedHeadIsConnected => SensorVivo(DeviceEnum.RedHead);

    public void SetBodyEnabled(bool habilitado) => BodyEnabled = habilitado;

    public void SetHeadEnabled(bool habilitado) => HeadEnabled = habilitado;

    /// <summary>Connects to that port, or with null to the first free port with a receiver; the port, or -1.</summary>
    public int Connect(int? com)
    {
        foreach (int candidata in com is int fixa ? [fixa] : PortasLivres())
        {
            SerialPort? porta = Sondar(candidata);
            if (porta is null)
                continue;

            Assumir(porta, candidata);
            return candidata;
        }

        return -1;
    }

    public void Disconnected()
    {
        SerialPort? porta = Interlocked.Exchange(ref _porta, null);
        if (porta is null)
            return;

        Port = 0;
        lock (_ultimoSinal)
            _ultimoSinal.Clear();
        _sensoresVivos = 0;
        try
        {
            porta.Dispose();
        }
        catch (Exception)
        {
        }

        Notify(null);
    }

    public void Attach(IObserver observer)
    {
        lock (_observadores)
            if (!_observadores.Contains(observer))
                _observadores.Add(observer);
    }

    public void Detach(IObserver observer)
    {
        lock (_observadores)
            _observadores.Remove(observer);
    }

    public void Notify(FrameRecept? frameRecept)
    {
        IObserver[] observadores;
        lock (_observadores)
            observadores = [.. _observadores];
        foreach (IObserver observador in observadores)
        {
            try
            {
                observador.Update(frameRecept);
            }
            catch (Exception)
            {
                // An observer's failure must not stop the others nor the read loop.
            }
        }
    }

    /// <summary>Bytes read from the receiver: every frame marks its sensor alive and goes to the observers.</summary>
    internal void Receber(ReadOnlySpan<byte> bytes)
    {
        foreach (FrameRecept quadro in _decodificador.Alimentar(bytes))
        {
            lock (_ultimoSinal)
                _ultimoSinal[quadro.Device] = _relogio();
            VerificarSensores();
            Notify(quadro);
        }
    }

    /// <summary>Tells the observers (Update(null)) when a sensor has come alive or fallen silent.</summary>
    internal void VerificarSensores()
    {
        int vivos = 0;
        for (int i = 0; i < Sensores.Length; i++)
            vivos |= SensorVivo(Sensores[i]) ? 1 << i : 0;
        if (Interlocked.Exchange(ref _sensoresVivos, vivos) != vivos)
            Notify(null);
    }

    private bool SensorVivo(DeviceEnum sensor)
    {
        lock (_ultimoSinal)
            return _ultimoSinal.TryGetValue(sensor, out DateTime ultimo) && _relogio() - ultimo < LimiteDeSilencio;
    }

    private static IEnumerable<int> PortasLivres() =>
        ObterPortasDisponiveis().Except(Instancias.Where(x => x.IsConnected).Select(x => x.Port)).ToArray();

    /// <summary>Opens the port and sends the probe; the open port if a receiver answers in time.</summary>
    private static SerialPort? Sondar(int com)
    {
        SerialPort porta = new($"COM{com}", 115200) { ReadTimeout = 100 };
        try
        {
            porta.Open();
            byte[] sonda = DecodificadorDeQuadros.Quadro((byte)'?');
            porta.Write(sonda, 0, sonda.Length);
            DecodificadorDeQuadros decodificador = new();
            byte[] buffer = new byte[64];
            DateTime limite = DateTime.UtcNow + TempoDaSonda;
            while (!decodificador.Respondeu && DateTime.UtcNow < limite)
            {
                try
                {
                    decodificador.Alimentar(buffer.AsSpan(0, porta.Read(buffer, 0, buffer.Length)));
                }
                catch (TimeoutException)
                {
                }
            }

            if (decodificador.Respondeu)
                return porta;
        }
        catch (Exception)
        {
            // Port busy or gone.
        }

        porta.Dispose();
        return null;
    }

    private void Assumir(SerialPort porta, int com)
    {
        _decodificador = new DecodificadorDeQuadros();
        Port = com;
        porta.ReadTimeout = 500;
        _porta = porta;
        new Thread(() => Ler(porta)) { IsBackground = true, Name = $"Receptor COM{com}" }.Start();
        Notify(null);
    }

    private void Ler(SerialPort porta)
    {
        byte[] buffer = new byte[256];
        while (_porta == porta)
        {
            try
            {
                Receber(buffer.AsSpan(0, porta.Read(buffer, 0, buffer.Length)));
            }
            catch (TimeoutException)
            {
                VerificarSensores();
            }
            catch (Exception)
            {
                // The receiver was unplugged, or Disconnected closed the port.
                if (_porta == porta)
                    Disconnected();
            }
        }
    }
}
