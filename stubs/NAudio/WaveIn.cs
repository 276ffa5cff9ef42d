// A stand-in for NAudio's WaveIn (winmm and a microphone): in the default format, 8000 Hz 16-bit
// mono, it raises DataAvailable every buffer's time with the next samples of the WAV file named
// in the environment variable MICROPHONE_WAV (silence when none is named, or after its end), and
// RecordingStopped after StopRecording. Its events come on the thread that created it, through a
// hidden window, as the real one's window callbacks do.
using System;
using System.Threading;
using System.Windows.Forms;

namespace NAudio.Wave
{
    public class WaveIn : IWaveIn
    {
        private readonly Control window = new Control();
        private readonly object locker = new object();
        private System.Threading.Timer timer;
        private WaveStream microphone;
        private bool recording;

        public WaveIn()
        {
            window.CreateControl();
        }

        public int DeviceNumber { get; set; }

        public int BufferMilliseconds { get; set; } = 100;

        public WaveFormat WaveFormat { get; set; } = new WaveFormat(8000, 16, 1);

        public event EventHandler<WaveInEventArgs> DataAvailable;

        public event EventHandler<StoppedEventArgs> RecordingStopped;

        public void StartRecording()
        {
            lock (locker)
            {
                if (recording)
                    throw new InvalidOperationException("Already recording");
                string file = Environment.GetEnvironmentVariable("MICROPHONE_WAV");
                if (!string.IsNullOrEmpty(file))
                    microphone = new WaveFormatConversionStream(WaveFormat, new WaveFileReader(file));
                recording = true;
                timer = new System.Threading.Timer(Capture, null, BufferMilliseconds, BufferMilliseconds);
            }
        }

        public void StopRecording()
        {
            lock (locker)
            {
                if (!recording)
                    return;
                recording = false;
                timer.Dispose();
                microphone?.Dispose();
                microphone = null;
            }
            window.BeginInvoke((Action)(() => RecordingStopped?.Invoke(this, new StoppedEventArgs())));
        }

        private void Capture(object state)
        {
            var buffer = new byte[WaveFormat.AverageBytesPerSecond * BufferMilliseconds / 1000];
            lock (locker)
            {
                if (!recording)
                    return;
                int read, total = 0;
                while (microphone != null && total < buffer.Length && (read = microphone.Read(buffer, total, buffer.Length - total)) > 0)
                    total += read;
            }
            // A buffer that arrives after StopRecording is dropped, as a device's would be.
            window.BeginInvoke((Action)(() =>
            {
                if (recording)
                    DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, buffer.Length));
            }));
        }

        public void Dispose()
        {
            StopRecording();
            window.Dispose();
        }
    }
}
