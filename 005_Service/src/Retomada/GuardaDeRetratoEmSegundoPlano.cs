using Domain.Entities;
using Domain.Rules;

namespace Service.Retomada;

/// <summary>
/// Takes snapshots without blocking the caller: only the newest one waits, and a background
/// thread hands it to the inner guard. Dispose writes what is still pending.
/// </summary>
public sealed class GuardaDeRetratoEmSegundoPlano : IGuardaDeRetrato, IDisposable
{
    private readonly IGuardaDeRetrato _interna;
    private readonly object _estado = new();
    // Held while the inner guard is used, so a delete never crosses a write in progress.
    private readonly object _escrita = new();
    private readonly AutoResetEvent _sinal = new(false);
    private readonly Thread _trabalhador;
    private RetratoDaLuta? _pendente;
    private volatile bool _encerrado;

    public GuardaDeRetratoEmSegundoPlano(IGuardaDeRetrato interna)
    {
        _interna = interna;
        _trabalhador = new Thread(Trabalhar) { IsBackground = true, Name = "GuardaDeRetrato" };
        _trabalhador.Start();
    }

    public void Salvar(RetratoDaLuta retrato)
    {
        lock (_estado)
            _pendente = retrato;
        _sinal.Set();
    }

    public RetratoDaLuta? Carregar()
    {
        lock (_escrita)
        {
            lock (_estado)
                if (_pendente is not null)
                    return _pendente;
            return _interna.Carregar();
        }
    }

    public void Apagar()
    {
        lock (_escrita)
        {
            lock (_estado)
                _pendente = null;
            _interna.Apagar();
        }
    }

    public void Dispose()
    {
        if (_encerrado) return;
        _encerrado = true;
        _sinal.Set();
        _trabalhador.Join();
        GravarPendente();
    }

    private void Trabalhar()
    {
        while (!_encerrado)
        {
            _sinal.WaitOne();
            GravarPendente();
        }
    }

    private void GravarPendente()
    {
        lock (_escrita)
        {
            RetratoDaLuta? retrato;
            lock (_estado)
            {
                retrato = _pendente;
                _pendente = null;
            }

            if (retrato is not null)
                _interna.Salvar(retrato);
        }
    }
}
