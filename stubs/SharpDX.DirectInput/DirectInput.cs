// Stand-in for SharpDX.DirectInput (the package is not served here): only the members that
// Application.Joysticks.ControllerEngine calls. It reads game controllers through the operating
// system's joystick interface: Linux's joystick API (/dev/input/js*), Windows' winmm joyGetPosEx;
// on other systems it finds no controller. Offsets and values follow DirectInput's: axes 0..65535,
// buttons 128 pressed and 0 released.
using System.Runtime.InteropServices;

namespace SharpDX.DirectInput;

public enum DeviceClass
{
    GameControl = 4,
}

public enum DeviceEnumerationFlags
{
    AttachedOnly = 1,
}

public enum JoystickOffset
{
    X = 0,
    Y = 4,
    Z = 8,
    RotationX = 12,
    RotationY = 16,
    RotationZ = 20,
    Sliders0 = 24,
    Sliders1 = 28,
    Buttons0 = 48,
}

public sealed class DeviceInstance
{
    public Guid InstanceGuid { get; init; }
}

public struct JoystickUpdate
{
    public JoystickOffset Offset { get; init; }

    public int Value { get; init; }
}

public sealed class JoystickProperties
{
    public int BufferSize { get; set; }
}

public sealed class DirectInput : IDisposable
{
    /// <summary>
    /// Both arguments are ignored here, so every controller found is listed, whereas SharpDX passes
    /// the device class and the attached-only flag to DirectInput's enumeration, which filters by
    /// them. Each controller's number is carried in the first four bytes of its instance GUID,
    /// which the Joystick constructor reads back.
    /// </summary>
    public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags) =>
        Joystick.Encontrar().Select(n => new DeviceInstance { InstanceGuid = new Guid(n, 0, 0, new byte[8]) }).ToList();

    /// <summary>
    /// Empty here, while SharpDX's Dispose releases the underlying DirectInput COM object.
    /// </summary>
    public void Dispose()
    {
    }
}

public sealed class Joystick : IDisposable
{
    private const int EAGAIN = 11;
    private const int O_NONBLOCK = 0x800;

    private static readonly JoystickOffset[] EixosWinmm =
        [JoystickOffset.X, JoystickOffset.Y, JoystickOffset.Z, JoystickOffset.RotationZ, JoystickOffset.Sliders0, JoystickOffset.Sliders1];

    private readonly int _numero;
    private readonly Queue<JoystickUpdate> _fila = new();
    private int _fd = -1;
    private uint[]? _anterior;

    /// <summary>
    /// The DirectInput argument is ignored, unlike SharpDX, which creates the device through it.
    /// </summary>
    public Joystick(DirectInput directInput, Guid instanceGuid)
    {
        _numero = BitConverter.ToInt32(instanceGuid.ToByteArray(), 0);
    }

    public JoystickProperties Properties { get; } = new();

    /// <summary>The numbers of the controllers attached: js device numbers on Linux, joystick ids on Windows.</summary>
    internal static IEnumerable<int> Encontrar()
    {
        if (OperatingSystem.IsLinux() && Directory.Exists("/dev/input"))
            return Directory.GetFiles("/dev/input", "js*")
                .Select(f => int.TryParse(Path.GetFileName(f)[2..], out int n) ? n : -1)
                .Where(n => n >= 0).Order().ToList();
        if (OperatingSystem.IsWindows())
            return Enumerable.Range(0, (int)joyGetNumDevs()).Where(id => LerWinmm(id) is not null).ToList();
        return [];
    }

    public void Acquire()
    {
        if (!OperatingSystem.IsLinux())
            return;
        _fd = open($"/dev/input/js{_numero}", O_NONBLOCK);
        if (_fd < 0)
            throw new IOException($"js{_numero}: errno {Marshal.GetLastPInvokeError()}");
    }

    public void Poll()
    {
        if (OperatingSystem.IsLinux())
            LerLinux();
        else if (OperatingSystem.IsWindows())
            LerWindows();
    }

    public JoystickUpdate[] GetBufferedData()
    {
        int quantidade = Math.Min(_fila.Count, Math.Max(Properties.BufferSize, 1));
        return Enumerable.Range(0, quantidade).Select(_ => _fila.Dequeue()).ToArray();
    }

    public void Dispose()
    {
        if (_fd >= 0)
            close(_fd);
        _fd = -1;
    }

    // struct js_event { u32 time; s16 value; u8 type; u8 number; }: type 1 button, 2 axis, 0x80 initial state.
    private void LerLinux()
    {
        byte[] evento = new byte[8];
        while (true)
        {
            nint lidos = read(_fd, evento, evento.Length);
            if (lidos < 0)
            {
                int erro = Marshal.GetLastPInvokeError();
                if (erro == EAGAIN)
                    return;
                throw new IOException($"js{_numero}: errno {erro}");
            }

            if (lidos < evento.Length)
                return;

            short valor = BitConverter.ToInt16(evento, 4);
            byte numero = evento[7];
            if (evento[6] == 1 && numero < 128)
                Enfileirar((JoystickOffset)((int)JoystickOffset.Buttons0 + numero), valor != 0 ? 128 : 0);
            else if (evento[6] == 2 && numero < 8)
                Enfileirar((JoystickOffset)(numero * 4), (int)Math.Clamp((valor + 32767L) * 65535 / 65534, 0, 65535));
        }
    }

    private void LerWindows()
    {
        uint[] atual = LerWinmm(_numero) ?? throw new IOException($"joystick {_numero} unplugged");
        if (_anterior is not null)
        {
            for (int i = 0; i < EixosWinmm.Length; i++)
                if (atual[i] != _anterior[i])
                    Enfileirar(EixosWinmm[i], (int)atual[i]);
            for (int b = 0; b < 32; b++)
                if (((atual[6] ^ _anterior[6]) & (1u << b)) != 0)
                    Enfileirar((JoystickOffset)((int)JoystickOffset.Buttons0 + b), (atual[6] & (1u << b)) != 0 ? 128 : 0);
        }

        _anterior = atual;
    }

    private void Enfileirar(JoystickOffset offset, int valor) => _fila.Enqueue(new JoystickUpdate { Offset = offset, Value = valor });

    /// <summary>X, Y, Z, R, U, V and the buttons' bits, or null when that joystick id answers nothing.</summary>
    private static uint[]? LerWinmm(int id)
    {
        JOYINFOEX info = new() { dwSize = (uint)Marshal.SizeOf<JOYINFOEX>(), dwFlags = 0xFF };
        if (joyGetPosEx((uint)id, ref info) != 0)
            return null;
        return [info.dwXpos, info.dwYpos, info.dwZpos, info.dwRpos, info.dwUpos, info.dwVpos, info.dwButtons];
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct JOYINFOEX
    {
        public uint dwSize, dwFlags, dwXpos, dwYpos, dwZpos, dwRpos, dwUpos, dwVpos;
        public uint dwButtons, dwButtonNumber, dwPOV, dwReserved1, dwReserved2;
    }

    [DllImport("winmm.dll")]
    private static extern uint joyGetNumDevs();

    [DllImport("winmm.dll")]
    private static extern uint joyGetPosEx(uint uJoyID, ref JOYINFOEX pji);

    [DllImport("libc", SetLastError = true)]
    private static extern int open(string path, int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern nint read(int fd, byte[] buffer, nint count);

    [DllImport("libc")]
    private static extern int close(int fd);
}
