/*
 * Loads an audio file or a microphone recording into one temporary WAV file at 8000 Hz 16-bit
 * mono, plays it back with pause and 5-second seeking, draws its waveform, and saves it to the
 * records folder as SND data. Opening converts the file through Media Foundation and NAudio
 * conversion streams, and recording writes captured buffers through a WaveFileWriter. Both leave
 * current_record pointing at the temp file, which playback, painting and saving then read. The
 * playerState setter keeps the button images in step with what is running, and StopPlaying and
 * StopRecording bring the form back to stopped. Saving reads a flag from asrp.cfg to choose a
 * 16-bit or 8-bit conversion, and each conversion drops a fixed-size header and pads the result
 * with filler bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NAudio.Wave;

namespace SndConverter
{
    public class Form1 : Form
    {
        /// <summary>
        /// Null until a file opens or a recording starts, and reset to null when opening fails.
        /// Play, save and paint check it before they use Path.
        /// </summary>
        Record current_record;
        /// <summary>
        /// Setting the state also swaps the button images. Rewind and fast-forward show as active
        /// only while paused.
        /// </summary>
        private PlayerState playerState
        {
            get { return _playerState; }
            set
            {
                // The images change before the field is stored, so inside the switch the getter
                // still returns the previous state.
                switch (value)
                {
                    case PlayerState.stopped:
                        playPictureBox.Image = Properties.Resources.play25x25;
                        startRecordPictureBox.Image = Properties.Resources.rec_red25x25;
                        prevRecordPictureBox.Image = Properties.Resources.rr_grey25x25;
                        nextRecordPictureBox.Image = Properties.Resources.ff_grey25x25;
                        break;
                    case PlayerState.playing:
                        playPictureBox.Image = Properties.Resources.pause25x25;
                        startRecordPictureBox.Image = Properties.Resources.rec_red25x25;
                        prevRecordPictureBox.Image = Properties.Resources.rr_grey25x25;
                        nextRecordPictureBox.Image = Properties.Resources.ff_grey25x25;
                        break;
                    case PlayerState.paused:
                        playPictureBox.Image = Properties.Resources.play25x25;
                        startRecordPictureBox.Image = Properties.Resources.rec_red25x25;
                        prevRecordPictureBox.Image = Properties.Resources.rr25x25;
                        nextRecordPictureBox.Image = Properties.Resources.ff25x25;
                        break;
                    case PlayerState.recording:
                        playPictureBox.Image = Properties.Resources.play25x25;
                        startRecordPictureBox.Image = Properties.Resources.rec_grey25x25;
                        prevRecordPictureBox.Image = Properties.Resources.rr_grey25x25;
                        nextRecordPictureBox.Image = Properties.Resources.ff_grey25x25;
                        break;
                    // A value outside the four cases leaves the images as they are but is still
                    // stored below.
                    default:
                        break;
                }
                _playerState = value;
            }
        }

        /// <summary>
        /// Shown in the window title by the constructor.
        /// </summary>
        private string program_version = "1.0.0";
        // Mono maps backslashes (MONO_IOMAP) only when it opens a file, not in File.Exists or
        // File.Delete, so these paths take the platform's separator.
        private string records_folder = @"C:\ASRP\SND".Replace('\\', Path.DirectorySeparatorChar);
        /// <summary>
        /// One output device is created for the form's lifetime; Init binds it to a fresh reader
        /// each time playback starts from stopped.
        /// </summary>
        public IWavePlayer player;
        /// <summary>
        /// Holds the reader over the temp file. StopPlaying closes it but leaves the closed reader
        /// in the field.
        /// </summary>
        public WaveStream stream;
        /// <summary>
        /// One capture device for the form's lifetime; its two event handlers are attached once in
        /// the constructor.
        /// </summary>
        private WaveIn recorder;
        /// <summary>
        /// Shared by opened files and microphone recordings; saving to SND always reads from this
        /// file.
        /// </summary>
        private string temp_wav_file_name = @"C:\ASRP\SND\temp.wav".Replace('\\', Path.DirectorySeparatorChar);
        /// <summary>
        /// A new writer is made for each recording. After StopRecording closes it, the field still
        /// holds it, and Recorder_RecordingStopped reads its TotalTime.
        /// </summary>
        private WaveFileWriter wav_file_writer;
        private Timer playTimer;
        private Timer recordTimer;

        /// <summary>
        /// The default value of _playerState is stopped, so a new form starts stopped without the
        /// setter running.
        /// </summary>
        private enum PlayerState
        {
            stopped,
            playing,
            paused,
            recording,
        }




        /// <summary>
        /// Builds the player, recorder and both timers once. Later actions only start and stop
        /// them.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            string program_name;
            // The window title depends on whether co161.exe exists.
            if (File.Exists( @"C:\ASRP\co161.exe".Replace('\\', Path.DirectorySeparatorChar)))
                program_name = "Карпан-CO161";
            else
                program_name = "Градиент-128";

            this.Text = "Звуковой конвертер "+program_name+ " версия "+program_version;
            current_record = null;
            player = new WaveOut();

            // NAudio raises DataAvailable and RecordingStopped on this recorder, so the two
            // handlers below receive the captured audio and the end of capture.
            recorder = new WaveIn();
            // Device 0 is the first input device Windows lists.
            recorder.DeviceNumber = 0;
            recorder.DataAvailable += Recorder_DataAvailable;
            recorder.RecordingStopped += Recorder_RecordingStopped;

            playTimer = new Timer();
            // Both timers tick on the UI thread every 100 ms and only refresh the status text.
            playTimer.Interval = 100;
            playTimer.Tick += PlayTimer_Tick;

            recordTimer = new Timer();
            recordTimer.Interval = 100;
            recordTimer.Tick += RecordTimer_Tick;

        }


        private void Form1_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Converts the chosen file into the temp WAV, then shows its name, source path and length
        /// and draws it. Any failure clears current_record and shows one message box.
        /// </summary>
        private void openFileRecordButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Playback holds a reader on the temp file and recording holds a writer on it, so
                // both are stopped before the file is deleted and rewritten.
                if (playerState != PlayerState.stopped)
                {
                    StopPlaying();
                    StopRecording();
                }
                var openFileDialog = new OpenFileDialog();
                openFileDialog.InitialDirectory = records_folder;
                openFileDialog.Filter = "wav|*.wav|mp3|*.mp3|wma|*.wma|aac|*.aac";
                // On cancel the previous record and temp file stay as they were.
                if (openFileDialog.ShowDialog() == DialogResult.Cancel)
                    return;

                // The temp file is shared with recording, so opening a file discards any unsaved
                // recording.
                File.Delete(temp_wav_file_name);
                if (stream != null)
                    stream.Close();

                try
                {
                    // Decoding goes through Windows Media Foundation, so the codecs installed on
                    // the machine decide which files open, whatever the dialog filter lists.
                    using (var reader = new MediaFoundationReader(openFileDialog.FileName))
                    {
                        // Gives a PCM stream built from the decoder output; its format decides the
                        // branch below.
                        using (var resampler = WaveFormatConversionStream.CreatePcmStream(reader))
                        {
                            // Sources already in 8000 Hz 16-bit mono are written as they are.
                            // Anything else goes through a second conversion to that format, which
                            // every later step expects.
                            if (resampler.WaveFormat.BitsPerSample == 16 && resampler.WaveFormat.SampleRate == 8000 && resampler.WaveFormat.Channels == 1)
                            {
                                WaveFileWriter.CreateWaveFile(temp_wav_file_name, resampler);
                            }
                            else
                            {
                                // A PCM conversion changes either the channels or the rate, so the
                                // channels go first and the rate after.
                                using (var monoStream = new WaveFormatConversionStream(new WaveFormat(resampler.WaveFormat.SampleRate, 16, 1), resampler))
                                using (var conversionStream = new WaveFormatConversionStream(new WaveFormat(8000, 16, 1), monoStream))
                                {
                                    WaveFileWriter.CreateWaveFile(temp_wav_file_name, conversionStream);
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Any decoding failure is reported as an unsupported format, and the original
                    // message is dropped.
                    throw new Exception("Ошибка конвертирования сообщения. \nДанный звуковой формат не поддерживается.");
                }

                if (!File.Exists(temp_wav_file_name))
                    throw new Exception("Ошибка конвертирования файла");
                

                // Reopened only to read the total length for the record and display.
                stream = new WaveFileReader(temp_wav_file_name);
                var fileInfo = new FileInfo(openFileDialog.FileName);
                // The name drops the extension. Duration is truncated to whole seconds, so 65.9 s
                // shows as 1 min 5 s.
                current_record = new Record { Name = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length),
                    Path = temp_wav_file_name, Duration = (int)stream.TotalTime.TotalSeconds };
                // Shows whole minutes and leftover seconds, so 125 s reads as 2 min. 5 s.
                recordStateTextBox.Text = String.Format("{0} мин. {1} сек.", current_record.Duration / 60, current_record.Duration % 60);
                recordNameTextBox.Text = current_record.Name;
                // Shows the original file's path, while current_record.Path points at the temp
                // file.
                recordFileTextBox.Text = openFileDialog.FileName;
                DrawWaveForm(recordCanvasPanel, current_record.Path, false);
                // The stream is closed after drawing so the temp file is not held open; playback
                // reopens it.
                stream.Close();
            }
            catch (Exception ex)
            {
                current_record = null;
                MessageBox.Show("Ошибка при открытии файла.\n"+ex.Message, "Открытие файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes the temp WAV into records_folder as name.snd, in 16-bit or 8-bit form. Every
        /// failure, including a missing config file, ends in one message box.
        /// </summary>
        private void saveSndRecordButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The file name comes from the text box at save time, not from
                // current_record.Name.
                if (recordNameTextBox.Text == "")
                    throw new Exception("Название записи не должно быть пустым");
                if (current_record == null || !File.Exists(current_record.Path))
                    throw new Exception("Файл для записи не создан или не открыт");
                // The record name is used directly as the file name in records_folder; the check
                // above rules out only an empty name.
                string output_file = records_folder + Path.DirectorySeparatorChar + recordNameTextBox.Text + ".snd";
                if (File.Exists(output_file))
                {
                    if (MessageBox.Show("Файл " + recordNameTextBox.Text + ".snd уже существует. Переписать его?",
                        "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        return;
                    // Deleting first means OpenOrCreate below starts from an empty file, so no
                    // tail of a longer old file survives after the new data.
                    File.Delete(output_file);
                }
                // This config path is used as written, without the separator replacement applied
                // to the other paths.
                FileStream fs = new FileStream(@"C:\ASRP\asrp.cfg", FileMode.Open, FileAccess.Read);
                // Only the lowest bit of the first byte of asrp.cfg matters: set selects 16-bit
                // SND, clear selects 8-bit. On an empty file ReadByte returns -1, whose low bit is
                // set, so it also selects 16-bit. A missing file ends in the catch below.
                bool is16Bit = (fs.ReadByte() & 1) == 1;
                fs.Close();

                // The streams are closed even when converting or writing fails.
                using (FileStream wavFile = new FileStream(current_record.Path, FileMode.Open, FileAccess.Read))
                using (FileStream sndFile = new FileStream(output_file, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    // The whole WAV image, header included, is read into memory; both converters
                    // skip the header by a fixed byte count.
                    byte[] in_arr = new byte[wavFile.Length];
                    wavFile.Read(in_arr, 0, in_arr.Length);
                    byte[] out_arr;
                    if(is16Bit)
                        out_arr = ConvertWavToSnd16(in_arr);
                    else
                        out_arr = ConvertWavToSnd(in_arr);

                    // The output file is new or just deleted, so writing starts at offset 0.
                    sndFile.Seek(0, SeekOrigin.Begin);
                    sndFile.Write(out_arr, 0, out_arr.Length);

                    sndFile.Close();
                    wavFile.Close();
                }
                recordStateTextBox.Text = "Файл " + output_file + " сохранён.";
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка конвертирования записи.\n"+ex.Message, "Конвертирование в формат SND", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Acts as a play and pause toggle driven by playerState; clicks while recording do
        /// nothing.
        /// </summary>
        private void playRecordPictureBox_Click(object sender, EventArgs e)
        {
            try
            {
                switch (playerState)
                {
                    // A new reader is opened on every start from stopped, so playback always
                    // begins at the start of the record.
                    case PlayerState.stopped:
                        if (current_record == null) 
                            return;
                        if (stream != null)
                            stream.Close();
                        stream = new WaveFileReader(current_record.Path);
                        if (stream == null) 
                            return;
                        // Binds the player to the new reader before Play; the timer then shows
                        // progress and notices the end.
                        player.Init(stream);
                        player.Play();
                        playTimer.Start();
                        playerState = PlayerState.playing;
                        break;
                    case PlayerState.playing:
                        // Pause keeps the reader's position, so the paused case below resumes from
                        // the same point.
                        player.Pause();
                        playTimer.Stop();
                        playerState = PlayerState.paused;
                        break;
                    case PlayerState.paused:
                        player.Play();
                        playTimer.Start();
                        playerState = PlayerState.playing;
                        break;
                    case PlayerState.recording:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка при воспроизведении сообщения.\n"+ex.Message, "Воспроизведение файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Resets both playback and recording and shows a zero time.
        /// </summary>
        private void stopRecordPictureBox_Click(object sender, EventArgs e)
        {
            try
            {
                StopPlaying();
                StopRecording();
                recordStateTextBox.Text = "0:00 / 0:00";
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка при остановке воспроизведения сообщения.\n"+ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Acts as a toggle. While recording, it stops. Otherwise it stops anything running and
        /// starts a new recording into the temp file, overwriting that file.
        /// </summary>
        private void startRecordPictureBox_Click(object sender, EventArgs e)
        {
            try
            {
                // A click while recording stops it. RecordingStopped then sets the record's
                // duration and draws its waveform.
                if (playerState == PlayerState.recording)
                {
                    StopPlaying();
                    StopRecording();
                }
                else
                {
                    StopPlaying();
                    StopRecording();
                    // Duration stays unset until Recorder_RecordingStopped fills it in.
                    current_record = new Record { Name = recordNameTextBox.Text, Path = temp_wav_file_name };
                    recordStateTextBox.Text = "Идёт подготовка к записи...";
                    // Created before StartRecording so the first captured buffer already has a
                    // writer to go to.
                    wav_file_writer = new WaveFileWriter(temp_wav_file_name, new WaveFormat(8000, 16, 1));
                    recorder.StartRecording();
                    recordTimer.Start();
                    // Only clears the canvas; the waveform is drawn once recording stops.
                    DrawWaveForm(recordCanvasPanel, null, true);
                    playerState = PlayerState.recording;
                }
            }
            catch (Exception ex)
            {
                // A failed start also stops everything, so the form does not stay in the recording
                // state.
                StopPlaying();
                StopRecording();
                recordStateTextBox.Text = "Ошибка записи";
                MessageBox.Show("Ошибка при записи сообщения из микрофона.\n"+ex.Message, "Запись сообщения", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void prevRecordPictureBox_Click(object sender, EventArgs e)
        {
            try
            {
                if (stream != null)
                {
                    // Rewinding never goes below zero; the forward step has no such limit.
                    if (stream.CurrentTime.TotalSeconds > 5)
                        stream.CurrentTime -= TimeSpan.FromSeconds(5);
                    else
                        stream.CurrentTime = TimeSpan.Zero;
                    // Refreshes the time display at once instead of waiting up to 100 ms for the
                    // timer.
                    PlayTimer_Tick(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Ошибка при перемотке назад аудиофайла.\n", "Воспроизведение аудиофайла", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Moves the reader 5 s ahead and refreshes the time display at once.
        /// </summary>
        private void nextRecordPictureBox_Click(object sender, EventArgs e)
        {
            try
            {
                if (stream != null)
                {
                    stream.CurrentTime += TimeSpan.FromSeconds(5);
                    PlayTimer_Tick(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Ошибка при перемотке вперёд аудиофайла.\n", "Воспроизведение аудиофайла", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs every 100 ms during playback. It shows the position and total, and also detects the
        /// end of playback.
        /// </summary>
        private void PlayTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (stream != null)
                {
                    // Positions are whole seconds as m:ss, so 65 s of 130 s shows 1:05 / 2:10.
                    recordStateTextBox.Text = String.Format("{0}:{1:D2} / {2}:{3:D2}", (int)stream.CurrentTime.TotalSeconds / 60, (int)stream.CurrentTime.TotalSeconds % 60, (int)stream.TotalTime.TotalSeconds / 60, (int)stream.TotalTime.TotalSeconds % 60);
                    // When the player reaches the end it reports Stopped, and StopPlaying then
                    // resets the buttons and closes the stream.
                    if (player.PlaybackState == PlaybackState.Stopped)
                        StopPlaying();
                }
            }
            catch (Exception ex)
            {
                StopPlaying();
                MessageBox.Show("Ошибка при воспроизведении аудиофайла.\n"+ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The displayed time is the duration of the audio written so far, taken from the writer.
        /// </summary>
        private void RecordTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (wav_file_writer != null)
                {
                    recordStateTextBox.Text = String.Format("Идёт запись ... {0} мин. {1} сек.", (int)wav_file_writer.TotalTime.TotalSeconds / 60, (int)wav_file_writer.TotalTime.TotalSeconds % 60);
                }
            }
            catch (Exception ex)
            {
                StopRecording();
                MessageBox.Show("Ошибка при записи с микрофона.\n"+ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Buffers are written exactly as captured. This works only because recorder keeps NAudio's
        /// default WaveIn format of 8000 Hz 16-bit mono, which matches the format the writer was
        /// created with.
        /// </summary>
        private void Recorder_DataAvailable(object sender, WaveInEventArgs e)
        {
            // The null check covers buffers that arrive before any writer exists.
            if (wav_file_writer != null)
            {
                try
                {
                    wav_file_writer.Write(e.Buffer, 0, e.BytesRecorded);
                }
                catch (Exception ex)
                {
                    wav_file_writer.Close();
                    MessageBox.Show("Ошибка при записи сообщения в wav-файл.\n"+ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Runs when the recorder reports that capture has ended; it finishes the record and shows
        /// its length.
        /// </summary>
        private void Recorder_RecordingStopped(object sender, StoppedEventArgs e)
        {
            try
            {
                // StopRecording closes the writer, which completes the WAV header. The file has to
                // be closed before DrawWaveForm reopens it.
                StopRecording();
                // Duration is truncated to whole seconds, matching the value set when a file is
                // opened.
                current_record.Duration = (int)wav_file_writer.TotalTime.TotalSeconds;
                recordStateTextBox.Text = String.Format("Запись завершена. {0} мин. {1} сек.", (int)wav_file_writer.TotalTime.TotalSeconds / 60, (int)wav_file_writer.TotalTime.TotalSeconds % 60);
                DrawWaveForm(recordCanvasPanel, current_record.Path);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка при завершении записи сообщения из микрофона.\n"+ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Safe to call in any state: each step checks for null or works on an object that is
        /// already stopped.
        /// </summary>
        private void StopPlaying()
        {
            // Stopping the timer first means no later tick reads the stream that is closed below.
            playTimer.Stop();
            if (player != null)
            {
                player.Stop();
            }
            if(stream != null)
                stream.Close();
            playerState = PlayerState.stopped;
        }

        private void StopRecording()
        {
            recordTimer.Stop();
            if (recorder != null)
            {
                recorder.StopRecording();
            }
            if (wav_file_writer != null)
            {
                wav_file_writer.Close();
            }
            // Both stop methods leave the state at stopped, so calling them in turn resets the
            // form from any state.
            playerState = PlayerState.stopped;
        }

        /// <summary>
        /// Draws straight onto the control through CreateGraphics, so the picture is lost on the
        /// next repaint; recordCanvasPanel_Paint redraws it. With clear set, the control is only
        /// blanked and file may be null.
        /// </summary>
        public void DrawWaveForm(Control control, string file, bool clear = false)
        {
            if (control == null)
            {
                throw new ArgumentNullException();
            }

            // The graphics object is disposed when drawing ends; only the pixels stay on the
            // control.
            using (Graphics graphics = control.CreateGraphics())
            {
                graphics.Clear(Color.White);
                if (clear)
                    return;
                if (file == null)
                {
                    throw new ArgumentNullException();
                }
                using (var brush = new SolidBrush(Color.Maroon))
                using (var pen = new Pen(brush, 1))
                using (var audioReader = new AudioFileReader(file))
                {
                    // AudioFileReader delivers 32-bit float samples, so Length divided by the bytes
                    // per frame gives the sample count.
                    float sampleCount = audioReader.Length / (audioReader.WaveFormat.Channels * audioReader.WaveFormat.BitsPerSample / 8);
                    float max = 0;

                    // Each column covers at least 40 samples. 10 s at 8 kHz is 80000 samples, which
                    // over a 461-pixel panel gives 173 samples per column.
                    int samplesPerPixel = (int)Math.Max(40, sampleCount / control.Size.Width);

                    // For the 108-pixel panel both values are 54, so a peak of 0.5 draws a line
                    // from y 81 up to y 27.
                    var toY = control.Size.Height / 2;
                    var height = control.Size.Height / 2;
                    var buffer = new float[samplesPerPixel];

                    int samplesRead;
                    // One column per block of samples. A 1 s file at 8 kHz gives 8000/461, about
                    // 17, raised to 40, so only 200 columns are drawn.
                    int x = 0;
                    // Only full buffers are drawn; a trailing partial block is left out.
                    while ((samplesRead = audioReader.Read(buffer, 0, samplesPerPixel)) == samplesPerPixel)
                    {
                        // The peak absolute sample of the block sets the column's half-height.
                        for (var n = 0; n < samplesRead; n++)
                            max = Math.Max(Math.Abs(buffer[n]), max);

                        // Samples are floats in -1..1, so each line spans at most the full panel
                        // height, centred on the middle.
                        graphics.DrawLine(pen, x, toY + (max * height), x, toY - (max * height));
                        // Reset so each column shows only its own block's peak.
                        max = 0;
                        x++;
                    }
                }
            }
        }
        /// <summary>
        /// Exceptions are discarded, so a missing or unreadable file leaves the panel blank instead
        /// of failing the paint.
        /// </summary>
        private void recordCanvasPanel_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // A record without a path, or no record at all, leaves the panel as Windows
                // painted it.
                if (current_record != null && current_record.Path != null)
                    DrawWaveForm(recordCanvasPanel, current_record.Path);
            }
            catch
            {

            }
        }
        private void ConvertSndToWav16(string SourceName)
        {

        }

        private void ConvertSndToWav(string SourceName)
        {

        }

        /// <summary>
        /// Converts a whole WAV file image to 16-bit SND data. Bytes past the header are read in
        /// pairs as little-endian signed samples, scaled down by 8 and written back little-endian,
        /// so 13-bit values sit in 16-bit slots.
        /// </summary>
        public byte[] ConvertWavToSnd16(byte[] in_arr)
        {
            int i;
            short val;
            List<byte> temp_list = new List<byte>();

            // 6 + 8 + 8 + (8 + 28) = 58 bytes are dropped from the front of the input.
            // ConvertWavToSnd uses the same count, so change both together.
            const int header_bytes_count = 6 + 8 + 8 + (8 + 28);

            // Each pass reads one 16-bit sample, so the output has the same byte count as the data
            // part of the input.
            for (i = header_bytes_count; i < in_arr.Length; i += 2)
            {
                // Low byte first: bytes 0x34 0x12 give 0x1234. The cast to short makes values from
                // 0x8000 up negative.
                val = (short)(in_arr[i] + (in_arr[i + 1] << 8));
                // Integer division truncates toward zero: 4660 becomes 582 (bytes 0x46 0x02) and
                // -7 becomes 0. The full short range -32768..32767 maps to -4096..4095.
                val /= 8;
                if (val < -4096) val = -4096;
                if (val > 4095) val = 4095;
                // Written back low byte first, matching the input order.
                temp_list.Add((byte)val);
                temp_list.Add((byte)(val >> 8));
            }
            // Pads with zero bytes until the count of input data bytes reaches a multiple of 8000.
            // 10000 data bytes gain 6000 zeros, giving 16000 bytes out; an exact multiple gains
            // nothing.
            i = in_arr.Length - header_bytes_count;
            while (i % 8000 != 0)
            {
                temp_list.Add(0);
                i++;
            }

            return temp_list.ToArray();
        }

        /// <summary>
        /// Converts a 16-bit WAV file image to 8-bit SND data. Each sample past the header becomes
        /// one unsigned byte, which is re-centred on the mean, amplified and reduced to 0..31.
        /// </summary>
        public byte[] ConvertWavToSnd(byte[] in_arr)
        {
            int i;
            int val;
            byte bval;
            double k;

            List<byte> temp_list = new List<byte>();

            // Holds the sum of the 8-bit samples first, then their rounded mean.
            int absolute = 0;
            int amplitude = 0;
            int avg_abs = 0;

            const int header_bytes_count = 6 + 8 + 8 + (8 + 28);

            // The samples are 16-bit little-endian; the high byte of each, with its sign bit
            // flipped, is the unsigned 8-bit sample that the steps below take.
            byte[] samples = new byte[header_bytes_count + (in_arr.Length - header_bytes_count) / 2];
            // Index i in samples maps to input byte 2*i-58+1: 58 reads 59 and 59 reads 61, which
            // are the high bytes of the first two samples. The first 58 slots stay zero and are
            // skipped later.
            for (i = header_bytes_count; i < samples.Length; i++)
                samples[i] = (byte)(in_arr[2 * i - header_bytes_count + 1] ^ 0x80);
            // The compacted array keeps the same header offset, so the loops below use the same
            // start index as before.
            in_arr = samples;

            for (i = header_bytes_count; i < in_arr.Length; i++)
            {
                absolute += in_arr[i];
            }
            // The mean byte value of the data is the centre the gain is applied around.
            absolute = (int)Math.Round(absolute / (double)(in_arr.Length - 1 - header_bytes_count));
            for (i = header_bytes_count; i < in_arr.Length; i++)
            {
                // The distance is at most 255, so the cast to byte keeps it whole.
                bval = (byte)Math.Abs(in_arr[i] - absolute);
                avg_abs += bval;
                if (amplitude < bval) amplitude = bval;
            }
            // The mean absolute distance from that centre selects the gain.
            avg_abs = (int)Math.Round(avg_abs / (double)(in_arr.Length - 1 - header_bytes_count));
            // The gain brings the mean distance to 24: avg_abs 5 gives k = 4.8 and avg_abs 48
            // gives k = 0.5. A silent input (avg_abs 0) gets k = 2.
            if (avg_abs != 0) k = 24.0 / avg_abs; else k = 2;

            for (i = header_bytes_count; i < in_arr.Length; i++)
            {
                // The gain is applied around the mean, the result is clamped to 0..255 and then
                // divided by 8: 255 becomes 31 and 100 becomes 12.
                val = (int)(Math.Round(k * (in_arr[i] - absolute)) + absolute);
                if (val < 0x0000) val = 0x0000;
                if (val > 0x00ff) val = 0x00ff;
                val /= 8;
                // After the division the value is 0..31, so the byte cast never truncates.
                temp_list.Add((byte)val);
            }
            // Pads with 0x0f until the sample count is a multiple of 8000. 12345 samples gain
            // 3655 padding bytes.
            i = in_arr.Length - header_bytes_count;
            while (i % 8000 != 0)
            {
                temp_list.Add(0x0f);
                i++;
            }

            return temp_list.ToArray();
        }



        /// <summary>
        /// Builds the fixed 484x312 layout and wires each control's event to its handler. The
        /// rewind and fast-forward boxes are created hidden, and no code in this form shows them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.headerPanel = new System.Windows.Forms.Panel();
            this.panel8 = new System.Windows.Forms.Panel();
            this.headerLabel2 = new System.Windows.Forms.Label();
            this.headerLabel3 = new System.Windows.Forms.Label();
            this.recordsPanel = new System.Windows.Forms.Panel();
            this.recordFileLabel = new System.Windows.Forms.Label();
            this.prevRecordPictureBox = new System.Windows.Forms.PictureBox();
            this.openFileRecordButton = new System.Windows.Forms.Button();
            this.startRecordPictureBox = new System.Windows.Forms.PictureBox();
            this.nextRecordPictureBox = new System.Windows.Forms.PictureBox();
            this.saveSndRecordButton = new System.Windows.Forms.Button();
            this.stopRecordPictureBox = new System.Windows.Forms.PictureBox();
            this.playPictureBox = new System.Windows.Forms.PictureBox();
            this.recordCanvasPanel = new System.Windows.Forms.Panel();
            this.recordDurationLabel = new System.Windows.Forms.Label();
            this.recordNameLabel = new System.Windows.Forms.Label();
            this.recordStateTextBox = new System.Windows.Forms.TextBox();
            this.recordFileTextBox = new System.Windows.Forms.TextBox();
            this.recordNameTextBox = new System.Windows.Forms.TextBox();
            this.headerPanel.SuspendLayout();
            this.panel8.SuspendLayout();
            this.recordsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.prevRecordPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.startRecordPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nextRecordPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stopRecordPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.playPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.BackColor = System.Drawing.Color.Maroon;
            this.headerPanel.Controls.Add(this.panel8);
            this.headerPanel.Controls.Add(this.headerLabel3);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(484, 45);
            this.headerPanel.TabIndex = 3;
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.headerLabel2);
            this.panel8.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel8.Location = new System.Drawing.Point(0, 0);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(167, 45);
            this.panel8.TabIndex = 4;
            // 
            // headerLabel2
            // 
            this.headerLabel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.headerLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.headerLabel2.ForeColor = System.Drawing.Color.White;
            this.headerLabel2.Location = new System.Drawing.Point(21, 0);
            this.headerLabel2.Margin = new System.Windows.Forms.Padding(5);
            this.headerLabel2.Name = "headerLabel2";
            this.headerLabel2.Size = new System.Drawing.Size(146, 45);
            this.headerLabel2.TabIndex = 2;
            this.headerLabel2.Text = "автоматизированная система оповещения";
            this.headerLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // headerLabel3
            // 
            this.headerLabel3.Dock = System.Windows.Forms.DockStyle.Right;
            this.headerLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.headerLabel3.ForeColor = System.Drawing.Color.White;
            this.headerLabel3.Location = new System.Drawing.Point(289, 0);
            this.headerLabel3.Margin = new System.Windows.Forms.Padding(5);
            this.headerLabel3.Name = "headerLabel3";
            this.headerLabel3.Size = new System.Drawing.Size(195, 45);
            this.headerLabel3.TabIndex = 2;
            this.headerLabel3.Text = "конвертер файлов SND";
            this.headerLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // recordsPanel
            // 
            this.recordsPanel.BackColor = System.Drawing.Color.White;
            this.recordsPanel.Controls.Add(this.recordFileLabel);
            this.recordsPanel.Controls.Add(this.prevRecordPictureBox);
            this.recordsPanel.Controls.Add(this.openFileRecordButton);
            this.recordsPanel.Controls.Add(this.startRecordPictureBox);
            this.recordsPanel.Controls.Add(this.nextRecordPictureBox);
            this.recordsPanel.Controls.Add(this.saveSndRecordButton);
            this.recordsPanel.Controls.Add(this.stopRecordPictureBox);
            this.recordsPanel.Controls.Add(this.playPictureBox);
            this.recordsPanel.Controls.Add(this.recordCanvasPanel);
            this.recordsPanel.Controls.Add(this.recordDurationLabel);
            this.recordsPanel.Controls.Add(this.recordNameLabel);
            this.recordsPanel.Controls.Add(this.recordStateTextBox);
            this.recordsPanel.Controls.Add(this.recordFileTextBox);
            this.recordsPanel.Controls.Add(this.recordNameTextBox);
            this.recordsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.recordsPanel.Location = new System.Drawing.Point(0, 45);
            this.recordsPanel.Name = "recordsPanel";
            this.recordsPanel.Size = new System.Drawing.Size(484, 267);
            this.recordsPanel.TabIndex = 6;
            // 
            // recordFileLabel
            // 
            this.recordFileLabel.BackColor = System.Drawing.Color.DarkGray;
            this.recordFileLabel.ForeColor = System.Drawing.Color.White;
            this.recordFileLabel.Location = new System.Drawing.Point(11, 34);
            this.recordFileLabel.Name = "recordFileLabel";
            this.recordFileLabel.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.recordFileLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.recordFileLabel.Size = new System.Drawing.Size(155, 20);
            this.recordFileLabel.TabIndex = 73;
            this.recordFileLabel.Text = "Файл записи";
            this.recordFileLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // prevRecordPictureBox
            // 
            this.prevRecordPictureBox.Image = global::SndConverter.Properties.Resources.rr25x25;
            this.prevRecordPictureBox.InitialImage = global::SndConverter.Properties.Resources.rr25x25;
            this.prevRecordPictureBox.Location = new System.Drawing.Point(335, 200);
            this.prevRecordPictureBox.Name = "prevRecordPictureBox";
            this.prevRecordPictureBox.Size = new System.Drawing.Size(25, 25);
            this.prevRecordPictureBox.TabIndex = 72;
            this.prevRecordPictureBox.TabStop = false;
            this.prevRecordPictureBox.Visible = false;
            this.prevRecordPictureBox.Click += new System.EventHandler(this.prevRecordPictureBox_Click);
            // 
            // openFileRecordButton
            // 
            this.openFileRecordButton.BackColor = System.Drawing.Color.DimGray;
            this.openFileRecordButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.openFileRecordButton.ForeColor = System.Drawing.Color.White;
            this.openFileRecordButton.Location = new System.Drawing.Point(128, 231);
            this.openFileRecordButton.Name = "openFileRecordButton";
            this.openFileRecordButton.Size = new System.Drawing.Size(115, 25);
            this.openFileRecordButton.TabIndex = 65;
            this.openFileRecordButton.Text = "Открыть из файла";
            this.openFileRecordButton.UseVisualStyleBackColor = false;
            this.openFileRecordButton.Click += new System.EventHandler(this.openFileRecordButton_Click);
            // 
            // startRecordPictureBox
            // 
            this.startRecordPictureBox.Image = global::SndConverter.Properties.Resources.rec_red25x25;
            this.startRecordPictureBox.InitialImage = global::SndConverter.Properties.Resources.rec_red25x25;
            this.startRecordPictureBox.Location = new System.Drawing.Point(285, 200);
            this.startRecordPictureBox.Name = "startRecordPictureBox";
            this.startRecordPictureBox.Size = new System.Drawing.Size(25, 25);
            this.startRecordPictureBox.TabIndex = 68;
            this.startRecordPictureBox.TabStop = false;
            this.startRecordPictureBox.Click += new System.EventHandler(this.startRecordPictureBox_Click);
            // 
            // nextRecordPictureBox
            // 
            this.nextRecordPictureBox.Image = global::SndConverter.Properties.Resources.ff25x25;
            this.nextRecordPictureBox.InitialImage = global::SndConverter.Properties.Resources.ff25x25;
            this.nextRecordPictureBox.Location = new System.Drawing.Point(385, 200);
            this.nextRecordPictureBox.Name = "nextRecordPictureBox";
            this.nextRecordPictureBox.Size = new System.Drawing.Size(25, 25);
            this.nextRecordPictureBox.TabIndex = 69;
            this.nextRecordPictureBox.TabStop = false;
            this.nextRecordPictureBox.Visible = false;
            this.nextRecordPictureBox.Click += new System.EventHandler(this.nextRecordPictureBox_Click);
            // 
            // saveSndRecordButton
            // 
            this.saveSndRecordButton.BackColor = System.Drawing.Color.DimGray;
            this.saveSndRecordButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.saveSndRecordButton.ForeColor = System.Drawing.Color.White;
            this.saveSndRecordButton.Location = new System.Drawing.Point(251, 231);
            this.saveSndRecordButton.Name = "saveSndRecordButton";
            this.saveSndRecordButton.Size = new System.Drawing.Size(115, 25);
            this.saveSndRecordButton.TabIndex = 66;
            this.saveSndRecordButton.Text = "Сохранить в SND";
            this.saveSndRecordButton.UseVisualStyleBackColor = false;
            this.saveSndRecordButton.Click += new System.EventHandler(this.saveSndRecordButton_Click);
            // 
            // stopRecordPictureBox
            // 
            this.stopRecordPictureBox.Image = global::SndConverter.Properties.Resources.stop25x25;
            this.stopRecordPictureBox.InitialImage = global::SndConverter.Properties.Resources.stop25x25;
            this.stopRecordPictureBox.Location = new System.Drawing.Point(235, 200);
            this.stopRecordPictureBox.Name = "stopRecordPictureBox";
            this.stopRecordPictureBox.Size = new System.Drawing.Size(25, 25);
            this.stopRecordPictureBox.TabIndex = 70;
            this.stopRecordPictureBox.TabStop = false;
            this.stopRecordPictureBox.Click += new System.EventHandler(this.stopRecordPictureBox_Click);
            // 
            // playPictureBox
            // 
            this.playPictureBox.Image = global::SndConverter.Properties.Resources.play25x25;
            this.playPictureBox.InitialImage = global::SndConverter.Properties.Resources.play25x25;
            this.playPictureBox.Location = new System.Drawing.Point(185, 200);
            this.playPictureBox.Name = "playPictureBox";
            this.playPictureBox.Size = new System.Drawing.Size(25, 25);
            this.playPictureBox.TabIndex = 71;
            this.playPictureBox.TabStop = false;
            this.playPictureBox.Click += new System.EventHandler(this.playRecordPictureBox_Click);
            // 
            // recordCanvasPanel
            // 
            this.recordCanvasPanel.Location = new System.Drawing.Point(11, 86);
            this.recordCanvasPanel.Name = "recordCanvasPanel";
            this.recordCanvasPanel.Size = new System.Drawing.Size(461, 108);
            this.recordCanvasPanel.TabIndex = 64;
            this.recordCanvasPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.recordCanvasPanel_Paint);
            // 
            // recordDurationLabel
            // 
            this.recordDurationLabel.BackColor = System.Drawing.Color.DarkGray;
            this.recordDurationLabel.ForeColor = System.Drawing.Color.White;
            this.recordDurationLabel.Location = new System.Drawing.Point(11, 60);
            this.recordDurationLabel.Name = "recordDurationLabel";
            this.recordDurationLabel.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.recordDurationLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.recordDurationLabel.Size = new System.Drawing.Size(155, 20);
            this.recordDurationLabel.TabIndex = 62;
            this.recordDurationLabel.Text = "Состояние записи";
            this.recordDurationLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // recordNameLabel
            // 
            this.recordNameLabel.BackColor = System.Drawing.Color.DarkGray;
            this.recordNameLabel.ForeColor = System.Drawing.Color.White;
            this.recordNameLabel.Location = new System.Drawing.Point(11, 8);
            this.recordNameLabel.Name = "recordNameLabel";
            this.recordNameLabel.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.recordNameLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.recordNameLabel.Size = new System.Drawing.Size(155, 20);
            this.recordNameLabel.TabIndex = 61;
            this.recordNameLabel.Text = "Название записи";
            this.recordNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // recordStateTextBox
            // 
            this.recordStateTextBox.BackColor = System.Drawing.Color.White;
            this.recordStateTextBox.Location = new System.Drawing.Point(172, 60);
            this.recordStateTextBox.Name = "recordStateTextBox";
            this.recordStateTextBox.ReadOnly = true;
            this.recordStateTextBox.Size = new System.Drawing.Size(300, 20);
            this.recordStateTextBox.TabIndex = 60;
            // 
            // recordFileTextBox
            // 
            this.recordFileTextBox.BackColor = System.Drawing.Color.White;
            this.recordFileTextBox.Location = new System.Drawing.Point(172, 34);
            this.recordFileTextBox.Name = "recordFileTextBox";
            this.recordFileTextBox.ReadOnly = true;
            this.recordFileTextBox.Size = new System.Drawing.Size(300, 20);
            this.recordFileTextBox.TabIndex = 59;
            // 
            // recordNameTextBox
            // 
            this.recordNameTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.recordNameTextBox.Location = new System.Drawing.Point(172, 8);
            this.recordNameTextBox.Name = "recordNameTextBox";
            this.recordNameTextBox.Size = new System.Drawing.Size(300, 20);
            this.recordNameTextBox.TabIndex = 58;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 312);
            this.Controls.Add(this.recordsPanel);
            this.Controls.Add(this.headerPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(500, 350);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 350);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Звуковой конвертер ";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.headerPanel.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.recordsPanel.ResumeLayout(false);
            this.recordsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.prevRecordPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.startRecordPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nextRecordPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stopRecordPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.playPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Releases the designer container only on an explicit Dispose; the player, recorder and
        /// timers are not part of it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Backing field for playerState; in this form it is written only through that property's
        /// setter.
        /// </summary>
        private PlayerState _playerState;
        private IContainer components;
        private Panel headerPanel;
        private Panel panel8;
        private Label headerLabel2;
        private Label headerLabel3;
        private Panel recordsPanel;
        private Label recordFileLabel;
        private PictureBox prevRecordPictureBox;
        private Button openFileRecordButton;
        private PictureBox startRecordPictureBox;
        private PictureBox nextRecordPictureBox;
        private PictureBox stopRecordPictureBox;
        private PictureBox playPictureBox;
        private Panel recordCanvasPanel;
        private Label recordDurationLabel;
        private Label recordNameLabel;
        private TextBox recordStateTextBox;
        private TextBox recordFileTextBox;
        private TextBox recordNameTextBox;
        private Button saveSndRecordButton;
    }
}
