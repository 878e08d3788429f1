/*
 * A disposable audio source reporting sample rate, sample count and channel count, and a callback
 * taking a video path.
 */
using System;

namespace NatCorderU.Core
{
    public interface IAudioSource : IDisposable
    {
        int sampleRate { get; }
        int sampleCount { get; }
        int channelCount { get; }
    }

    [NatCorderU.Docs.Doc("VideoCallback")]
    public delegate void VideoCallback(string path);
}
