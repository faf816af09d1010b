/*
 * Holds the captions, status texts and confirmation questions declared by ILabelsManager in three
 * languages, one class per language. Every property is expression-bodied and returns a constant
 * literal, so the classes keep no state and any of them can stand in for another. Several members
 * come in pairs for two states of one element: ExternalScreenOff and ExternalScreenOn, Connected
 * and NotConnected, Configured and NotConfigured. Four members are yes-or-no questions about
 * Gam-Jeom.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

/// <summary>
/// Portuguese set; a member added to ILabelsManager has to be added here and in both other classes,
/// or the project will not compile.
/// </summary>
public class LabelsManagerPortuguese : ILabelsManager
{
    public string StartRound => "Iniciar Round";
    public string Pause => "Pausar / Continuar";
    public string Timeout => "Tempo Técnico";
    public string KyeShi => "Kye-Shi (Médico)";
    public string MatchLog => "Log da Luta";
    public string Scoreboard => "Editar Placar";
    public string EndMatch => "Encerrar Luta";
    /// <summary>
    /// ExternalScreenOff and ExternalScreenOn share the text up to the colon, so switching between
    /// them only changes the word after it; the English pair reads "External Screen: Off" and
    /// "External Screen: On".
    /// </summary>
    public string ExternalScreenOff => "Tela Externa: Desligada";
    public string ExternalScreenOn => "Tela Externa: Ligada";
    public string MatchManager => "Configurar Luta";
    public string HardwareTest => "Teste de Hardware";
    public string Configuration => "Configurações";
    public string Potencia => "Potência";
    public string CheckUpdates => "Buscar Atualizações";
    public string Connected => "Conectado";
    public string NotConnected => "Não conectado";
    public string Configured => "Luta configurada";
    public string NotConfigured => "Luta não configurada";
    /// <summary>
    /// The four Gam-Jeom texts are questions ending in "?", with blue and red kept apart and adding
    /// kept apart from removing; Confirm holds the matching caption word.
    /// </summary>
    public string AddBlueGamJeom => "Aplicar um Gam-Jeom ao atleta azul?";
    public string AddRedGamJeom => "Aplicar um Gam-Jeom ao atleta vermelho?";
    public string RemoveBlueGamJeom => "Remover um Gam-Jeom do atleta azul?";
    public string RemoveRedGamJeom => "Remover um Gam-Jeom do atleta vermelho?";
    public string Confirm => "Confirmação";
    public string Exit => "Deseja sair do programa?";
}

/// <summary>
/// Spanish set; its questions open with "¿" and end with "?", so these texts differ from the other
/// languages at both ends, not only at the end.
/// </summary>
public class LabelsManagerSpanish : ILabelsManager
{
    public string StartRound => "Iniciar Asalto";
    public string Pause => "Pausar / Reanudar";
    public string Timeout => "Tiempo Muerto";
    public string KyeShi => "Kye-Shi (Médico)";
    public string MatchLog => "Registro del Combate";
    public string Scoreboard => "Editar Marcador";
    public string EndMatch => "Terminar Combate";
    public string ExternalScreenOff => "Pantalla Externa: Apagada";
    public string ExternalScreenOn => "Pantalla Externa: Encendida";
    public string MatchManager => "Configurar Combate";
    public string HardwareTest => "Prueba de Hardware";
    public string Configuration => "Configuración";
    public string Potencia => "Potencia";
    public string CheckUpdates => "Buscar Actualizaciones";
    public string Connected => "Conectado";
    public string NotConnected => "No conectado";
    public string Configured => "Combate configurado";
    public string NotConfigured => "Combate no configurado";
    public string AddBlueGamJeom => "¿Aplicar un Gam-Jeom al atleta azul?";
    public string AddRedGamJeom => "¿Aplicar un Gam-Jeom al atleta rojo?";
    public string RemoveBlueGamJeom => "¿Quitar un Gam-Jeom al atleta azul?";
    public string RemoveRedGamJeom => "¿Quitar un Gam-Jeom al atleta rojo?";
    public string Confirm => "Confirmación";
    public string Exit => "¿Desea salir del programa?";
}

/// <summary>
/// English set; Potencia is given as "Power" here, while the Spanish and Portuguese sets use
/// "Potencia" and "Potência".
/// </summary>
public class LabelsManagerEnglish : ILabelsManager
{
    public string StartRound => "Start Round";
    public string Pause => "Pause / Resume";
    public string Timeout => "Timeout";
    public string KyeShi => "Kye-Shi (Doctor)";
    public string MatchLog => "Match Log";
    public string Scoreboard => "Edit Score";
    public string EndMatch => "End Match";
    public string ExternalScreenOff => "External Screen: Off";
    public string ExternalScreenOn => "External Screen: On";
    public string MatchManager => "Match Setup";
    public string HardwareTest => "Hardware Test";
    public string Configuration => "Settings";
    public string Potencia => "Power";
    public string CheckUpdates => "Check for Updates";
    public string Connected => "Connected";
    public string NotConnected => "Not connected";
    public string Configured => "Match configured";
    public string NotConfigured => "Match not configured";
    public string AddBlueGamJeom => "Give a Gam-Jeom to the blue athlete?";
    public string AddRedGamJeom => "Give a Gam-Jeom to the red athlete?";
    public string RemoveBlueGamJeom => "Remove a Gam-Jeom from the blue athlete?";
    public string RemoveRedGamJeom => "Remove a Gam-Jeom from the red athlete?";
    public string Confirm => "Confirmation";
    public string Exit => "Do you want to exit the program?";
}
