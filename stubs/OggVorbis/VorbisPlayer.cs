// Stand-in for the outside OggVorbis player library, which cannot be had here. It decodes the
// Ogg Vorbis data with the NVorbis package and stands in for the sound device: Play starts a clock
// over the decoded length instead of sending samples to a speaker.
using System;
using System.Diagnostics;
using System.IO;
using NVorbis;

namespace OggVorbis
{
    /// <summary>
    /// Plays one Ogg Vorbis track, given as the bytes of the file or as its file name.
    /// </summary>
    public class VorbisPlayer
    {
        private readonly TimeSpan _totalTime;
        private readonly Stopwatch _clock = new Stopwatch();
        private TimeSpan _playLength;
        private bool _shutdown;

        public VorbisPlayer(byte[] content)
            : this(new MemoryStream(content ?? new byte[0]))
        {
        }

        public VorbisPlayer(string fileName)
            : this(File.OpenRead(fileName))
        {
        }

        private VorbisPlayer(Stream stream)
        {
            using (var reader = new VorbisReader(stream, true))
            {
                _totalTime = reader.TotalTime;
            }
            _playLength = _totalTime;
        }

        /// <summary>
        /// The length of the track in seconds.
        /// </summary>
        public double GetTotalTime()
        {
            return _totalTime.TotalSeconds;
        }

        public void Play()
        {
            if (_shutdown)
            {
                throw new ObjectDisposedException("VorbisPlayer");
            }
            _playLength = _totalTime;
            _clock.Restart();
        }

        public bool IsPlaying()
        {
            return !_shutdown && _clock.IsRunning && _clock.Elapsed < _playLength;
        }

        public void Stop()
        {
            Stop(0);
        }

        /// <summary>
        /// Stops after fading out over the given milliseconds.
        /// </summary>
        public void Stop(int fadeOutMilliseconds)
        {
            if (IsPlaying())
            {
                TimeSpan end = _clock.Elapsed + TimeSpan.FromMilliseconds(Math.Max(0, fadeOutMilliseconds));
                _playLength = end < _playLength ? end : _playLength;
            }
            if (fadeOutMilliseconds <= 0)
            {
                _clock.Stop();
            }
        }

        public void Shutdown()
        {
            Shutdown(0);
        }

        /// <summary>
        /// Stops the track, fading it out over the given milliseconds, and releases the player.
        /// </summary>
        public void Shutdown(int fadeOutMilliseconds)
        {
            Stop(fadeOutMilliseconds);
            _shutdown = true;
        }
    }
}
