/*
 * Supplies the sensor power window texts in three languages, one constant-returning class per
 * language implementing ILabelsPotencia. Four members name the sensors, one for each athlete
 * colour on body and on head. UltimosGolpes states newest-first order in its own words, so a list
 * shown under it has to be sorted that way to match.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

public class LabelsPotenciaPortuguese : ILabelsPotencia
{
    public string Titulo => "Potência dos sensores";
    public string Sensor => "Sensor";
    public string Nivel => "Nível";
    public string UltimosGolpes => "Últimos golpes (o mais recente primeiro)";
    public string CorpoAzul => "Colete azul";
    public string CorpoVermelho => "Colete vermelho";
    public string CabecaAzul => "Capacete azul";
    /// <summary>
    /// CabecaVermelha ends in "a" while CorpoVermelho ends in "o"; both names stay as declared on
    /// ILabelsPotencia.
    /// </summary>
    public string CabecaVermelha => "Capacete vermelho";
    public string Fechar => "Fechar";
}

public class LabelsPotenciaSpanish : ILabelsPotencia
{
    public string Titulo => "Potencia de los sensores";
    public string Sensor => "Sensor";
    public string Nivel => "Nivel";
    public string UltimosGolpes => "Últimos golpes (el más reciente primero)";
    public string CorpoAzul => "Peto azul";
    public string CorpoVermelho => "Peto rojo";
    public string CabecaAzul => "Casco azul";
    public string CabecaVermelha => "Casco rojo";
    public string Fechar => "Cerrar";
}

public class LabelsPotenciaEnglish : ILabelsPotencia
{
    public string Titulo => "Sensor power";
    public string Sensor => "Sensor";
    public string Nivel => "Level";
    public string UltimosGolpes => "Latest hits (newest first)";
    public string CorpoAzul => "Blue chest protector";
    public string CorpoVermelho => "Red chest protector";
    public string CabecaAzul => "Blue headgear";
    public string CabecaVermelha => "Red headgear";
    public string Fechar => "Close";
}
