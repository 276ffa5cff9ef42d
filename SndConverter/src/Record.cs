namespace SndConverter
{
    /// <summary>
    /// A sound record: its name, the WAV file that holds it and its duration in seconds.
    /// </summary>
    public class Record
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public int Duration { get; set; }
    }
}
