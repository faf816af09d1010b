using System;
using System.Collections.Generic;
using System.Threading;
using Application.Joysticks.Contracts;
using Application.Joysticks.Events;
using SharpDX.DirectInput;

namespace Application.Joysticks;

/// <summary>
/// Reads judge N's arcade controller (the N-th game controller attached) on its own thread and
/// raises Action, on that thread, for each press. With no such controller it waits and looks again.
/// </summary>
public class ControllerEngine
{
    private readonly int _juiz;
    private volatile bool _parado;

    public event EventHandler<ActionEventArgs>? Action;

    public ControllerEngine(int judge)
    {
        _juiz = judge;
        new Thread(Ler) { IsBackground = true, Name = $"Controle do juiz {judge}" }.Start();
    }

    public void Parar() => _parado = true;

    private void Ler()
    {
        using DirectInput directInput = new();
        while (!_parado)
        {
            try
            {
                IList<DeviceInstance> controles = directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly);
                if (controles.Count >= _juiz)
                {
                    using Joystick joystick = new(directInput, controles[_juiz - 1].InstanceGuid);
                    joystick.Properties.BufferSize = 128;
                    joystick.Acquire();
                    while (!_parado)
                    {
                        joystick.Poll();
                        foreach (JoystickUpdate update in joystick.GetBufferedData())
                        {
                            if (Pressionado(update))
                                Action?.Invoke(this, new ActionEventArgs(_juiz, new JoystickState((int)update.Offset, update.Value)));
                        }

                        Thread.Sleep(10);
                    }
                }
            }
            catch (Exception)
            {
                // Controller unplugged: look for it again.
            }

            Thread.Sleep(1000);
        }
    }

    // A button pressed, or an axis pushed towards one end; releases and the return to centre are not presses.
    private static bool Pressionado(JoystickUpdate update) => update.Offset >= JoystickOffset.Buttons0
        ? update.Value != 0
        : Math.Abs(update.Value - 32767) > 16384;
}
