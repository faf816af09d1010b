/*
 * Hands out one Language object per LanguageEnum value, created on first request and kept for the
 * life of the process. Each of its getters picks the Portuguese, Spanish or English implementation
 * of a label interface by that value. Callers get a Language from GetInstance, then read a getter
 * such as GetLabelsSettings to obtain one window's texts. Any LanguageEnum value other than
 * Spanish or English falls back to Portuguese.
 */
using CrossCutting.Settings.Labels.Implementation;
using CrossCutting.Settings.Labels.Interfaces;
using Domain.Enums;

namespace CrossCutting.Settings;

/// <summary>
/// The texts of every window in one language. Each label set has an interface in
/// Labels.Interfaces and one implementation per language in Labels.Implementation.
/// </summary>
public class Language
{
    /// <summary>
    /// Cache of created instances, one per LanguageEnum value. It is also the lock object in
    /// GetInstance, because Dictionary does not support concurrent writes.
    /// </summary>
    private static readonly Dictionary<LanguageEnum, Language> Instancias = [];

    private readonly LanguageEnum _idioma;

    private Language(LanguageEnum idioma)
    {
        _idioma = idioma;
    }

    /// <summary>
    /// Repeated calls with the same value return the same object, so two calls with Spanish give
    /// one reference. The lock keeps two threads from creating separate instances for one language.
    /// </summary>
    public static Language GetInstance(LanguageEnum idioma)
    {
        lock (Instancias)
        {
            if (!Instancias.TryGetValue(idioma, out Language? instancia))
            {
                instancia = new Language(idioma);
                Instancias[idioma] = instancia;
            }

            return instancia;
        }
    }

    /// <summary>
    /// The caller evaluates all three candidates before this runs; the switch only returns one.
    /// Example: a LanguageEnum cast from an undefined integer matches neither arm and returns the
    /// Portuguese object.
    /// </summary>
    private T Escolher<T>(T portugues, T espanhol, T ingles) => _idioma switch
    {
        LanguageEnum.Spanish => espanhol,
        LanguageEnum.English => ingles,
        _ => portugues,
    };

    /// <summary>
    /// Each read builds new label objects for all three languages and returns one, so nothing is
    /// cached here. Keep the returned reference if it is used repeatedly.
    /// </summary>
    public ILabelsPotencia GetLabelsPotencia => Escolher<ILabelsPotencia>(new LabelsPotenciaPortuguese(), new LabelsPotenciaSpanish(), new LabelsPotenciaEnglish());
    public ILabelsLogs GetLabelsLogs => Escolher<ILabelsLogs>(new LabelsLogsPortuguese(), new LabelsLogsSpanish(), new LabelsLogsEnglish());
    public ILabelsManager GetLabelsManager => Escolher<ILabelsManager>(new LabelsManagerPortuguese(), new LabelsManagerSpanish(), new LabelsManagerEnglish());
    public ILabelsMatchManager GetLabelsMatchManager => Escolher<ILabelsMatchManager>(new LabelsMatchManagerPortuguese(), new LabelsMatchManagerSpanish(), new LabelsMatchManagerEnglish());
    public ILabelsSettings GetLabelsSettings => Escolher<ILabelsSettings>(new LabelsSettingsPortuguese(), new LabelsSettingsSpanish(), new LabelsSettingsEnglish());
    public ILabelsScore GetLabelsScore => Escolher<ILabelsScore>(new LabelsScorePortuguese(), new LabelsScoreSpanish(), new LabelsScoreEnglish());
    public ILabelsWinner GetLabelsWinner => Escolher<ILabelsWinner>(new LabelsWinnerPortuguese(), new LabelsWinnerSpanish(), new LabelsWinnerEnglish());
    public ILabelsReplay GetLabelsReplay => Escolher<ILabelsReplay>(new LabelsReplayPortuguese(), new LabelsReplaySpanish(), new LabelsReplayEnglish());
    public ILabelsRetomada GetLabelsRetomada => Escolher<ILabelsRetomada>(new LabelsRetomadaPortuguese(), new LabelsRetomadaSpanish(), new LabelsRetomadaEnglish());
    public ILabelsDecisaoFinal GetLabelsDecisaoFinal => Escolher<ILabelsDecisaoFinal>(new LabelsDecisaoFinalPortuguese(), new LabelsDecisaoFinalSpanish(), new LabelsDecisaoFinalEnglish());
    public ILabelsMotivoVitoria GetLabelsMotivoVitoria => Escolher<ILabelsMotivoVitoria>(new LabelsMotivoVitoriaPortuguese(), new LabelsMotivoVitoriaSpanish(), new LabelsMotivoVitoriaEnglish());
    public ILabelsLogDaLuta GetLabelsLogDaLuta => Escolher<ILabelsLogDaLuta>(new LabelsLogDaLutaPortuguese(), new LabelsLogDaLutaSpanish(), new LabelsLogDaLutaEnglish());
    public ILabelsOvr GetLabelsOvr => Escolher<ILabelsOvr>(new LabelsOvrPortuguese(), new LabelsOvrSpanish(), new LabelsOvrEnglish());
    public ILabelsFinishRound GetLabelsFinishRound => Escolher<ILabelsFinishRound>(new LabelsFinishRoundPortuguese(), new LabelsFinishRoundSpanish(), new LabelsFinishRoundEnglish());
    public ILabelsScoreboard GetLabelsScoreboard => Escolher<ILabelsScoreboard>(new LabelsScoreboardPortuguese(), new LabelsScoreboardSpanish(), new LabelsScoreboardEnglish());
    public ILabelsGamJeomTardio GetLabelsGamJeomTardio => Escolher<ILabelsGamJeomTardio>(new LabelsGamJeomTardioPortuguese(), new LabelsGamJeomTardioSpanish(), new LabelsGamJeomTardioEnglish());
    public ILabelsAtualizacao GetLabelsAtualizacao => Escolher<ILabelsAtualizacao>(new LabelsAtualizacaoPortuguese(), new LabelsAtualizacaoSpanish(), new LabelsAtualizacaoEnglish());
}
