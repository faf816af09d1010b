/*
 * Loads a fixed set of embedded WAV resources into one shared audio engine and plays them on
 * request by resource path. Preload builds the engine under a lock, registers each decoded sound
 * under its path, starts the engine, and only then publishes it in the static field. The Play
 * methods read that field without locking and do nothing before Preload or after Encerrar.
 * Encerrar detaches and disposes the engine under the same lock, so a later Preload builds a new
 * one.
 */
using Application.Services.Audio;

using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Resources;

namespace Application.Services;

public class PlayerService
{
    /// <summary>
    /// Null until Preload finishes and again after Encerrar; Play treats null as "sound off".
    /// </summary>
    private static MotorDeAudio? _motor;

    /// <summary>
    /// Each entry is both the pack URI suffix and the key passed to Tocar, so the PlayXxx strings
    /// must match these exactly.
    /// </summary>
    private static readonly string[] SoundPaths =
    [
        "Resources/Sound/boong.wav",
        "Resources/Sound/deduction.wav",
        "Resources/Sound/hitbody.wav",
        "Resources/Sound/hithead.wav",
        "Resources/Sound/mboong.wav"
    ];

    private static readonly object Lock = new();

    /// <summary>
    /// Prepara o motor de áudio e carrega os sons.
    /// </summary>
    public static void Preload()
    {
        lock ( Lock )
        {
            // Repeated Preload calls return here once an engine has been published.
            if ( _motor is not null )
                return;

            var motor = new MotorDeAudio();

            foreach ( var path in SoundPaths )
            {
                // A sound that is missing or fails to decode is logged and skipped; the rest still
                // load and the engine starts with whatever was registered.
                try
                {
                    // Carrega o som e o guarda em memoria no formato do dispositivo.
                    var resource = System.Windows.Application.GetResourceStream( new Uri( "pack://application:,,,/" + path ) );

                    if ( resource?.Stream is null )
                    {
                        RegistroDeAudio.Registrar( $"Arquivo de áudio não encontrado: {path}" );
                        continue;
                    }

                    using ( resource.Stream )
                    using ( var memory = new MemoryStream() )
                    {
                        resource.Stream.CopyTo( memory );
                        // CopyTo leaves the position at the end, so it is rewound before the
                        // loader reads the data.
                        memory.Position = 0;
                        motor.Registrar( path, SomEmMemoria.Carregar( memory, motor.Formato ) );
                    }
                }
                catch ( Exception ex )
                {
                    RegistroDeAudio.Registrar( $"Falha ao carregar {path}: {ex.Message}" );
                }
            }

            motor.Iniciar();

            // Published only after Iniciar, so Play never sees an engine that is half-loaded or
            // not yet started.
            Volatile.Write( ref _motor, motor );
        }
    }

    public static void Encerrar()
    {
        lock ( Lock )
        {
            // Clearing the field first makes later Play calls find null instead of the disposed
            // engine.
            var motor = Interlocked.Exchange( ref _motor, null );

            if ( motor is null )
                return;

            motor.Dispose();
        }
    }

    public static void PlayBoong() => Play( "Resources/Sound/boong.wav" );
    public static void PlayDeduction() => Play( "Resources/Sound/deduction.wav" );
    public static void PlayHitBody() => Play( "Resources/Sound/hitbody.wav" );
    public static void PlayHitHead() => Play( "Resources/Sound/hithead.wav" );
    public static void PlayMboong() => Play( "Resources/Sound/mboong.wav" );

    private static void Play( string path )
    {
        var motor = Volatile.Read( ref _motor );
        motor?.Tocar( path );
    }
}
