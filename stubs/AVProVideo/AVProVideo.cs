// Stand-in for the AVPro Video plug-in: MediaPlayer reads the video file (path, file:// or http
// URL) in the background, takes its duration and picture size from it (TagLibSharp), and keeps a
// play position that advances while playing and stays at the end, where Play plays nothing, until
// a Seek. It decodes and shows no picture.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None, LoadFailed }

    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Error }
    }

    public interface IMediaControl
    {
        void Seek(float timeMs);
        void Play();
        void Pause();
        bool IsPlaying();
        float GetCurrentTimeMs();
    }
    public interface IMediaInfo { float GetDurationMs(); }
    public interface IMediaProducer { Texture GetTexture(); }

    public static class Helper
    {
        public static string GetTimeString(float totalSeconds)
        {
            int s = (int)totalSeconds;
            return (s / 60).ToString("00") + ":" + (s % 60).ToString("00");
        }
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo, IMediaProducer
    {
        /// <summary>
        /// AVPro Video's FileLocation also has folder-relative values such as
        /// RelativeToStreamingAssetsFolder; this stub has only AbsolutePathOrURL, so every caller
        /// must pass a full path or a URL.
        /// </summary>
        public enum FileLocation { AbsolutePathOrURL }
        static readonly HttpClient http = new HttpClient();

        public string m_VideoPath;
        MediaPlayerEvent events;
        public MediaPlayerEvent Events { get { return events ?? (events = new MediaPlayerEvent()); } }
        public IMediaControl Control { get { return this; } }
        public IMediaInfo Info { get { return this; } }
        public IMediaProducer TextureProducer { get { return this; } }

        Task<byte[]> loading;
        bool ready, playing, autoPlay;
        float timeMs, durationMs;
        Texture2D texture;

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            ready = playing = false; timeMs = durationMs = 0; texture = null;
            this.autoPlay = autoPlay;
            loading = Task.Run(() =>
            {
                if (path.StartsWith("http://") || path.StartsWith("https://")) return http.GetByteArrayAsync(path);
                return File.ReadAllBytesAsync(path.StartsWith("file://") ? path.Substring(7) : path);
            });
            return true;
        }

        void Update()
        {
            if (loading != null && loading.IsCompleted)
            {
                var task = loading;
                loading = null;
                var info = task.IsCompletedSuccessfully ? MediaInfo.Read(task.Result) : null;
                if (info == null || info.Item1 <= 0) { Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed); return; }
                durationMs = (float)(info.Item1 * 1000);
                texture = new Texture2D(Math.Max(1, info.Item2), Math.Max(1, info.Item3));
                ready = true;
                Events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                if (autoPlay) Play();
                return;
            }
            if (!ready || !playing) return;
            timeMs = Math.Min(durationMs, timeMs + Time.deltaTime * 1000);
            if (timeMs >= durationMs)
            {
                playing = false;
                Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            }
        }

        public void Play()
        {
            bool was = playing;
            playing = true;
            if (!was && ready) Events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
        }
        public void Pause() { playing = false; }
        public void Seek(float ms) { timeMs = Math.Max(0, ready ? Math.Min(ms, durationMs) : ms); }
        public bool IsPlaying() { return ready && playing; }
        public float GetCurrentTimeMs() { return timeMs; }
        public float GetDurationMs() { return durationMs; }
        public Texture GetTexture() { return texture; }
    }
}
