// A stand-in for NAudio's AudioFileReader (in the NAudio package, which does not restore for
// net48 here): the samples of a WAV file as floats, with Length in bytes of those floats.
using System;

namespace NAudio.Wave
{
    public class AudioFileReader : ISampleProvider, IDisposable
    {
        private readonly WaveFileReader reader;
        private readonly ISampleProvider samples;

        public AudioFileReader(string fileName)
        {
            reader = new WaveFileReader(fileName);
            samples = reader.ToSampleProvider();
        }

        public WaveFormat WaveFormat => samples.WaveFormat;

        public long Length => reader.SampleCount * reader.WaveFormat.Channels * 4;

        public int Read(float[] buffer, int offset, int count) => samples.Read(buffer, offset, count);

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
