using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace Application.Services.Audio;

/// <summary>A sound decoded once into samples of the engine's output format.</summary>
public sealed class SomEmMemoria
{
    private SomEmMemoria(float[] amostras) => Amostras = amostras;

    public float[] Amostras { get; }

    public static SomEmMemoria Carregar(Stream stream, WaveFormat formato)
    {
        using WaveFileReader leitor = new(stream);
        ISampleProvider origem = leitor.ToSampleProvider();
        if (origem.WaveFormat.SampleRate != formato.SampleRate)
            origem = new WdlResamplingSampleProvider(origem, formato.SampleRate);

        int canaisDeEntrada = origem.WaveFormat.Channels;
        List<float> entrada = [];
        float[] bloco = new float[4096 * canaisDeEntrada];
        int lidos;
        while ((lidos = origem.Read(bloco)) > 0)
            entrada.AddRange(bloco.AsSpan(0, lidos));

        // Each output channel takes the input channel of the same number, or wraps around (mono to every channel).
        int quadros = entrada.Count / canaisDeEntrada;
        float[] amostras = new float[quadros * formato.Channels];
        for (int q = 0; q < quadros; q++)
            for (int c = 0; c < formato.Channels; c++)
                amostras[q * formato.Channels + c] = entrada[q * canaisDeEntrada + c % canaisDeEntrada];
        return new SomEmMemoria(amostras);
    }
}
