/*
 * Supplies the score editor captions in Portuguese, Spanish and English, one class per language
 * implementing ILabelsScoreboard with constant expression-bodied properties. The members cover
 * each colour, each scoring kind (Soco, Tronco, GiroNoTronco, Cabeca, GiroNaCabeca), GamJeom,
 * Hits, Total and two buttons; none has a placeholder.
 */
using CrossCutting.Settings.Labels.Interfaces;

namespace CrossCutting.Settings.Labels.Implementation;

public class LabelsScoreboardPortuguese : ILabelsScoreboard
{
    public string Titulo => "Editar placar";
    /// <summary>
    /// Azul and Vermelho repeat the same-named members of ILabelsReplay with the same texts, but
    /// they are separate members, so a change to one does not reach the other.
    /// </summary>
    public string Azul => "Azul";
    public string Vermelho => "Vermelho";
    public string Soco => "Soco";
    public string Tronco => "Tronco";
    public string GiroNoTronco => "Giro no tronco";
    public string Cabeca => "Cabeça";
    public string GiroNaCabeca => "Giro na cabeça";
    public string GamJeom => "Gam-jeom";
    public string Hits => "Golpes";
    public string Total => "Total";
    public string Confirmar => "Confirmar";
    public string Cancelar => "Cancelar";
}

public class LabelsScoreboardSpanish : ILabelsScoreboard
{
    public string Titulo => "Editar marcador";
    public string Azul => "Azul";
    public string Vermelho => "Rojo";
    public string Soco => "Puño";
    public string Tronco => "Tronco";
    public string GiroNoTronco => "Giro al tronco";
    public string Cabeca => "Cabeza";
    public string GiroNaCabeca => "Giro a la cabeza";
    public string GamJeom => "Gam-jeom";
    public string Hits => "Golpes";
    public string Total => "Total";
    public string Confirmar => "Confirmar";
    public string Cancelar => "Cancelar";
}

public class LabelsScoreboardEnglish : ILabelsScoreboard
{
    public string Titulo => "Edit score";
    public string Azul => "Blue";
    public string Vermelho => "Red";
    public string Soco => "Punch";
    public string Tronco => "Body";
    public string GiroNoTronco => "Turning body";
    public string Cabeca => "Head";
    public string GiroNaCabeca => "Turning head";
    public string GamJeom => "Gam-jeom";
    public string Hits => "Hits";
    public string Total => "Total";
    public string Confirmar => "Confirm";
    public string Cancelar => "Cancel";
}
