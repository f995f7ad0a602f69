using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using OggVorbis;
using RepositoryCache;
using Storage.Publish;
using Telmero.GameSystems;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The start (MainWindow.Window_Loaded) and the leave (MainWindow.Process on a confirmed
    /// ShowExitConfirmation) without their WPF: the publish info read for the version line, the
    /// selection trees, and the music that MediaSystem plays and shuts down. What MediaSystem
    /// chose is read from its private fields: the name of its track and the player it holds.
    /// </summary>
    public class StartAndExitTests
    {
        private static T Field<T>(string name)
        {
            return (T)typeof(MediaSystem).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        private static VorbisPlayer Player
        {
            get { return Field<VorbisPlayer>("_audioContext"); }
        }

        private static string Track
        {
            get { return Field<string>("_currentAudioStreamName"); }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(10))
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// What Window_Loaded does: StartPlaylist on a pool thread, the selection trees, and the
        /// publish info of the content beside the executable. The media system is first put back
        /// as a fresh start has it: nothing playing and no content music from an earlier game.
        /// </summary>
        private static PublishInfo WindowLoaded()
        {
            // A game started by an earlier test loads its music on a pool thread; that is let
            // finish first, so it cannot add the content's music after the reset.
            if (Telmero.Storage.Repository.Game != null)
            {
                Assert.True(WaitFor(() => Field<List<AudioStream>>("_playlist").Count > 0));
            }
            MediaSystem.Shutdown();
            MediaSystem.ClearContentPlayList();
            MediaSystem.Disable = false;
            MediaSystem.InitMediaFolder();
            MediaSystem.StartPlaylist();
            Assert.NotNull(Storage.SelectionTreeProvider.Instance);
            var environment = new GameEnvironment();
            return GameCache.GetFilePublishInfo(Path.Combine(environment.OfficialContentLocation, BasePublicator.InfoFileName));
        }

        [Fact]
        public void StartReadsTheContentAndPlaysItsMusic()
        {
            PublishInfo publish = WindowLoaded();
            Assert.Equal("Telmero", publish.Info.Name);
            Assert.Equal(new Version(1, 0, 0, 0), publish.Version);

            // Before any game only the content's Media folder is in the playlist.
            string mediaTrack = Path.Combine(new GameEnvironment().MediaDataLocation, "Silence.ogg");
            Assert.Equal(mediaTrack, Track);
            Assert.NotNull(Player);

            // A new game adds the content's Music entities (InitMusicList) and starts the playlist
            // again, which moves on from the current track to the content's one.
            NewGame.Create();
            Assert.True(WaitFor(() => Track == "Silence" && Player != null));
            List<AudioStream> playlist = Field<List<AudioStream>>("_playlist");
            Assert.Contains(playlist, p => p.Name == "Silence");
        }

        [Fact]
        public void NoTrackPlaysAfterTheExitPath()
        {
            WindowLoaded();
            Assert.NotNull(Player);

            // The confirmed exit: MediaSystem.Shutdown before the window closes.
            MediaSystem.Shutdown();

            Assert.Null(Player);
        }
    }
}
