/*
 * Provides the texts of the late gam-jeom dialog in three languages. Pontos is a format string
 * that FrmGamJeomTardio fills with GamJeomLatePoints and then uppercases, so with 2 the English
 * button reads "2 POINTS". UmPonto stays singular because its button always gives exactly one
 * point.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

public class LabelsGamJeomTardioPortuguese : ILabelsGamJeomTardio
{
    public string Titulo => "Gam-jeom nos últimos segundos";
    public string Pergunta => "Quantos pontos vale este gam-jeom?";
    public string Pontos => "{0} pontos";
    public string UmPonto => "1 ponto";
    public string Cancelar => "Cancelar";
}

public class LabelsGamJeomTardioSpanish : ILabelsGamJeomTardio
{
    public string Titulo => "Gam-jeom en los últimos segundos";
    public string Pergunta => "¿Cuántos puntos vale este gam-jeom?";
    public string Pontos => "{0} puntos";
    public string UmPonto => "1 punto";
    public string Cancelar => "Cancelar";
}

public class LabelsGamJeomTardioEnglish : ILabelsGamJeomTardio
{
    public string Titulo => "Gam-jeom in the last seconds";
    public string Pergunta => "How many points is this gam-jeom worth?";
    public string Pontos => "{0} points";
    public string UmPonto => "1 point";
    public string Cancelar => "Cancel";
}
