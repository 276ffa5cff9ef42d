/*
 * Drives Form1 through its private handlers and fields to check recording, playback, saving SND
 * files and the two conversion routines. xUnit builds a new instance for each test, so every test
 * gets its own temporary folder as current directory, a fresh 1.5 s tone and a new form. Handlers
 * are invoked directly, with any message box answered by a timer. Pump runs the message loop so
 * that recording and playback progress between assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NAudio.Wave;
using SndConverter;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the form in a working folder that holds C:/ASRP/SND and asrp.cfg, as the start
    /// command does (the test command sets MONO_IOMAP=all).
    /// </summary>
    public class SndConverterTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string wav;
        readonly Form1 form;

        public SndConverterTests()
        {
            // On Linux, C:/ASRP/SND is not a rooted path, so Path.Combine nests it in the folder.
            // After the directory change, the tests' relative C:/ASRP paths resolve there.
            Directory.CreateDirectory(Path.Combine(folder, "C:/ASRP/SND"));
            Environment.CurrentDirectory = folder;
            wav = Path.Combine(folder, "tone.wav");
            // 1.5 s of a 440 Hz tone at 44.1 kHz stereo, as a microphone file.
            using (var writer = new WaveFileWriter(wav, new WaveFormat(44100, 16, 2)))
                for (int i = 0; i < 44100 * 3 / 2; i++)
                {
                    // An amplitude of 8000 is about 0.244 of full scale. The same value goes to
                    // left and right, and 44100 * 3 / 2 = 66150 frames make 1.5 s.
                    short value = (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 44100));
                    writer.WriteSample(value / 32768f);
                    writer.WriteSample(value / 32768f);
                }
            Environment.SetEnvironmentVariable("MICROPHONE_WAV", wav);
            form = new Form1();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// Runs a handler; a message box it shows is answered, so a fault fails the test rather
        /// than hangs it. Returns the box's text, or null.
        /// </summary>
        string Click(string handler, DialogResult answer = DialogResult.OK)
        {
            // The form is passed as sender with EventArgs.Empty, as an EventHandler expects.
            // Private.Call finds the handler by name alone, so that name must not be overloaded.
            return Private.Answer(() => Private.Call(form, handler, form, EventArgs.Empty), answer);
        }

        static void Pump(int milliseconds, Func<bool> until = null)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end && (until == null || !until()))
            {
                // DoEvents handles the form's pending messages on this thread. The condition is
                // checked about every 10 ms, and the time limit ends the loop even if it never
                // holds.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        string Text(string box)
        {
            return ((TextBox)Private.Field(form, box)).Text;
        }

        string State()
        {
            return Private.Field(form, "_playerState").ToString();
        }

        [Fact]
        public void RecordFromTheMicrophoneWritesTheTempFile()
        {
            ((TextBox)Private.Field(form, "recordNameTextBox")).Text = "запись";
            Click("startRecordPictureBox_Click");
            Assert.Equal("recording", State());
            // Waits until the writer holds at least 1.2 s of the 1.5 s tone, for at most 10 s,
            // matching the 1 sec the status is expected to show.
            Pump(10000, () => ((WaveFileWriter)Private.Field(form, "wav_file_writer")).TotalTime.TotalSeconds >= 1.2);
            Click("startRecordPictureBox_Click");
            Pump(500);
            Assert.Equal("stopped", State());
            Assert.Equal("Запись завершена. 0 мин. 1 сек.", Text("recordStateTextBox"));
            using (var reader = new WaveFileReader("C:/ASRP/SND/temp.wav"))
            {
                // The file must be 8 kHz 16-bit mono. A peak near the tone's 0.244 shows the level
                // survived the conversion.
                Assert.Equal(new WaveFormat(8000, 16, 1), reader.WaveFormat);
                var samples = new float[reader.SampleCount];
                reader.ToSampleProvider().Read(samples, 0, samples.Length);
                Assert.InRange(samples.Max(), 0.2f, 0.3f);
            }
        }

        [Fact]
        public void PlayPausesResumesAndStopsAtTheEnd()
        {
            Private.Set(form, "current_record", new SndConverter.Record { Name = "tone", Path = wav });
            Click("playRecordPictureBox_Click");
            Pump(500);
            Click("playRecordPictureBox_Click");
            Assert.Equal("paused", State());
            // The stream's position must stay put while paused.
            var paused_at = form.stream.CurrentTime;
            Pump(400);
            Assert.Equal(paused_at, form.stream.CurrentTime);
            Click("playRecordPictureBox_Click");
            Assert.Equal("playing", State());
            Pump(5000, () => State() == "stopped");
            Assert.Equal("stopped", State());
            Assert.Equal("0:01 / 0:01", Text("recordStateTextBox"));
        }

        [Theory]
        [InlineData("1", 16)]
        [InlineData("0", 8)]
        public void SaveToSndWritesTheBitsThatAsrpCfgChooses(string cfg, int bits)
        {
            File.WriteAllText("C:/ASRP/asrp.cfg", cfg);
            string sound = (string)Private.Field(form, "temp_wav_file_name");
            // 12000 samples of ±8000 make 24000 data bytes, or 24046 with the 46-byte header.
            // Dropping 58 bytes leaves 23988 bytes, which is 11994 samples.
            using (var writer = new WaveFileWriter(sound, new WaveFormat(8000, 16, 1)))
                writer.WriteSamples(Enumerable.Range(0, 12000).Select(i => (short)(i % 2 == 0 ? 8000 : -8000)).ToArray(), 0, 12000);
            Private.Set(form, "current_record", new SndConverter.Record { Name = "tone", Path = sound });
            ((TextBox)Private.Field(form, "recordNameTextBox")).Text = "сигнал";
            Click("saveSndRecordButton_Click");

            byte[] snd = File.ReadAllBytes("C:/ASRP/SND/сигнал.snd");
            Assert.Equal("Файл C:/ASRP/SND/сигнал.snd сохранён.", Text("recordStateTextBox"));
            // NAudio writes a 46-byte header; the form drops 58 bytes and pads to 8000 data bytes
            // (16-bit) or 8000 samples (8-bit).
            Assert.Equal(bits == 16 ? 24000 : 16000, snd.Length);
            if (bits == 16)
            {
                // The 58 dropped bytes take 12 data bytes, six samples, so the output starts on a
                // +8000 sample: 8000 / 8 = 1000, then -1000. The length 23988 is padded with zeros
                // up to 24000.
                Assert.Equal(1000, BitConverter.ToInt16(snd, 0));
                Assert.Equal(-1000, BitConverter.ToInt16(snd, 2));
                Assert.All(snd.Skip(23988), b => Assert.Equal(0, b));
            }
            else
            {
                // The samples 8000 and -8000 are 159 and 96 as bytes; the gain 24 / 32 puts them
                // at 151 and 104 around the mean 128.
                Assert.Equal(new byte[] { 18, 13, 18, 13 }, snd.Take(4));
                // The 11994 samples give 11994 bytes, padded with 0x0f up to 16000.
                Assert.All(snd.Skip(11994), b => Assert.Equal(0x0f, b));
            }
            // A second save under the same name asks before overwriting. Answering No returns the
            // question's text.
            Assert.Equal("Файл сигнал.snd уже существует. Переписать его?", Click("saveSndRecordButton_Click", DialogResult.No));
        }

        [Fact]
        public void TheTitleNamesTheSystemWhoseProgramIsThere()
        {
            Assert.Contains("Градиент-128", form.Text);
            // An empty co161.exe in C:/ASRP is enough. The title is checked on a second form built
            // after the file exists.
            File.WriteAllText("C:/ASRP/co161.exe", "");
            using (var with_co161 = new Form1())
                Assert.Contains("Карпан-CO161", with_co161.Text);
        }

        [Fact]
        public void SaveWithAnEmptyNameShowsTheFormsMessage()
        {
            Assert.Equal("Ошибка конвертирования записи.\nНазвание записи не должно быть пустым", Click("saveSndRecordButton_Click"));
        }

        [Fact]
        public void ConvertWavToSnd16ScalesTruncatesAndPadsTo8000()
        {
            // The conversion skips the first 58 bytes, so the four samples follow them.
            byte[] wav = new byte[58].Concat(new short[] { 32767, -32768, -7, 4660 }.SelectMany(BitConverter.GetBytes)).ToArray();
            byte[] snd = form.ConvertWavToSnd16(wav);
            Assert.Equal(8000, snd.Length);
            // Each sample comes out divided by 8 and truncated toward zero: 32767 gives 4095,
            // -32768 gives -4096, -7 gives 0 and 4660 gives 582. Eight data bytes are padded to
            // 8000, and exactly 8000 stay 8000.
            Assert.Equal(new short[] { 4095, -4096, 0, 582 }, Enumerable.Range(0, 4).Select(i => BitConverter.ToInt16(snd, 2 * i)));
            Assert.Equal(8000, form.ConvertWavToSnd16(new byte[58 + 8000]).Length);
        }

        [Fact]
        public void ConvertWavToSndAmplifiesAroundTheMeanAndClamps()
        {
            byte[] wav = new byte[58].Concat(Enumerable.Repeat((short)0, 7998).Concat(new short[] { -32768, 32767 }).SelectMany(BitConverter.GetBytes)).ToArray();
            byte[] snd = form.ConvertWavToSnd(wav);
            Assert.Equal(8000, snd.Length);
            // Zeros, at the mean, map to 16, while the lowest and highest samples end at 0 and 31.
            Assert.Equal(16, snd[0]);
            Assert.Equal(new byte[] { 0, 31 }, snd.Skip(7998));
            byte[] padded = form.ConvertWavToSnd(new byte[58 + 10]);
            Assert.Equal(8000, padded.Length);
            // Ten data bytes are five samples, and every byte after them is 0x0f padding.
            Assert.All(padded.Skip(5), b => Assert.Equal(0x0f, b));
        }
    }
}
