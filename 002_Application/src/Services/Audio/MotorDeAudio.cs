using System;
using System.Collections.Generic;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace Application.Services.Audio;

/// <summary>
/// One output on the default device, always running, fed by a mixer: Tocar adds a registered sound
/// to the mix, so sounds start at once and may overlap. Without an output device it stays silent.
/// </summary>
public sealed class MotorDeAudio : IDisposable
{
    private readonly Dictionary<string, SomEmMemoria> _sons = [];
    private readonly MixingSampleProvider _mixer;
    private MMDevice? _dispositivo;
    private WasapiPlayer? _saida;

    public MotorDeAudio()
    {
        int taxa = 44100, canais = 2;
        try
        {
            using MMDeviceEnumerator enumerador = new();
            _dispositivo = enumerador.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            using AudioClient cliente = _dispositivo.CreateAudioClient();
            WaveFormat mix = cliente.MixFormat;
            (taxa, canais) = (mix.SampleRate, mix.Channels);
        }
        catch (Exception ex)
        {
            RegistroDeAudio.Registrar($"Sem dispositivo de áudio: {ex.Message}");
        }

        Formato = WaveFormat.CreateIeeeFloatWaveFormat(taxa, canais);
        _mixer = new MixingSampleProvider(Formato) { ReadFully = true };
    }

    /// <summary>The output format; sounds are loaded in it so playback does no conversion.</summary>
    public WaveFormat Formato { get; }

    public void Registrar(string chave, SomEmMemoria som) => _sons[chave] = som;

    public void Iniciar()
    {
        if (_dispositivo is null)
            return;

        try
        {
            _saida = new WasapiPlayerBuilder().WithDevice(_dispositivo).WithSharedMode().WithLatency(50).Build();
            _saida.Init(_mixer.ToWaveProvider());
            _saida.Play();
        }
        catch (Exception ex)
        {
            RegistroDeAudio.Registrar($"Falha ao iniciar o áudio: {ex.Message}");
            _saida?.Dispose();
            _saida = null;
        }
    }

    /// <summary>Plays a registered sound; an unknown key plays nothing.</summary>
    public void Tocar(string chave)
    {
        if (_saida is not null && _sons.TryGetValue(chave, out SomEmMemoria? som))
            _mixer.AddMixerInput(new Reproducao(som.Amostras, Formato));
    }

    public void Dispose()
    {
        _saida?.Dispose();
        _saida = null;
        _dispositivo?.Dispose();
        _dispositivo = null;
    }

    // One playing of a sound; the mixer drops it once it returns fewer samples than asked.
    private sealed class Reproducao(float[] amostras, WaveFormat formato) : ISampleProvider
    {
        private int _posicao;

        public WaveFormat WaveFormat { get; } = formato;

        public int Read(Span<float> buffer)
        {
            int copiar = Math.Min(buffer.Length, amostras.Length - _posicao);
            amostras.AsSpan(_posicao, copiar).CopyTo(buffer);
            _posicao += copiar;
            return copiar;
        }
    }
}
