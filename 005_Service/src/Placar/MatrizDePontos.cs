using Domain.Enums;

namespace Service.Placar;

/// <summary>
/// One row of an athlete's point matrix: the technique (punch, body or head column), the judges
/// who voted for it and whether it scored. A row without a point shows votes still pending.
/// </summary>
public sealed record LinhaDaMatrizDePontos(HitEnum Golpe, IReadOnlyList<DeviceEnum> Juizes, bool TemPonto);

/// <summary>
/// The rows the scoreboard shows for one athlete, newest last, at most the given number (the
/// oldest go first). Sync the votes first, then the points: the match service publishes the
/// confirming judges with the point and empties the list on its next tick, so the same votes may
/// be synced again after their row scored (they open no new row), and a pending row whose votes
/// are gone is dropped unless a point takes it.
/// </summary>
public sealed class MatrizDePontos
{
    private readonly int _maximoDeLinhas;
    private readonly List<LinhaDaMatrizDePontos> _linhas = [];
    private readonly List<HitEnum> _pontosLidos = [];
    private readonly HashSet<HitEnum> _semVotos = [];
    private readonly Dictionary<HitEnum, List<DeviceEnum>> _votosLidos = [];

    public MatrizDePontos(int maximoDeLinhas)
    {
        _maximoDeLinhas = maximoDeLinhas;
    }

    public IReadOnlyList<LinhaDaMatrizDePontos> Linhas => _linhas;

    public void Reiniciar()
    {
        _linhas.Clear();
        _pontosLidos.Clear();
        _semVotos.Clear();
        _votosLidos.Clear();
    }

    public void SincronizarVotos(HitEnum golpe, IEnumerable<DeviceEnum> juizes)
    {
        golpe = Coluna(golpe);
        var votos = juizes.Distinct().ToList();
        var pendente = _linhas.FindIndex(linha => !linha.TemPonto && linha.Golpe == golpe);

        if (votos.Count == 0)
        {
            if (pendente >= 0) _semVotos.Add(golpe);
            _votosLidos.Remove(golpe);
            return;
        }

        if (pendente < 0 && _votosLidos.TryGetValue(golpe, out var lidos) && lidos.SequenceEqual(votos)) return;
        _votosLidos[golpe] = votos;
        _semVotos.Remove(golpe);
        if (pendente >= 0)
            _linhas[pendente] = _linhas[pendente] with { Juizes = votos };
        else
            Adicionar(new LinhaDaMatrizDePontos(golpe, votos, false));
    }

    /// <summary>
    /// Reads the athlete's scored techniques in order; each new one takes the pending row of its
    /// column, with its judges, or opens a row of its own (sensor or operator point). A list that
    /// no longer extends the one read before (an edit) rebuilds the scored rows without judges.
    /// </summary>
    public void SincronizarPontos(IEnumerable<HitEnum> golpes)
    {
        var pontos = golpes.Where(EhPonto).Select(Coluna).ToList();
        if (pontos.Count < _pontosLidos.Count || !pontos.Take(_pontosLidos.Count).SequenceEqual(_pontosLidos))
        {
            var pendentes = _linhas.Where(linha => !linha.TemPonto).ToList();
            _linhas.Clear();
            _pontosLidos.Clear();
            pontos.ForEach(Pontuar);
            pendentes.ForEach(Adicionar);
        }
        else
        {
            pontos.Skip(_pontosLidos.Count).ToList().ForEach(Pontuar);
        }

        _linhas.RemoveAll(linha => !linha.TemPonto && _semVotos.Contains(linha.Golpe));
        _semVotos.Clear();
    }

    private void Pontuar(HitEnum golpe)
    {
        _pontosLidos.Add(golpe);
        var pendente = _linhas.FindIndex(linha => !linha.TemPonto && linha.Golpe == golpe);
        if (pendente >= 0)
            _linhas[pendente] = _linhas[pendente] with { TemPonto = true };
        else
            Adicionar(new LinhaDaMatrizDePontos(golpe, [], true));
    }

    private void Adicionar(LinhaDaMatrizDePontos linha)
    {
        _linhas.Add(linha);
        if (_linhas.Count > _maximoDeLinhas)
            _linhas.RemoveAt(0);
    }

    private static bool EhPonto(HitEnum golpe) =>
        golpe is HitEnum.punch or HitEnum.body or HitEnum.turningBody or HitEnum.head or HitEnum.turningHead;

    // The scoreboard has three columns; turning techniques sit with their target, as their votes do.
    private static HitEnum Coluna(HitEnum golpe) => golpe switch
    {
        HitEnum.turningBody => HitEnum.body,
        HitEnum.turningHead => HitEnum.head,
        _ => golpe,
    };
}
