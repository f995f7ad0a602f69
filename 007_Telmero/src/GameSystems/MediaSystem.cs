/*
 * Plays background music and triggered sounds as Ogg Vorbis streams through one shared player. The
 * playlist combines .ogg files from the media folder with Music entities from the repository.
 * After each track a one-shot timer calls WaitStream, which stops that track and starts another
 * random item, so playback continues until no items exist or music is disabled. Play commands are
 * handed to the thread pool, so PlayStream runs on pool threads and on timer callbacks, and all of
 * them share the static player, timer and current track name. InitMusicList and InitMediaFolder
 * must fill the lists before StartPlaylist has anything to choose from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OggVorbis;
using ContentModel;
using Telmero.Common.Commands;
using System.Threading;
using Telmero.Storage;
using System.Linq;
using Common;

namespace Telmero.GameSystems
{
	/// <summary>
	/// MediaSystem
	/// </summary>
	public class MediaSystem
	{
		static MediaSystem()
		{
			// The disabled flag starts as the inverse of the stored MusicEnable setting, and the
			// Disable setter writes changes back to that setting.
			_disable = !global::Common.SystemVariables.AppConfiguration.MusicEnable;
		}
        #region Play lists
        /// <summary>
        /// Both values are in milliseconds: the length of the fade-out, and how much of a track's
        /// end is cut off before fading.
        /// </summary>
        private static int FadeOutDuration = 4000;
		private static int TailDelta = 8000;

        private static List<AudioStream> _staticPlaylist = new List<AudioStream>();
		private static List<AudioStream> _playlist = new List<AudioStream>();

		public static void InitMusicList()
		{
            _playlist.Clear();
            // Replaces the content playlist with one entity stream per Music entity in the
            // repository.
            _playlist.AddRange(Repository.GetList(typeof(Music), (FilterCollectionDelegate)null)
                                                   .Select(p => CreateAudioStream(p))
                                                   .ToList());
		}

        public static void InitMediaFolder()
        {
            _staticPlaylist.Clear();

            RepositoryCache.GameEnvironment environment = new RepositoryCache.GameEnvironment();
            string dirName = environment.MediaDataLocation;

            // A missing media folder leaves the static playlist empty.
            if (Directory.Exists(dirName))
            {
                var files = Directory.GetFiles(dirName, "*.ogg")
                                     .Select(p => CreateAudioStream(p));

                if (files.Count() > 0)
                    _staticPlaylist.AddRange(files);
            }
        }

        private static AudioStream CreateAudioStream(PersistEntity entity)
        {
            return new EntityAudioStream(entity);
        }

        private static AudioStream CreateAudioStream(string filename)
        {
            return new FileAudioStream(filename);
        }
        #endregion

        #region Player
        private static OggVorbis.VorbisPlayer _audioContext;
        private static Timer _audioContextTimer;

		private static bool _doFadeOut = false;

		private static string _currentAudioStreamName = string.Empty;

		private static bool _disable = false;
        public static bool Disable
		{
			get { return _disable; }
			set
			{
				_disable = value;
				global::Common.SystemVariables.AppConfiguration.MusicEnable = !_disable;
			}
		}

        public static void StartPlaylist()
		{
			StopCurrentContext();
            if (!_disable)
            {
                PlayStream(GetPlayListItem(), int.MaxValue);
            }
		}

        public static void StopPlayList(bool useFadeOut)
        {
            // Stops the current stream, either at once or with the fade, then starts a new random
            // item when music is enabled.
            StopCurrentContext(useFadeOut ? FadeOutDuration : 0);
            if (!_disable)
            {
                PlayStream(GetPlayListItem(), int.MaxValue);
            }
        }

        public static void ClearContentPlayList()
        {
            _playlist.Clear();
        }

		private static void PlayStream(AudioStream audioStream, int duration)
		{
            if (_audioContextTimer == null)
            {
				_audioContextTimer = new Timer(WaitStream);
            }
            // The timer is disarmed first so a pending end-of-track callback cannot fire while the
            // stream is switched; a null stream leaves it disarmed and nothing plays.
            _audioContextTimer.Change(Timeout.Infinite, 0);
            if (audioStream != null)
            {
                StopCurrentContext();


                // The name is kept so GetPlayListItem can avoid choosing the same stream next.
                _currentAudioStreamName = audioStream.Name;

                if (audioStream is EntityAudioStream)
                {
                    EntityAudioStream entityAudioStream = (EntityAudioStream)audioStream;
                    _audioContext = new VorbisPlayer(entityAudioStream.GetBitStream());
                }
                else
                {
                    FileAudioStream fileAudioStream = (FileAudioStream)audioStream;
                    _audioContext = new VorbisPlayer(fileAudioStream.GetMediaFilename());
                }

                _doFadeOut = false;
                // The player's total time is multiplied by 1000 and used as the timer's
                // millisecond due time. With the playlist duration int.MaxValue, a track longer
                // than 12000 is cut short by 8000 and faded: 200000 becomes 192000, with a 4000 ms
                // fade. An explicit duration of 5000 on that track gives 5000 with no fade; zero,
                // or a value past the track end, keeps the full length.
                long totalTime = ((long)_audioContext.GetTotalTime()) * 1000;
                if (duration == int.MaxValue)
                {
                    if (totalTime > TailDelta + FadeOutDuration)
                    {
                        totalTime -= TailDelta;
                        _doFadeOut = true;
                    }
                }
                else if (duration > 0 && duration < totalTime)
                {
                    totalTime = duration;
                }

                _audioContext.Play();
                // A period of 0 makes the timer fire once, at the planned end of this stream.
                _audioContextTimer.Change(totalTime, 0);
            }
        }

		public static void Shutdown()
		{
			if (_audioContext != null)
			{
				ExceptionManager.Log("_audioContext is shutdowning...");
				_audioContext.Shutdown();
				ExceptionManager.Log("_audioContext shutdowned");
				_audioContext = null;
			}
		}

        private static void WaitStream(object state)
        {
            if (_audioContext != null)
            {
                // Only a stream that is still playing is stopped, with a fade when PlayStream
                // planned one; the player is shut down either way before the next item starts.
                if (_audioContext.IsPlaying())
                {
                    if (_doFadeOut)
                    {
                        _audioContext.Stop(FadeOutDuration);
                    }
                    else
                    {
                        _audioContext.Stop();
                    }
                }
                _audioContext.Shutdown();
                _audioContext = null;
            }
            if (!_disable)
            {
                PlayStream(GetPlayListItem(), int.MaxValue);
            }
        }

        private static void StopCurrentContext()
        {
            StopCurrentContext(FadeOutDuration);
        }

        private static void StopCurrentContext(int fadeOutDuration)
        {
            if (_audioContext != null)
            {
                _audioContext.Shutdown(fadeOutDuration);
                _audioContext = null;
            }
        }
        #endregion

        #region Commands
        public static void ProcessCommand(ICommand command)
        {
            switch (command.CommandKey)
            {
                case CommandEnum.PLAY_MUSIC:
                    // Playback is set up on a pool thread, so the caller does not wait for the
                    // stream to load; other command keys are ignored.
                    ThreadPool.QueueUserWorkItem(PlayMusic, command);
                    break;
                case CommandEnum.PLAY_SOUND:
                    ThreadPool.QueueUserWorkItem(PlaySound, command);
                    break;
            }
        }

        private static void PlaySound(object state)
        {
            int duration = int.MaxValue;
            // Both sounds and music are read from the "Music" parameter; a missing command, a
            // missing parameter or an entity of the wrong type ends here without playing.
            Sound sound = GetMediaData(state as ICommand, ref duration) as Sound;

            if (sound == null)
            {
                return;
            }

            if (!_disable)
            {
                PlayStream(new EntityAudioStream(sound), duration);
            }
        }

        private static void PlayMusic(object state)
        {
            int duration = int.MaxValue;
            Music music = GetMediaData(state as ICommand, ref duration) as Music;

            if (music == null)
            {
                return;
            }

            if (!_disable)
            {
                PlayStream(new EntityAudioStream(music), duration);
            }
        }

        private static PersistEntity GetMediaData(ICommand command, ref int duration)
        {
            if (command == null)
            {
                return null;
            }

            CommandParam param = command.Param as CommandParam;
            if (param == null)
            {
                return null;
            }

            // Only a positive MusicDuration overrides the default int.MaxValue, which PlayStream
            // treats as playing the whole track with a trimmed tail and fade.
            if (param.ContainValue("MusicDuration"))
            {
                int paramDuration = param.GetIntValue("MusicDuration");
                if (paramDuration > 0)
                {
                    duration = paramDuration;
                }
            }

            return param.GetValue("Music") as PersistEntity;
        }
        #endregion

        private static AudioStream GetPlayListItem()
        {
            List<AudioStream> list = new List<AudioStream>();
            list.AddRange(_staticPlaylist);
            list.AddRange(_playlist);

            //remove currently playing item
            list.RemoveAll(astream => astream.Name == _currentAudioStreamName);

            if (list.Count == 0)
            {
                list.AddRange(_staticPlaylist);
                list.AddRange(_playlist);
            }

            //get random item
            if (list.Count == 0)
            {
                return null;
            }
            return list[RandomGenerator.Next(0, list.Count)];
        }
    }
}
