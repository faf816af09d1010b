/*
 * Provides the match setup and fight list texts in Portuguese, Spanish and English, one class per
 * language implementing ILabelsMatchManager with constant expression-bodied properties. Several
 * members are composite format strings: DatabaseBackupCreated takes one argument, MatchLogHeader
 * takes three, and each Error member takes one. Every language keeps the same placeholder indexes,
 * so one format call with the same arguments serves all three.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

/// <summary>
/// Portuguese set; MatchLog here repeats the Portuguese ILabelsManager.MatchLog text, but the two
/// are separate members, so a wording change has to be made in both places to keep them the same.
/// </summary>
public class LabelsMatchManagerPortuguese : ILabelsMatchManager
{
    public string Rounds => "Rounds";
    public string RoundTime => "Tempo do Round";
    public string KyeShiTime => "Tempo de Kye-Shi";
    public string RestTime => "Tempo de Descanso";
    public string GoldenRoundTime => "Tempo do Golden Round";
    public string DifferentialScore => "Diferença de Pontos";
    public string MaxGamJeom => "Máximo de Gam-Jeom";
    public string CotaDeVideo => "Cota de Replay de Vídeo";
    public string VictoryBy => "Vitória por";
    public string BodyLevel => "Nível do Colete";
    public string HeadLevel => "Nível do Capacete";
    public string lblMatchNumber => "Número da Luta";
    public string BlueAthlete => "Atleta Azul";
    public string RedAthlete => "Atleta Vermelho";
    public string BlueSigla => "País Azul";
    public string RedSigla => "País Vermelho";
    public string Save => "Salvar";
    public string ManageFights => "Gerenciar Lutas";
    public string Blue => "Azul";
    public string Red => "Vermelho";
    /// <summary>
    /// "\n" breaks the line before and after the {0} path, and "\n\n" leaves an empty line before
    /// the last sentence; with a path P, the English text shows the notice, then P alone on its own
    /// line, a blank line, then "A new database was created."
    /// </summary>
    public string DatabaseBackupCreated => "O banco de dados não pôde ser aberto e foi guardado em:\n{0}\n\nUm banco novo foi criado.";
    public string FightManagerTitle => "Gerenciador de Lutas";
    public string MatchLog => "Log da Luta";
    public string Select => "Selecionar";
    public string ViewMatchLog => "Ver Log";
    public string NoFightsRegistered => "Nenhuma luta cadastrada.";
    public string AddRow => "Adicionar Luta";
    public string ReorderByFightNumber => "Ordenar por Número";
    public string ClearAll => "Limpar Tudo";
    public string ConfirmClearAll => "Remover todas as lutas cadastradas?";
    public string AllFightsClearedSuccess => "Todas as lutas foram removidas.";
    public string NoMatchLogForFight => "Esta luta não possui log.";
    /// <summary>
    /// The placeholder order is fight number, blue name, red name; for example, 12, "X" and "Y"
    /// give "Luta 12 — X x Y" here and "Fight 12 — X vs Y" in English. The mark between the number
    /// and the names is an em dash, not a hyphen.
    /// </summary>
    public string MatchLogHeader => "Luta {0} — {1} x {2}";
    /// <summary>
    /// Each Error text puts the {0} message after a colon and a space, so a message M reads "Erro
    /// ao carregar as lutas: M".
    /// </summary>
    public string ErrorLoadingFights => "Erro ao carregar as lutas: {0}";
    public string ErrorClearingFights => "Erro ao remover as lutas: {0}";
    public string ErrorSavingFight => "Erro ao salvar a luta: {0}";
    public string ErrorLoadingMatchLog => "Erro ao carregar o log da luta: {0}";
}

/// <summary>
/// Spanish set; it uses "vs" in MatchLogHeader where the Portuguese set uses "x", so the separator
/// between the two names depends on the language.
/// </summary>
public class LabelsMatchManagerSpanish : ILabelsMatchManager
{
    public string Rounds => "Asaltos";
    public string RoundTime => "Tiempo del Asalto";
    public string KyeShiTime => "Tiempo de Kye-Shi";
    public string RestTime => "Tiempo de Descanso";
    public string GoldenRoundTime => "Tiempo del Golden Round";
    public string DifferentialScore => "Diferencia de Puntos";
    public string MaxGamJeom => "Máximo de Gam-Jeom";
    public string CotaDeVideo => "Cupo de Repetición de Video";
    public string VictoryBy => "Victoria por";
    public string BodyLevel => "Nivel del Peto";
    public string HeadLevel => "Nivel del Casco";
    /// <summary>
    /// lblMatchNumber keeps its lower-case name as declared on ILabelsMatchManager; renaming it
    /// here alone would break the interface implementation.
    /// </summary>
    public string lblMatchNumber => "Número del Combate";
    public string BlueAthlete => "Atleta Azul";
    public string RedAthlete => "Atleta Rojo";
    public string BlueSigla => "País Azul";
    public string RedSigla => "País Rojo";
    public string Save => "Guardar";
    public string ManageFights => "Gestionar Combates";
    public string Blue => "Azul";
    public string Red => "Rojo";
    public string DatabaseBackupCreated => "La base de datos no se pudo abrir y se guardó en:\n{0}\n\nSe creó una base nueva.";
    public string FightManagerTitle => "Gestor de Combates";
    public string MatchLog => "Registro del Combate";
    public string Select => "Seleccionar";
    public string ViewMatchLog => "Ver Registro";
    public string NoFightsRegistered => "No hay combates registrados.";
    public string AddRow => "Agregar Combate";
    public string ReorderByFightNumber => "Ordenar por Número";
    public string ClearAll => "Borrar Todo";
    public string ConfirmClearAll => "¿Quitar todos los combates registrados?";
    public string AllFightsClearedSuccess => "Se quitaron todos los combates.";
    public string NoMatchLogForFight => "Este combate no tiene registro.";
    public string MatchLogHeader => "Combate {0} — {1} vs {2}";
    public string ErrorLoadingFights => "Error al cargar los combates: {0}";
    public string ErrorClearingFights => "Error al quitar los combates: {0}";
    public string ErrorSavingFight => "Error al guardar el combate: {0}";
    public string ErrorLoadingMatchLog => "Error al cargar el registro del combate: {0}";
}

/// <summary>
/// English set; DifferentialScore reads "Point Gap", which differs only in capitals from the
/// English DiferencaDePontos text in LabelsMotivoVitoriaEnglish.
/// </summary>
public class LabelsMatchManagerEnglish : ILabelsMatchManager
{
    public string Rounds => "Rounds";
    public string RoundTime => "Round Time";
    public string KyeShiTime => "Kye-Shi Time";
    public string RestTime => "Rest Time";
    public string GoldenRoundTime => "Golden Round Time";
    public string DifferentialScore => "Point Gap";
    public string MaxGamJeom => "Max Gam-Jeom";
    public string CotaDeVideo => "Video Replay Quota";
    public string VictoryBy => "Victory by";
    public string BodyLevel => "Body Level";
    public string HeadLevel => "Head Level";
    public string lblMatchNumber => "Match Number";
    public string BlueAthlete => "Blue Athlete";
    public string RedAthlete => "Red Athlete";
    public string BlueSigla => "Blue Country";
    public string RedSigla => "Red Country";
    public string Save => "Save";
    public string ManageFights => "Manage Fights";
    public string Blue => "Blue";
    public string Red => "Red";
    /// <summary>
    /// Only index {0} appears, so a string.Format call with extra arguments still works, while a
    /// call with no arguments throws FormatException.
    /// </summary>
    public string DatabaseBackupCreated => "The database could not be opened and was set aside at:\n{0}\n\nA new database was created.";
    public string FightManagerTitle => "Fight Manager";
    public string MatchLog => "Match Log";
    public string Select => "Select";
    public string ViewMatchLog => "View Log";
    public string NoFightsRegistered => "No fights registered.";
    public string AddRow => "Add Fight";
    public string ReorderByFightNumber => "Sort by Number";
    public string ClearAll => "Clear All";
    public string ConfirmClearAll => "Remove all registered fights?";
    public string AllFightsClearedSuccess => "All fights were removed.";
    public string NoMatchLogForFight => "This fight has no log.";
    public string MatchLogHeader => "Fight {0} — {1} vs {2}";
    public string ErrorLoadingFights => "Error loading the fights: {0}";
    public string ErrorClearingFights => "Error removing the fights: {0}";
    public string ErrorSavingFight => "Error saving the fight: {0}";
    public string ErrorLoadingMatchLog => "Error loading the match log: {0}";
}
