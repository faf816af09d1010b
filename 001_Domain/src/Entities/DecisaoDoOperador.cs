using Domain.Enums;

namespace Domain.Entities;

/// <summary>
/// The operator's answer to a proposed result: a confirmed winner and reason, or back to the bout.
/// </summary>
public sealed class DecisaoDoOperador
{
    private DecisaoDoOperador(bool voltar, AthleteWinnerEnum vencedor, MotivoVitoriaEnum motivo)
    {
        Voltar = voltar;
        Vencedor = vencedor;
        Motivo = motivo;
    }

    public bool Voltar { get; }

    public AthleteWinnerEnum Vencedor { get; }

    public MotivoVitoriaEnum Motivo { get; }

    public static DecisaoDoOperador VoltarALuta { get; } = new(true, AthleteWinnerEnum.None, MotivoVitoriaEnum.NaoInformado);

    public static DecisaoDoOperador Confirmar(AthleteWinnerEnum vencedor, MotivoVitoriaEnum motivo) => new(false, vencedor, motivo);
}
