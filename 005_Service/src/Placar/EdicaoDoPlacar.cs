using Domain.Entities;
using Domain.Enums;

namespace Service.Placar;

/// <summary>
/// The score editor's work: it changes a copy of the bout, never the live one, one technique,
/// registered hit or gam-jeom at a time, and writes a log line per change with the totals after
/// it. The match service applies the copy and the lines (AplicarEdicaoDoPlacar).
/// </summary>
public sealed class EdicaoDoPlacar
{
    /// <summary>
    /// What the editor counts per athlete besides gam-jeoms: the techniques and the registered hits.
    /// </summary>
    public static readonly HitEnum[] Itens =
        [HitEnum.punch, HitEnum.body, HitEnum.turningBody, HitEnum.head, HitEnum.turningHead, HitEnum.hit];

    public EdicaoDoPlacar(CurrentMatch luta)
    {
        Copia = luta.Copiar();
    }

    public CurrentMatch Copia { get; }

    public List<MatchLog> Logs { get; } = [];

    public int Quantidade(AthleteWinnerEnum atleta, HitEnum item) => Golpes(atleta).Count(golpe => golpe == item);

    public int GamJeom(AthleteWinnerEnum atleta) => GamJeoms(atleta).Count;

    /// <summary>
    /// The athlete's techniques plus the points of the opponent's gam-jeoms.
    /// </summary>
    public int Total(AthleteWinnerEnum atleta) =>
        Golpes(atleta).Sum(MatchServiceBase.Valor) + GamJeoms(atleta == AthleteWinnerEnum.Blue ? AthleteWinnerEnum.Red : AthleteWinnerEnum.Blue).Sum();

    /// <param name="mais">Adds one when true, otherwise takes the last one away (none left: no change).</param>
    public void Alterar(AthleteWinnerEnum atleta, HitEnum item, bool mais)
    {
        var golpes = Golpes(atleta);
        if (mais)
            golpes.Add(item);
        else if (golpes.LastIndexOf(item) is var indice and >= 0)
            golpes.RemoveAt(indice);
        else
            return;

        Registrar(atleta, item, item == HitEnum.hit ? "hit" : "ponto", mais);
    }

    /// <param name="mais">Adds a gam-jeom worth one point, or takes the last one away.</param>
    public void AlterarGamJeom(AthleteWinnerEnum atleta, bool mais)
    {
        var pontos = GamJeoms(atleta);
        if (mais)
            pontos.Add(1);
        else if (pontos.Count > 0)
            pontos.RemoveAt(pontos.Count - 1);
        else
            return;

        if (atleta == AthleteWinnerEnum.Blue)
            Copia.BlueGamJeom = pontos.Count;
        else
            Copia.RedGamJeom = pontos.Count;

        Registrar(atleta, null, "gam-jeom", mais);
    }

    private void Registrar(AthleteWinnerEnum atleta, HitEnum? golpe, string oQue, bool mais)
    {
        Copia.TotalBluePoints = Total(AthleteWinnerEnum.Blue);
        Copia.TotalRedPoints = Total(AthleteWinnerEnum.Red);
        Logs.Add(new MatchLog
        {
            Athlete = atleta,
            Technique = golpe,
            TypeOfEvent = $"Edição: {oQue} {(mais ? "adicionado" : "removido")}",
            TotalBluePoints = Copia.TotalBluePoints,
            TotalRedPoints = Copia.TotalRedPoints,
        });
    }

    private List<HitEnum> Golpes(AthleteWinnerEnum atleta) => atleta == AthleteWinnerEnum.Blue ? Copia.BlueHits : Copia.RedHits;

    // One entry per gam-jeom, the points it gave the opponent.
    private List<int> GamJeoms(AthleteWinnerEnum atleta) =>
        atleta == AthleteWinnerEnum.Blue ? Copia.PontosDosGamJeomsAzul : Copia.PontosDosGamJeomsVermelho;
}
