// A stand-in for NAudio's MediaFoundationReader, which needs Windows Media Foundation: the same
// PCM WaveStream for a WAV file (NAudio.Core's reader) and an MP3 file (decoded with NLayer);
// another format throws NotSupportedException.
using System;
using System.IO;
using NLayer;

namespace NAudio.Wave
{
    public class MediaFoundationReader : WaveStream
    {
        private readonly WaveStream source;

        public MediaFoundationReader(string file)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            if (extension == ".wav")
                source = new WaveFileReader(file);
            else if (extension == ".mp3")
                source = DecodeMp3(file);
            else
                throw new NotSupportedException("No decoder for " + extension);
        }

        /// <summary>
        /// Decodes the whole file into 16-bit PCM at its own rate and channel count.
        /// </summary>
        private static WaveStream DecodeMp3(string file)
        {
            using (var mpeg = new MpegFile(file))
            {
                var pcm = new MemoryStream();
                var samples = new float[4096];
                int count;
                while ((count = mpeg.ReadSamples(samples, 0, samples.Length)) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        short value = (short)(Math.Max(-1f, Math.Min(1f, samples[i])) * short.MaxValue);
                        pcm.WriteByte((byte)value);
                        pcm.WriteByte((byte)(value >> 8));
                    }
                }
                if (pcm.Length == 0)
                    throw new InvalidDataException("No MPEG audio in " + file);
                pcm.Position = 0;
                return new RawSourceWaveStream(pcm, new WaveFormat(mpeg.SampleRate, 16, mpeg.Channels));
            }
        }

        public override WaveFormat WaveFormat => source.WaveFormat;

        public override long Length => source.Length;

        public override long Position
        {
            get => source.Position;
            set => source.Position = value;
        }

        public override int Read(byte[] buffer, int offset, int count) => source.Read(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                source.Dispose();
            base.Dispose(disposing);
        }
    }
}
