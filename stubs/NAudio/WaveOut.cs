// A stand-in for NAudio's WaveOut (winmm and a sound card): an output device that takes the
// stream at its real rate and drops the sound. PlaybackState turns Stopped at the stream's end.
using System;
using System.Threading;

namespace NAudio.Wave
{
    public class WaveOut : IWavePlayer
    {
        private const int period = 100;
        private readonly object locker = new object();
        private IWaveProvider provider;
        private Timer timer;

        public PlaybackState PlaybackState { get; private set; }

        public float Volume { get; set; } = 1;

        public WaveFormat OutputWaveFormat => provider?.WaveFormat;

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public void Init(IWaveProvider waveProvider)
        {
            Stop();
            provider = waveProvider;
        }

        public void Play()
        {
            lock (locker)
            {
                if (provider == null)
                    throw new InvalidOperationException("Must call Init first");
                PlaybackState = PlaybackState.Playing;
                if (timer == null)
                    timer = new Timer(Take, null, 0, period);
            }
        }

        public void Pause()
        {
            lock (locker)
            {
                if (PlaybackState == PlaybackState.Playing)
                    PlaybackState = PlaybackState.Paused;
            }
        }

        public void Stop()
        {
            lock (locker)
            {
                if (timer != null)
                    timer.Dispose();
                timer = null;
                if (PlaybackState == PlaybackState.Stopped)
                    return;
                PlaybackState = PlaybackState.Stopped;
            }
            PlaybackStopped?.Invoke(this, new StoppedEventArgs());
        }

        /// <summary>
        /// Takes one period's worth of the stream, as a device's buffer would.
        /// </summary>
        private void Take(object state)
        {
            lock (locker)
            {
                if (PlaybackState != PlaybackState.Playing)
                    return;
                var format = provider.WaveFormat;
                var buffer = new byte[format.AverageBytesPerSecond * period / 1000 / format.BlockAlign * format.BlockAlign];
                if (provider.Read(buffer, 0, buffer.Length) > 0)
                    return;
            }
            Stop();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
