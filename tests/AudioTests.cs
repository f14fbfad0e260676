/*
 * Checks the audio manager against a catalog whose private clip fields are filled by reflection
 * with silent clips made on the fly. Time passes through Frames, which steps the engine loop in 16
 * ms frames for a span of wall-clock time, so fades progress as they would in play. The first two
 * child sources carry the music crossfade, and the remaining sources serve as effect voices.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using DevilLink2.Presentation;
using UnityEngine;
using Xunit;

namespace DevilLink2.Tests
{
    public class AudioTests
    {
        /// <summary>
        /// Clip length in samples is rate times seconds; for example, 44100 * 2 = 88200 for a
        /// two-second mono effect.
        /// </summary>
        static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
        /// <summary>
        /// Each pass sleeps about one frame and then advances the engine by a fixed 0.016 s, so
        /// simulated time tracks the requested seconds only roughly.
        /// </summary>
        static void Frames(double seconds) { var end = DateTime.UtcNow.AddSeconds(seconds); while (DateTime.UtcNow < end) { Thread.Sleep(16); EngineLoop.RunFrame(0.016); } }

        [Fact]
        public void EffectsKeepTheVoiceLimitAndMusicCrossfades()
        {
            // The catalog's clip slots are filled as the serialized asset would fill them.
            var catalog = ScriptableObject.CreateInstance<AudioCatalog>();
            void Set(string field, object value) => typeof(AudioCatalog).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(catalog, value);
            AudioClip lobby = Clip("lobby", 30), gameplay = Clip("gameplay", 30);
            Set("lobby", lobby); Set("gameplay", gameplay);
            // One two-second clip per AudioCue value, in enum order, fills the effects array.
            Set("effects", Enum.GetValues(typeof(AudioCue)).Cast<AudioCue>().Select(c => Clip(c.ToString(), 2)).ToArray());
            var owner = new GameObject("AudioOwner");
            try
            {
                var audio = owner.AddComponent<AudioManager>();
                Assert.True(audio.Initialize(catalog));
                var sources = owner.GetComponentsInChildren<AudioSource>();
                AudioSource first = sources[0], second = sources[1];
                var voices = sources.Skip(2).ToArray();

                Assert.True(audio.SetMusic(MusicTrack.Lobby));
                Frames(0.8);
                Assert.Same(lobby, first.clip);
                Assert.True(first.isPlaying);
                Assert.Equal(AudioMixCalibration.DefaultMusic, first.volume, 2);
                Assert.True(audio.SetMusic(MusicTrack.Gameplay));
                Frames(0.2);
                // Mid-crossfade, both sources are audible and the incoming one has not yet reached
                // full music volume.
                Assert.True(first.volume > 0 && second.volume > 0 && second.volume < AudioMixCalibration.DefaultMusic);
                Frames(0.6);
                Assert.Same(gameplay, second.clip);
                Assert.False(first.isPlaying);
                Assert.Equal(0f, first.volume);

                Assert.True(audio.Play(AudioCue.Tile_Match));
                Assert.True(audio.Play(AudioCue.Coin_Reward));
                Assert.True(audio.Play(AudioCue.Item_Hint));
                // With three voices busy, the fourth and fifth requests are refused, including a
                // repeat of a cue that is already playing.
                Assert.False(audio.Play(AudioCue.Tile_Match));
                Assert.False(audio.Play(AudioCue.Tile_Select));
                Assert.Equal(3, voices.Count(v => v.isPlaying));
                // 0.62 + 0.42 + 0.48 is over the budget of 1, so every voice is scaled down.
                var match = voices.Single(v => v.isPlaying && v.clip.name == "Tile_Match");
                // A proportional fit to the budget gives 1 / 1.52 ≈ 0.66, which sits under the 0.7
                // bound checked here.
                Assert.True(match.volume < AudioMixCalibration.DefaultSfx * AudioMixCalibration.Gain(AudioCue.Tile_Match) * 0.7f);
                audio.SetSfxEnabled(false);
                Assert.Equal(0, voices.Count(v => v.isPlaying));
            }
            finally { UnityEngine.Object.DestroyImmediate(owner); }
        }
    }
}
