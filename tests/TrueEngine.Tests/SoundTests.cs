using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AdvanceMath;
using TE;
using Xunit;

namespace TrueEngine.Tests
{
    /// <summary>
    /// A data folder with short silent WAV files and their settings, loaded once through
    /// SoundManager (its file list is static, so every sound test shares one load).
    /// </summary>
    internal static class SoundTestData
    {
        private static string audioPath;
        public static readonly List<float> LoadProgress = new List<float>();

        public static string AudioPath
        {
            get
            {
                EnsureLoaded();
                return audioPath;
            }
        }

        public static void WriteWav(string file, float seconds)
        {
            const int rate = 8000;
            int dataBytes = (int)(rate * seconds) * 2;
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write("RIFF".ToCharArray());
                w.Write(36 + dataBytes);
                w.Write("WAVEfmt ".ToCharArray());
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(rate);
                w.Write(rate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write("data".ToCharArray());
                w.Write(dataBytes);
                w.Write(new byte[dataBytes]);
            }
        }

        private static void WriteSettings(string file, params string[] lines)
        {
            File.WriteAllLines(file, new[] { "[SoundSettings]" }.Concat(lines));
        }

        public static void EnsureLoaded()
        {
            if (audioPath != null)
                return;
            string root = Path.Combine(Path.GetTempPath(), "te-sound-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            FileHandling.PathGame = root;
            string audio = FileHandling.PathAudio;
            Directory.CreateDirectory(audio + "Sfx");
            Directory.CreateDirectory(audio + "Music");
            Directory.CreateDirectory(FileHandling.PathAudioMoods);
            WriteSettings(audio + "Default.ini", "soundPlayerGroupDefault=Effect", "is3DDefault=false", "isStreamed=false");
            WriteWav(audio + "Sfx/beep.wav", 0.2f);
            WriteWav(audio + "Sfx/beep2.wav", 0.2f);
            WriteWav(audio + "Sfx/loop.wav", 0.2f);
            WriteSettings(audio + "Sfx/loop.ini", "isLoopingDefault=true", "priorityDefault=7", "soundPlayerGroupDefault=Atmosphere", "is3DDefault=false", "isStreamed=false");
            File.WriteAllLines(audio + "Sfx/loop.startpoints", new[] { "0.5", "1.25" });
            WriteSettings(audio + "Music/Default.ini", "isLoopingDefault=true", "soundPlayerGroupDefault=Music", "is3DDefault=false", "isStreamed=true");
            WriteWav(audio + "Music/music.wav", 0.5f);
            WriteWav(audio + "Music/music2.wav", 0.5f);

            if (SceneManager.CurrentScene == null)
                SceneManager.CurrentScene = new Scene(new CullingSystemBruteForce());
            typeof(SoundManager).GetMethod("Init", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            MethodInfo load = typeof(SoundManager).GetMethod("LoadAssets", BindingFlags.Static | BindingFlags.NonPublic);
            float progress = 0;
            for (int i = 0; i < 100 && progress < 1f; i++)
            {
                progress = (float)load.Invoke(null, null);
                LoadProgress.Add(progress);
            }
            audioPath = audio;
        }

        /// <summary>
        /// Removes every player, so that each test starts with none.
        /// </summary>
        public static void RemoveAllPlayers()
        {
            SoundManager.Core.RemoveStreamedSoundPlayers(false);
            SoundManager.RemoveNonStreamedSoundPlayers(true, true, true, true);
            foreach (ISoundPlayer p in SoundManager.Core.SoundPlayers.ToList())
                p.Remove();
            SoundManager.Core.Update(0, 0);
        }
    }

    [Collection("Files")]
    public class SoundTests
    {
        public SoundTests()
        {
            SoundTestData.EnsureLoaded();
            SoundTestData.RemoveAllPlayers();
        }

        [Fact]
        public void LoadedSoundFinishesAtItsLengthWhileALoopingOneKeepsPlaying()
        {
            Assert.Equal(1f, SoundTestData.LoadProgress.Last());
            Assert.True(SoundTestData.LoadProgress.Count >= 5);
            ISound beep = SoundManager.Get("beep");
            Assert.Equal(0.2f, beep.LengthInSeconds, 3);

            bool finished = false;
            ISoundPlayer player = SoundManager.PlaySound(beep);
            ISoundPlayer looping = SoundManager.PlaySound(SoundManager.Get("loop"));
            player.OnFinishedPlaying += () => finished = true;
            Stopwatch watch = Stopwatch.StartNew();
            while (!finished && watch.Elapsed.TotalSeconds < 5)
            {
                SoundManager.Core.Update(0.01f, 0.01f);
                Thread.Sleep(10);
            }

            Assert.True(finished);
            Assert.InRange(watch.Elapsed.TotalSeconds, 0.19, 2.0);
            Assert.True(player.IsRemoved);
            Assert.False(looping.IsRemoved);
            Assert.Contains(looping, SoundManager.Core.SoundPlayers);
        }

        [Fact]
        public void SettingsComeFromTheSoundsOwnFileElseTheNearestDefaultFile()
        {
            string audio = SoundTestData.AudioPath;
            Assert.Equal(audio + "Default.ini", SoundPlayConfig.FindSettingFile(audio + "Sfx/beep.wav"));
            Assert.Equal(audio + "Sfx/loop.ini", SoundPlayConfig.FindSettingFile(audio + "Sfx/loop.wav"));

            SoundLoadConfig load;
            SoundPlayConfig loop = SoundPlayConfig.LoadFrom(audio + "Sfx/loop.wav", out load);
            Assert.True(loop.IsLooping);
            Assert.Equal((byte)7, loop.Priority);
            Assert.Equal(SoundPlayerGroup.Atmosphere, loop.SoundPlayerGroup);
            Assert.Equal(new[] { 0.5f, 1.25f }, loop.StartingPoints);
            Assert.False(load.IsStreamed);

            SoundPlayConfig music = SoundPlayConfig.LoadFrom(audio + "Music/music.wav", out load);
            Assert.True(load.IsStreamed);
            Assert.Equal(SoundPlayerGroup.Music, music.SoundPlayerGroup);
            Assert.Null(music.StartingPoints);
        }

        [Fact]
        public void FadesKeepTheirRateFromAPartlyFadedLevelAndAFadeOutRemoves()
        {
            ISoundPlayer player = SoundManager.Core.Play(SoundManager.Get("loop"), new Vector3D(), 1f, true);
            player.FadeIn(1f);
            for (int i = 0; i < 3; i++)
                SoundManager.Core.Update(0.25f, 0.25f);
            Assert.Equal(FadeState.FadingIn, player.FadeState);
            Assert.Equal(0.5f, player.Fade, 3);

            // Half faded in: fading out over 1 s takes only the remaining half.
            player.FadeOutAndRemove(1f);
            SoundManager.Core.Update(0.25f, 0.25f);
            SoundManager.Core.Update(0.25f, 0.25f);
            Assert.False(player.IsRemoved);
            SoundManager.Core.Update(0.25f, 0.25f);
            Assert.True(player.IsRemoved);
            SoundManager.Core.Update(0.25f, 0.25f);
            Assert.DoesNotContain(player, SoundManager.Core.SoundPlayers);
        }

        [Fact]
        public void ANewStreamFadesOutTheOthersOnItsChannelUnlessTheyAreKept()
        {
            ISound music = SoundManager.Get("music");
            ISound music2 = SoundManager.Get("music2");
            bool already;
            ISoundPlayer first = SoundManager.PlayStream(music, SoundStreamChannel.Music0, 1f, 1f, false, out already);
            Assert.False(already);
            Assert.Same(first, SoundManager.PlayStream(music, SoundStreamChannel.Music0, 1f, 1f, false, out already));
            Assert.True(already);
            Assert.Same(first, SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Music0));

            first.NotFadedByOtherStreamPlayers = true;
            ISoundPlayer second = SoundManager.PlayStream(music2, SoundStreamChannel.Music0, 1f, 1f, false, out already);
            Assert.Equal(FadeState.FadingIn, first.FadeState);
            SoundManager.PlayStream(music2, SoundStreamChannel.Music0, 1f, 1f, true, out already);
            Assert.Equal(FadeState.FadingOut, first.FadeState);
            Assert.Same(second, SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Music0));
            Assert.Null(SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Music1));
            Assert.Equal(new[] { music2, music2, music, music }, SoundManager.Core.LastPlayedStreams(SoundStreamChannel.Music0).Reverse().Take(4));

