// Stand-in for Unity's audio and web requests (UnityEngine, UnityEngine.Networking). It makes no sound:
// a source keeps what a listener would hear (the clip, its time and volume), and a request reads the
// .ogg file, taking the clip's length from NVorbis.
using System;
using System.IO;

namespace UnityEngine
{
    public enum AudioType { OGGVORBIS }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float time, volume = 1, pitch = 1;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip;
        public void Stop() { isPlaying = false; time = 0; }

        // The time runs with the frames; the source stops at its clip's end (no clip here loops).
        internal void Advance(float seconds)
        {
            if (!isPlaying) return;
            if (!clip) { Stop(); return; }
            time += seconds * pitch;
            if (time >= clip.length) Stop();
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler { }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        internal AudioClip clip;
        public bool streamAudio { get; set; }
        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).clip;
    }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, DataProcessingError }

        readonly string uri;
        internal UnityWebRequest(string uri, DownloadHandler downloadHandler) { this.uri = uri; this.downloadHandler = downloadHandler; }
        public DownloadHandler downloadHandler { get; }
        public bool isDone { get; private set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public void SendWebRequest()
        {
            string path = new Uri(uri).LocalPath;
            try
            {
                using (var reader = new NVorbis.VorbisReader(path))
                    ((DownloadHandlerAudioClip)downloadHandler).clip = new AudioClip { name = Path.GetFileNameWithoutExtension(path), length = (float)reader.TotalTime.TotalSeconds };
                result = Result.Success;
            }
            catch (Exception e)
            {
                result = e is IOException ? Result.ConnectionError : Result.DataProcessingError;
                error = e.Message;
            }
            isDone = true;
        }

        public void Abort() { }
        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, new DownloadHandlerAudioClip());
    }
}
