// A stand-in for NAudio's WaveFormatConversionStream, which needs the Windows ACM codecs: a real
// conversion of PCM (or IEEE float) to the target rate, channels and bits, built from
// NAudio.Core's sample providers and its WDL resampler.
using System;
using NAudio.Wave.SampleProviders;

namespace NAudio.Wave
{
    /// <summary>
    /// Setting Position throws in this stub, unlike NAudio's WaveFormatConversionStream, which
    /// accepts a new position and moves its source stream to match.
    /// </summary>
    public class WaveFormatConversionStream : WaveStream
    {
        private readonly WaveStream source;
        private readonly WaveFormat format;
        private readonly IWaveProvider output;
        private long position;

        /// <summary>
        /// PCM comes back as it is; another encoding is converted to 16-bit PCM.
        /// </summary>
        public static WaveStream CreatePcmStream(WaveStream sourceStream)
        {
            // A non-PCM source always goes to 16-bit PCM at its own rate and channels here, where
            // NAudio instead asks ACM for a suggested PCM format.
            if (sourceStream.WaveFormat.Encoding == WaveFormatEncoding.Pcm)
                return sourceStream;
            return new WaveFormatConversionStream(new WaveFormat(sourceStream.WaveFormat.SampleRate, 16, sourceStream.WaveFormat.Channels), sourceStream);
        }

        public WaveFormatConversionStream(WaveFormat targetFormat, WaveStream sourceStream)
        {
            source = sourceStream;
            format = targetFormat;
            ISampleProvider samples = sourceStream.ToSampleProvider();
            if (samples.WaveFormat.Channels == 2 && targetFormat.Channels == 1)
                samples = new StereoToMonoSampleProvider(samples);
            else if (samples.WaveFormat.Channels == 1 && targetFormat.Channels == 2)
                samples = new MonoToStereoSampleProvider(samples);
            else if (samples.WaveFormat.Channels != targetFormat.Channels)
                throw new ArgumentException("Cannot convert " + samples.WaveFormat.Channels + " channels to " + targetFormat.Channels);
            if (samples.WaveFormat.SampleRate != targetFormat.SampleRate)
                samples = new WdlResamplingSampleProvider(samples, targetFormat.SampleRate);
            if (targetFormat.BitsPerSample == 16)
                output = new SampleToWaveProvider16(samples);
            else if (targetFormat.BitsPerSample == 24)
                output = new SampleToWaveProvider24(samples);
            else
                throw new ArgumentException("Cannot convert to " + targetFormat.BitsPerSample + " bits");
        }

        public override WaveFormat WaveFormat => format;

        public override long Length => source.Length * format.AverageBytesPerSecond / source.WaveFormat.AverageBytesPerSecond;

        public override long Position
        {
            get => position;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = output.Read(buffer, offset, count);
            position += read;
            return read;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                source.Dispose();
            base.Dispose(disposing);
        }
    }
}
