/*
 * Carries a press from ControllerEngine's reading thread; Instance is the judge number, counted
 * from 1, that chose the controller read.
 */
using System;
using Application.Joysticks.Contracts;

namespace Application.Joysticks.Events;

/// <summary>A press on judge Instance's controller.</summary>
public class ActionEventArgs(int instance, JoystickState joystickState) : EventArgs
{
    public int Instance { get; } = instance;

    public JoystickState JoystickState { get; } = joystickState;
}
