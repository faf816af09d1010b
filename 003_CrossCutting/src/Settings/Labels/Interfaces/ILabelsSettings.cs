/*
 * Read-only texts for the settings window. They cover the serial connection and its status
 * messages, the sensor and point-value fields, the joystick setup and the language choices.
 * Language.GetLabelsSettings builds one implementation per language and returns the chosen one, so
 * adding a property here means adding it to every language's implementation.
 */
namespace CrossCutting.Settings.Labels.Interfaces;

public interface ILabelsSettings
{
    string SerialConnection { get; }
    string Sensor { get; }
    string ComPort { get; }
    string Connect { get; }
    string ConnectionStatus { get; }
    string SensorStatus { get; }
    string Sensors { get; }
    string BodySensors { get; }
    string HeadSensors { get; }
    string BodyPoints { get; }
    string BodyTechPoints { get; }
    string HeadPoints { get; }
    string HeadTechPoints { get; }
    string PunchPoints { get; }
    string JudgeCount { get; }
    string OldVersion { get; }
    string Save { get; }
    string Close { get; }
    /// <summary>
    /// The language names are properties too, so each language's implementation supplies its own
    /// wording of all three.
    /// </summary>
    string Portuguese { get; }
    string Spanish { get; }
    string English { get; }
    string Connected { get; }
    string Disconnected { get; }
    string Port { get; }
    string Checking { get; }
    string SearchingReceivers { get; }
    string NoSerialPortFound { get; }
    string NoReceiverFound { get; }
    string ReceiverFound { get; }
    // {0} how many receivers were found
    string ReceiversFound { get; }
    string SaveSuccessfully { get; }
    string JoystickConfig { get; }
    string JoystickHint { get; }
    string JoystickJudge { get; }
    string JoystickCapture { get; }
    string JoystickClear { get; }
    string JoystickWaiting { get; }
    string ButtonPunch { get; }
    string ButtonBody { get; }
    string ButtonTech { get; }
    string AthleteBlue { get; }
    string AthleteRed { get; }
}
