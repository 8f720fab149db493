// Stand-in for Plugin.AudioRecorder. The microphone "hears" the WAV file named by MILEVAN_MICROPHONE
// (its PCM samples and format), else 1 s of silence (16-bit mono 44100 Hz). A recording lasts until
// StopRecording, or TotalAudioTimeout when StopRecordingAfterTimeout; it is then saved as a WAV
// file (44-byte header + samples) in the temp dir. While one records, Listening is true: the app
// waits for the user to stop it. The player shows "audio played: <path> (<n> bytes)".
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Plugin.AudioRecorder
{
    public class AudioStreamDetails
    {
        public int ChannelCount { get; set; }
        public int SampleRate { get; set; }
        public int BitsPerSample { get; set; }
    }

    public static class AudioFunctions
    {
        // Writes a 44-byte PCM RIFF/WAVE header at the stream's position. audioLength -1: the audio
        // is what follows the header's 44 bytes in the stream.
        public static void WriteWavHeader(Stream stream, int channelCount, int sampleRate, int bitsPerSample, int audioLength = -1)
        {
            if (audioLength < 0)
                audioLength = (int)Math.Max(0, stream.Length - stream.Position - 44);
            int blockAlign = channelCount * bitsPerSample / 8;
            using (var w = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(36 + audioLength);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)channelCount);
                w.Write(sampleRate);
                w.Write(sampleRate * blockAlign);
                w.Write((short)blockAlign);
                w.Write((short)bitsPerSample);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(audioLength);
            }
        }
    }

    public class AudioRecorderService
    {
        readonly object gate = new object();
        static int listening;
        TaskCompletionSource<string> recording;
        byte[] samples;
        string filePath;

        public bool StopRecordingAfterTimeout { get; set; }
        public TimeSpan AudioSilenceTimeout { get; set; }
        public TimeSpan TotalAudioTimeout { get; set; }
        /// <summary>
        /// StopRecordingOnSilence and AudioSilenceTimeout are only stored here, so silence never
        /// ends a recording; the plugin stops recording on silence when StopRecordingOnSilence is
        /// set.
        /// </summary>
        public bool StopRecordingOnSilence { get; set; }
        public bool IsRecording { get; private set; }
        public AudioStreamDetails AudioStreamDetails { get; private set; }
        public static bool Listening => System.Threading.Volatile.Read(ref listening) > 0;

        public Task<Task<string>> StartRecording()
        {
            lock (gate)
            {
                if (!IsRecording)
                {
                    AudioStreamDetails = Listen(out samples);
                    recording = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                    IsRecording = true;
                    System.Threading.Interlocked.Increment(ref listening);
                    var started = recording;
                    if (StopRecordingAfterTimeout)
                        Task.Delay(TotalAudioTimeout).ContinueWith(_ => Finish(started));
                }
                return Task.FromResult(recording.Task);
            }
        }

        public Task StopRecording(bool continueProcessing = true)
        {
            Finish(recording);
            return Task.CompletedTask;
        }

        public string GetAudioFilePath() => filePath;

        public Stream GetAudioFileStream() => filePath == null ? null : File.OpenRead(filePath);

        void Finish(TaskCompletionSource<string> which)
        {
            lock (gate)
            {
                if (which == null || which != recording || !IsRecording)
                    return;
                string path = Path.Combine(Path.GetTempPath(), "MILEVAN-recording-" + Guid.NewGuid().ToString("N") + ".wav");
                using (var file = File.Create(path))
                {
                    AudioFunctions.WriteWavHeader(file, AudioStreamDetails.ChannelCount, AudioStreamDetails.SampleRate, AudioStreamDetails.BitsPerSample, samples.Length);
                    file.Write(samples, 0, samples.Length);
                }
                filePath = path;
                IsRecording = false;
                System.Threading.Interlocked.Decrement(ref listening);
            }
            which.TrySetResult(filePath);
        }

        static AudioStreamDetails Listen(out byte[] pcm)
        {
            string source = Environment.GetEnvironmentVariable("MILEVAN_MICROPHONE");
            var details = new AudioStreamDetails { ChannelCount = 1, SampleRate = 44100, BitsPerSample = 16 };
            pcm = new byte[44100 * 2];
            if (string.IsNullOrEmpty(source))
                return details;
            byte[] wav = File.ReadAllBytes(source);
            pcm = new byte[0];
            for (int at = 12; at + 8 <= wav.Length;)
            {
                string id = Encoding.ASCII.GetString(wav, at, 4);
                int size = BitConverter.ToInt32(wav, at + 4);
                if (id == "fmt ")
                {
                    details.ChannelCount = BitConverter.ToInt16(wav, at + 10);
                    details.SampleRate = BitConverter.ToInt32(wav, at + 12);
                    details.BitsPerSample = BitConverter.ToInt16(wav, at + 22);
                }
                else if (id == "data")
                {
                    pcm = new byte[Math.Min((uint)size, (uint)(wav.Length - at - 8))];
                    Array.Copy(wav, at + 8, pcm, 0, pcm.Length);
                    break;
                }
                at += 8 + size + (size & 1);
            }
            return details;
        }
    }

    public class AudioPlayer
    {
        public event EventHandler FinishedPlaying;

        public void Play(string pathToAudioFile)
        {
            Stubs.Screen.Show("audio played: " + pathToAudioFile + " (" + new FileInfo(pathToAudioFile).Length + " bytes)");
            Device.BeginInvokeOnMainThread(() => FinishedPlaying?.Invoke(this, EventArgs.Empty));
        }
    }
}
