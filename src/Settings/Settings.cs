using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BGC.Audio;
using BGC.Audio.Filters;
using Stimuli.Exceptions;
using UnityEngine;

/// <summary>What happens when a built stimulus exceeds full scale.</summary>
public enum ClippingResponse
{
    ThrowError = 0,
    HardClip,
    Ignore
}

/// <summary>Device settings read when stimuli are built.</summary>
public static class SettingsMenu
{
    private static readonly Dictionary<string, int> settings = new Dictionary<string, int>
    {
        { "SafetyLimit", 1 },
        { "ClippingResponse", (int)ClippingResponse.ThrowError }
    };

    /// <summary>Whether presentation levels are held below the calibrated safety limit.</summary>
    public static bool SafetyLimit
    {
        get => GetSettingInt("SafetyLimit") != 0;
        set => SetSettingInt("SafetyLimit", value ? 1 : 0);
    }

    public static int GetSettingInt(string key)
    {
        lock (settings)
        {
            return settings.TryGetValue(key, out int value) ? value : 0;
        }
    }

    public static void SetSettingInt(string key, int value)
    {
        lock (settings)
        {
            settings[key] = value;
        }
    }
}

public static class ClippingMonitor
{
    /// <summary>
    /// Checks the stream for samples beyond full scale and responds as
    /// StimulusCollectionRenderer.cachedClippingResponse says: throw, clip them, or keep them.
    /// </summary>
    public static IBGCStream HandleClippingMonitor(this IBGCStream stream)
    {
        var cached = stream.Cache();
        float peak = cached.Samples.Select(Math.Abs).DefaultIfEmpty(0f).Max();

        if (peak <= 1f)
        {
            return cached;
        }

        switch (StimulusCollectionRenderer.cachedClippingResponse)
        {
            case ClippingResponse.ThrowError:
                throw new StimulusCompositionException($"Stimulus clipped: peak amplitude {peak:0.###} exceeds full scale", "ClippingMonitor");
            case ClippingResponse.HardClip:
                return cached.HardClip();
            default:
                return cached;
        }
    }
}

/// <summary>
/// Moves the exceptions that parallel builds leave in a renderer's cachedExceptions into its
/// errorReport, where the screens read them. A background thread watches every renderer queued
/// for as long as the renderer lives.
/// </summary>
public static class SoundExceptionMonitor
{
    private static readonly List<WeakReference<StimulusCollectionRenderer>> renderers = new List<WeakReference<StimulusCollectionRenderer>>();
    private static Thread monitorThread;

    public static void QueueSoundForMonitoring(StimulusCollectionRenderer renderer)
    {
        lock (renderers)
        {
            if (!renderers.Any(x => x.TryGetTarget(out StimulusCollectionRenderer r) && r == renderer))
            {
                renderers.Add(new WeakReference<StimulusCollectionRenderer>(renderer));
            }

            if (monitorThread == null)
            {
                monitorThread = new Thread(Monitor) { IsBackground = true, Name = "SoundExceptionMonitor" };
                monitorThread.Start();
            }
        }
    }

    private static void Monitor()
    {
        while (true)
        {
            lock (renderers)
            {
                renderers.RemoveAll(x => !x.TryGetTarget(out _));
                foreach (WeakReference<StimulusCollectionRenderer> reference in renderers)
                {
                    if (reference.TryGetTarget(out StimulusCollectionRenderer renderer))
                    {
                        MoveExceptions(renderer);
                    }
                }
            }

            Thread.Sleep(2);
        }
    }

    private static void MoveExceptions(StimulusCollectionRenderer renderer)
    {
        while (true)
        {
            Exception exception;
            lock (renderer.cachedExceptions)
            {
                if (!renderer.cachedExceptions.TryPeek(out exception))
                {
                    return;
                }
            }

            string message = exception is StimulusCompositionException composition
                ? $"{composition.source}: {composition.Message}"
                : exception.Message;

            Debug.LogError($"Stimulus build failed: {message}");
            renderer.errorReport = string.IsNullOrEmpty(renderer.errorReport) ? message : $"{renderer.errorReport}\n{message}";
            // Dequeued only once reported, so a caller that finds the queue empty also finds the report.
            lock (renderer.cachedExceptions)
            {
                renderer.cachedExceptions.TryDequeue(out _);
            }
        }
    }
}