            // A stream played directly sits in the ambient and the first music channel; removing it leaves neither.
            ISoundPlayer direct = SoundManager.Core.Play(music, new Vector3D(), 1f);
            direct.Remove();
            SoundManager.Core.Update(0, 0);
            Assert.DoesNotContain(direct, SoundManager.Core.GetStreams(SoundStreamChannel.Music0));
        }

        [Fact]
        public void ARandomPickAvoidsThePreviousSoundWhenThereIsAnother()
        {
            ISound beep = SoundManager.Get("beep");
            ISound beep2 = SoundManager.Get("beep2");
            for (int i = 0; i < 20; i++)
                Assert.Same(beep2, SoundManager.PlaySound(new[] { beep, beep2 }, beep, new Vector3D(), 0, 0).Sound);
            Assert.Same(beep, SoundManager.PlaySound(new[] { beep }, beep, new Vector3D(), 0, 0).Sound);
            Assert.Null(SoundManager.PlaySound(new[] { SoundManager.Get("music") }, null, new Vector3D(), 0, 0));
            Assert.Null(SoundManager.PlaySound(new ISound[0], beep, new Vector3D(), 0, 0));
        }

        [Fact]
        public void GroupVolumesFollowTheProfileAndGameAudioPausesAndResumes()
        {
            Profile profile = new Profile("sound-test.profile");
            profile.AudioMusicVolume = 0.5f;
            profile.AudioEffectVolume = 0.3f;
            profile.AudioAtmosphereVolume = 0.8f;
            SoundManager.InterpolateAudioGroupVolumesTowardsValuesInProfile(profile, 1f, 1f);
            ISoundCore core = SoundManager.Core;
            Assert.Equal(0.5f, core.GetGroupVolume(SoundPlayerGroup.Music));
            Assert.Equal(0.8f, core.GetGroupVolume(SoundPlayerGroup.Atmosphere));
            foreach (SoundPlayerGroup g in new[] { SoundPlayerGroup.Effect, SoundPlayerGroup.Voice, SoundPlayerGroup.Gui, SoundPlayerGroup.Other2, SoundPlayerGroup.EffectDontFadeOnRoomChangeOrVacuum })
                Assert.Equal(0.3f, core.GetGroupVolume(g));

            InterpolatorManager interpolators = SceneManager.CurrentScene.InterpolatorManager;
            SoundManager.FadeoutAndPauseGameAudio(0.5f);
            for (int i = 0; i < 3; i++)
                interpolators.Update(0.25f, 0.25f);
            Assert.False(core.GetGroupIsPlaying(SoundPlayerGroup.Effect));
            Assert.False(core.GetGroupIsPlaying(SoundPlayerGroup.Music));
            Assert.True(core.GetGroupIsPlaying(SoundPlayerGroup.Gui));
            Assert.Equal(0f, core.GetGroupVolume(SoundPlayerGroup.Voice));
            Assert.Equal(0.8f, core.GetGroupVolume(SoundPlayerGroup.Atmosphere));

            typeof(ProfileManager).GetField("currentProfile", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, profile);
            SoundManager.UnPauseAndFadeinGameAudio(0.5f);
            Assert.True(core.GetGroupIsPlaying(SoundPlayerGroup.Effect));
            for (int i = 0; i < 3; i++)
                interpolators.Update(0.25f, 0.25f);
            Assert.Equal(0.5f, core.GetGroupVolume(SoundPlayerGroup.Music), 3);
            Assert.Equal(0.3f, core.GetGroupVolume(SoundPlayerGroup.Voice), 3);
        }

        [Fact]
        public void AMoodsFadesAreLookedUpByThePreviousMoodThenStarThenTheDefault()
        {
            var exact = new MusicManagerMusicMoodTrackGlobalConfig { PrevTrackAndMoodName = "cave.calm", FadeInTime = 1 };
            var none = new MusicManagerMusicMoodTrackGlobalConfig { PrevTrackAndMoodName = "none", FadeInTime = 2 };
            var star = new MusicManagerMusicMoodTrackGlobalConfig { PrevTrackAndMoodName = "*", FadeInTime = 3 };
            var data = new MusicManagerMusicMoodData { TrackGlobalConfig = new[] { exact, none, star } };
            Assert.Same(exact, data.GetTrackGlobalConfigByName("cave.calm"));
            Assert.Same(none, data.GetTrackGlobalConfigByName(null));
            Assert.Same(star, data.GetTrackGlobalConfigByName("sea.storm"));

            data.TrackGlobalConfig = new[] { exact };
            Assert.Same(MusicManagerMusicMoodTrackGlobalConfig.Default, data.GetTrackGlobalConfigByName(null));
        }
    }
}
