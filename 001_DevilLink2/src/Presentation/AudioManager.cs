/*
 * AudioManager keeps one live instance that owns an IAudioOutput backend and an AudioCatalog of
 * clips. SetMusic and Play do nothing and return false until Ensure or Initialize has set that
 * backend. A music request looks up its clip and hands it to output.SwitchMusic. An effect request
 * can first be deduplicated by an operation key, then its clip is looked up. The clip goes either
 * to a calibrated backend with a per-cue gain from AudioMixCalibration or to the plain PlayEffect
 * path. UnityAudioOutput, the default backend, crossfades two looped music sources through
 * AudioCrossfade and admits effects through AudioVoicePolicy. AudioManager.Update calls its Tick
 * every frame to expire voices, restore the ducking scale and advance the fade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DevilLink2.Presentation
{
    /// <summary>Replaceable clip slots; empty entries deliberately remain silent until production audio is supplied.</summary>
    public sealed class AudioCatalog : ScriptableObject
    {
        [SerializeField] AudioClip lobby = null;
        [SerializeField] AudioClip gameplay = null;
        [SerializeField] AudioClip[] effects = null;

        /// <summary>
        /// Any track other than Lobby or Gameplay, MusicTrack.None included, gets a null clip.
        /// </summary>
        public AudioClip Music(MusicTrack track) { return track == MusicTrack.Lobby ? lobby : track == MusicTrack.Gameplay ? gameplay : null; }
        /// <summary>
        /// The cue's integer value is the array index, so the effects array must be ordered like
        /// AudioCue. A null array or an out-of-range cue yields null, which Play treats as a silent
        /// slot.
        /// </summary>
        public AudioClip Effect(AudioCue cue) { return effects != null && (int)cue >= 0 && (int)cue < effects.Length ? effects[(int)cue] : null; }
    }

    /// <summary>Single root audio owner: an uninitialised replaceable backend exposes cues silently.</summary>
    [DisallowMultipleComponent]
    public sealed class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Awake or Initialize sets this, and Shutdown clears it only when it still points to the
        /// instance being shut down.
        /// </summary>
        public static AudioManager Instance { get; private set; }
        public bool MusicEnabled { get; private set; } = true;
        public bool SfxEnabled { get; private set; } = true;
        public float MusicVolume { get; private set; } = AudioMixCalibration.DefaultMusic;
        public float SfxVolume { get; private set; } = AudioMixCalibration.DefaultSfx;
        public MusicTrack CurrentMusic { get; private set; }
        public bool IsInitialized { get { return output != null; } }

        IAudioOutput output;
        AudioCatalog catalog;
        /// <summary>
        /// These hold "cue:key" strings already played. The queue keeps insertion order so the
        /// oldest key can be forgotten once more than 512 are stored.
        /// </summary>
        readonly HashSet<string> played = new HashSet<string>();
        readonly Queue<string> history = new Queue<string>();

        /// <summary>
        /// When an instance already exists, it is returned (initialised first if it has no backend)
        /// and owner is ignored. Otherwise the component on owner is reused or added, then
        /// initialised with the catalog loaded from Resources.
        /// </summary>
        public static AudioManager Ensure(GameObject owner)
        {
            if (Instance)
            {
                if (!Instance.IsInitialized) Instance.Initialize(Resources.Load<AudioCatalog>("DevilLink2AudioCatalog"));
                return Instance;
            }
            AudioManager audio = owner.GetComponent<AudioManager>();
            if (!audio) audio = owner.AddComponent<AudioManager>();
            audio.Initialize(Resources.Load<AudioCatalog>("DevilLink2AudioCatalog"));
            return audio;
        }

        void Awake()
        {
            // A second manager disables and destroys itself. Its OnDestroy then runs Shutdown with
            // no backend, and Instance stays on the first manager because Shutdown only clears it
            // for itself.
            if (Instance && Instance != this) { enabled = false; Destroy(this); return; }
            Instance = this;
        }

        /// <summary>
        /// Returns false when another instance is live. Once a backend exists, later calls return
        /// true and change nothing. A null backend means a UnityAudioOutput that only starts
        /// sources in play mode.
        /// </summary>
        public bool Initialize(AudioCatalog assets, IAudioOutput backend = null)
        {
            if (Instance && Instance != this) return false;
            Instance = this;
            if (output != null) return true; // Never overwrite the catalog of an initialized live runtime.
            catalog = assets;
            output = backend ?? new UnityAudioOutput(transform, Application.isPlaying);
            // Pushes the stored settings (defaults 0.3 music, 0.5 effects) into the new backend.
            ApplyVolumes();
            return true;
        }

        /// <summary>Changes the independent BGM channel; SFX remains separate and independently mutable.</summary>
        public bool SetMusic(MusicTrack track)
        {
            // Asking for the track already current returns false, so repeated requests don't
            // restart the crossfade.
            if (!enabled || !gameObject.activeInHierarchy || output == null || CurrentMusic == track) return false;
            AudioClip clip = catalog ? catalog.Music(track) : null;
            if (track != MusicTrack.None && !clip) return false; // Never clear the current track for a request that is not playable.
            // For MusicTrack.None the clip is null, and SwitchMusic(null) fades both music
            // channels out.
            CurrentMusic = track;
            output.SwitchMusic(clip);
            return true;
        }

        /// <summary>Queues an optional keyed cue exactly once; silent slots return false without suppressing future replacement.</summary>
        public bool Play(AudioCue cue, string operationKey = null)
        {
            if (!enabled || !gameObject.activeInHierarchy || output == null) return false;
            if (operationKey != null)
            {
                // The key includes the cue name, so the same operation key used for two different
                // cues counts separately, e.g. "Tile_Match:42" and "Victory:42".
                string key = cue + ":" + operationKey;
                // The key is recorded before the enable, volume and clip checks below. A keyed
                // request rejected by those checks has still used its key.
                if (!played.Add(key)) return false;
                history.Enqueue(key);
                // Keeps at most 512 remembered keys. The oldest key becomes playable again.
                if (history.Count > 512) played.Remove(history.Dequeue());
            }
            AudioClip clip = catalog ? catalog.Effect(cue) : null;
            // Returns false when effects are off, the volume is zero or the catalog slot is empty.
            if (!SfxEnabled || SfxVolume <= 0f || !clip) return false;
            ICalibratedAudioOutput calibrated = output as ICalibratedAudioOutput;
            // The calibrated backend decides acceptance, so this result can be false even though a
            // clip exists.
            if (calibrated != null) return calibrated.TryPlayEffect(clip, cue, AudioMixCalibration.Gain(cue));
            // The plain path reports success once the clip is handed over, whether or not a free
            // source was found.
            output.PlayEffect(clip);
            return true;
        }

        /// <summary>Convenience entry for stateless presentation events.</summary>
        public static void Sound(AudioCue cue, string operationKey = null) { if (Instance) Instance.Play(cue, operationKey); }

        /// <summary>
        /// Each setter returns early when nothing changes, so SettingsChanged fires only on a real
        /// change.
        /// </summary>
        public void SetMusicEnabled(bool value) { if (MusicEnabled == value) return; MusicEnabled = value; ApplyVolumes(); SettingsChanged?.Invoke(); }
        /// <summary>
        /// Disabling effects also stops effects already sounding, not only future ones.
        /// </summary>
        public void SetSfxEnabled(bool value) { if (SfxEnabled == value) return; SfxEnabled = value; if (!value) output?.StopEffects(); ApplyVolumes(); SettingsChanged?.Invoke(); }
        /// <summary>
        /// NaN and infinity are ignored, and other values are clamped to 0..1. For example, 1.4
        /// becomes 1, and no event fires if the volume was already 1.
        /// </summary>
        public void SetMusicVolume(float value) { if (float.IsNaN(value) || float.IsInfinity(value)) return; value = Mathf.Clamp01(value); if (MusicVolume == value) return; MusicVolume = value; ApplyVolumes(); SettingsChanged?.Invoke(); }
        public void SetSfxVolume(float value)
        {
            if (float.IsNaN(value) || float.IsInfinity(value)) return;
            value = Mathf.Clamp01(value);
            if (SfxVolume == value) return;
            SfxVolume = value;
            ApplyVolumes();
            SettingsChanged?.Invoke();
        }
        public event Action SettingsChanged;

        /// <summary>
        /// A disabled channel is sent 0 while its stored volume is kept, so enabling it again
        /// restores the previous level.
        /// </summary>
        void ApplyVolumes()
        {
            output?.SetMusicVolume(MusicEnabled ? MusicVolume : 0f);
            output?.SetSfxVolume(SfxEnabled ? SfxVolume : 0f);
        }

        /// <summary>
        /// Only a calibrated backend needs per-frame work. Plain backends are never ticked.
        /// </summary>
        void Update()
        {
            ICalibratedAudioOutput calibrated = output as ICalibratedAudioOutput;
            if (calibrated != null) calibrated.Tick();
        }

        /// <summary>
        /// Resetting CurrentMusic to None means a later SetMusic with the same track is not
        /// rejected as a repeat.
        /// </summary>
        void OnDisable() { output?.StopAll(); CurrentMusic = MusicTrack.None; }
        /// <summary>
        /// After disposal IsInitialized is false, so Ensure can initialise this manager again.
        /// Subscribers are dropped as well.
        /// </summary>
        public void Shutdown() { output?.Dispose(); output = null; CurrentMusic = MusicTrack.None; if (Instance == this) Instance = null; SettingsChanged = null; }
        void OnDestroy() { Shutdown(); }
    }

    /// <summary>Pure audio-mix calibration.</summary>
    public static class AudioMixCalibration
    {
        public const float DefaultMusic = 0.3f;
        public const float DefaultSfx = 0.5f;
        /// <summary>
        /// VoiceScale divides effect gains down to this total.
        /// </summary>
        public const float SfxGainBudget = 1f;   // total simultaneous per-cue scalar across voices
        /// <summary>
        /// Headroom scales every source down so music plus effects stays within this total.
        /// </summary>
        public const float OutputGainBudget = 0.9f; // BGM scalar plus all effect scalars, far below clipping

        /// <summary>
        /// Cues not listed return 0. TryStart rejects any gain of 0, so such cues never play on a
        /// calibrated backend.
        /// </summary>
        public static float Gain(AudioCue cue)
        {
            switch (cue)
            {
                case AudioCue.UI_Click: return 0.28f;
                case AudioCue.UI_Open: return 0.38f;
                case AudioCue.UI_Close: return 0.32f;
                case AudioCue.UI_Tab: return 0.26f;
                case AudioCue.Tile_Select: return 0.22f;
                case AudioCue.Tile_Invalid: return 0.42f;
                case AudioCue.Tile_Match: return 0.62f;
                case AudioCue.Combo_Up: return 0.48f;
                case AudioCue.Item_Hint: return 0.48f;
                case AudioCue.Item_Shuffle: return 0.55f;
                case AudioCue.Item_Time: return 0.52f;
                case AudioCue.Coin_Reward: return 0.42f;
                case AudioCue.Daily_Claim: return 0.62f;
                case AudioCue.Wheel_Spin: return 0.40f;
                case AudioCue.Wheel_Win: return 0.68f;
                case AudioCue.Victory: return 0.75f;
                case AudioCue.Defeat: return 0.60f;
                default: return 0f;
            }
        }

        /// <summary>
        /// This relies on the UI cues being contiguous in AudioCue from UI_Click to UI_Tab.
        /// </summary>
        public static bool IsUi(AudioCue cue) { return cue >= AudioCue.UI_Click && cue <= AudioCue.UI_Tab; }

        /// <summary>
        /// Higher numbers win voice stealing. Victory and Defeat rank highest, and unlisted cues
        /// such as Tile_Match, the items and Coin_Reward rank 2.
        /// </summary>
        public static int Priority(AudioCue cue)
        {
            if (IsUi(cue) || cue == AudioCue.Tile_Select) return 0;
            if (cue == AudioCue.Tile_Invalid || cue == AudioCue.Combo_Up || cue == AudioCue.Wheel_Spin) return 1;
            if (cue == AudioCue.Victory || cue == AudioCue.Defeat) return 4;
            if (cue == AudioCue.Daily_Claim || cue == AudioCue.Wheel_Win) return 3;
            return 2;
        }

        /// <summary>
        /// Example: active gains summing to 1.3 give 1/1.3 ≈ 0.77, and any sum up to 1 gives 1.
        /// </summary>
        public static float VoiceScale(float sum) { return sum > SfxGainBudget ? SfxGainBudget / sum : 1f; }
        /// <summary>
        /// Negative gains count as zero. Example: music 0.3 plus effects 0.8 is 1.1, which is over
        /// 0.9, so every source is multiplied by about 0.82.
        /// </summary>
        public static float Headroom(float musicGain, float effectsGain)
        {
            float sum = Math.Max(0f, musicGain) + Math.Max(0f, effectsGain);
            return sum > OutputGainBudget ? OutputGainBudget / sum : 1f;
        }
        /// <summary>Immediate attack with a finite 0.12-second-per-gain-unit recovery limit.</summary>
        public static float Recover(float current, float target, float seconds) { return target <= current ? target : Math.Min(target, current + Math.Max(0f, seconds) / 0.12f); }
    }

    /// <summary>Two crossfade channels with bounded progress.</summary>
    public sealed class AudioCrossfade
    {
        /// <summary>
        /// Current levels of the two music channels, each 0..1.
        /// </summary>
        public float First { get; private set; }
        public float Second { get; private set; }
        /// <summary>
        /// Levels captured by Begin, which Advance interpolates away from.
        /// </summary>
        float fromFirst, fromSecond;
        int target;
        bool hasClip;

        /// <summary>
        /// The incoming channel is reset to silence before the snapshot, so it always fades in from
        /// 0. Example: with First at 1, Begin(1, true) leaves Second at 0, fromFirst at 1 and
        /// fromSecond at 0.
        /// </summary>
        public void Begin(int channel, bool playing) { target = channel; hasClip = playing; if (channel == 0) First = 0f; else Second = 0f; fromFirst = First; fromSecond = Second; }
        public void Advance(float progress)
        {
            // Progress is clamped to 0..1. Continuing the example, at 0.5 both levels are 0.5.
            // Without a clip both channels head to 0.
            float t = Math.Max(0f, Math.Min(1f, progress));
            First = fromFirst + ((hasClip && target == 0 ? 1f : 0f) - fromFirst) * t;
            Second = fromSecond + ((hasClip && target == 1 ? 1f : 0f) - fromSecond) * t;
        }
        public void Clear() { First = Second = fromFirst = fromSecond = 0f; }
    }

    /// <summary>Bounded fixed-voice policy: same-cue rate limiting and UI/priority steal without allocation.</summary>
    public sealed class AudioVoicePolicy
    {
        /// <summary>
        /// Six sources exist, but a free slot is used only while fewer than three are active.
        /// Replacement and stealing reuse active slots, so no more than three voices are ever
        /// active.
        /// </summary>
        public const int Slots = 6, MaxConcurrent = 3;
        /// <summary>
        /// Order is a rising stamp used to find the oldest voice, and Ends is the time at which the
        /// voice expires.
        /// </summary>
        sealed class Voice { public bool Active; public AudioCue Cue; public float Gain; public double Ends; public long Order; }
        readonly Voice[] voices = new Voice[Slots];
        long order;
        public AudioVoicePolicy() { for (int index = 0; index < Slots; index++) voices[index] = new Voice(); }
        public int Count { get { int value = 0; foreach (Voice item in voices) if (item.Active) value++; return value; } }
        public float GainSum { get { float value = 0f; foreach (Voice item in voices) if (item.Active) value += item.Gain; return value; } }
        public float GainAt(int slot) { return voices[slot].Active ? voices[slot].Gain : 0f; }
        /// <summary>
        /// A voice ends once now reaches its end time.
        /// </summary>
        public void Expire(double now) { foreach (Voice item in voices) if (item.Active && now >= item.Ends) item.Active = false; }
        public bool TryStart(AudioCue cue, float gain, double now, double duration, out int slot)
        {
            slot = -1;
            // Rejects non-positive or non-finite gain, time or duration before touching any slot.
            if (gain <= 0f || float.IsNaN(gain) || float.IsInfinity(gain) || double.IsNaN(now) || double.IsInfinity(now) || duration <= 0.0 || double.IsNaN(duration) || double.IsInfinity(duration)) return false;
            Expire(now);
            for (int index = 0; index < Slots; index++)
            {
                if (!voices[index].Active) continue;
                // A cue already sounding is refused until its clip length has passed, which
                // rate-limits repeats.
                if (voices[index].Cue == cue) return false;
                // A UI cue takes over an active UI voice. With several, the highest index is the
                // one replaced.
                if (AudioMixCalibration.IsUi(cue) && AudioMixCalibration.IsUi(voices[index].Cue)) slot = index; // same-category replacement
            }
            if (slot < 0 && Count < MaxConcurrent) for (int index = 0; index < Slots; index++) if (!voices[index].Active) { slot = index; break; }
            if (slot < 0)
            {
                // Picks the victim: the lowest priority, and among equal priorities the oldest
                // Order.
                for (int index = 0; index < Slots; index++) if (voices[index].Active && (slot < 0 || AudioMixCalibration.Priority(voices[index].Cue) < AudioMixCalibration.Priority(voices[slot].Cue) || (AudioMixCalibration.Priority(voices[index].Cue) == AudioMixCalibration.Priority(voices[slot].Cue) && voices[index].Order < voices[slot].Order))) slot = index;
                // An incoming cue of lower priority than the victim is refused, while equal
                // priority steals it. Example: victims Combo_Up (1) and Tile_Match (2), so
                // UI_Click (0) is refused but Victory (4) replaces Combo_Up.
                if (slot < 0 || AudioMixCalibration.Priority(cue) < AudioMixCalibration.Priority(voices[slot].Cue)) { slot = -1; return false; }
            }
            // Gain is capped at SfxGainBudget, and the order stamp marks this as the newest voice.
            Voice item = voices[slot]; item.Active = true; item.Cue = cue; item.Gain = Math.Min(AudioMixCalibration.SfxGainBudget, gain); item.Ends = now + duration; item.Order = ++order;
            return true;
        }
        public void Clear() { foreach (Voice item in voices) item.Active = false; }
    }

    /// <summary>
    /// AudioSources on a child of the owner: two music channels crossfaded through AudioCrossfade,
    /// and one source per AudioVoicePolicy slot for effects at the effect volume times the cue's
    /// gain, VoiceScale and Headroom. Outside play mode nothing starts.
    /// </summary>
    public sealed class UnityAudioOutput : IAudioOutput, ICalibratedAudioOutput
    {
        /// <summary>
        /// Length in seconds of a music crossfade.
        /// </summary>
        public const float FadeSeconds = 0.6f;
        readonly GameObject root;
        readonly AudioSource[] music = new AudioSource[2], voices = new AudioSource[AudioVoicePolicy.Slots];
        readonly AudioVoicePolicy policy = new AudioVoicePolicy();
        readonly AudioCrossfade fade = new AudioCrossfade();
        /// <summary>
        /// Marks slots started through the policy. PlayEffect skips them and Tick stops them once
        /// their voice expires.
        /// </summary>
        readonly bool[] started = new bool[AudioVoicePolicy.Slots];
        readonly bool isPlaying;
        /// <summary>
        /// Starts at 1 so the first SwitchMusic uses channel 0.
        /// </summary>
        int channel = 1;
        /// <summary>
        /// A start time at negative infinity makes Tick see an infinite progress, which Advance
        /// clamps to a completed fade.
        /// </summary>
        double fadeStart = double.NegativeInfinity, lastTick;
        float musicVolume, sfxVolume, scale = 1f;

        public UnityAudioOutput(Transform owner, bool isPlaying)
        {
            this.isPlaying = isPlaying;
            root = new GameObject("AudioOutput");
            root.transform.SetParent(owner, false);
            // Both music channels and all six effect sources sit on the one child object, and
            // music starts silent.
            for (int i = 0; i < music.Length; i++) { music[i] = root.AddComponent<AudioSource>(); music[i].playOnAwake = false; music[i].loop = true; music[i].volume = 0f; }
            for (int i = 0; i < voices.Length; i++) { voices[i] = root.AddComponent<AudioSource>(); voices[i].playOnAwake = false; }
            // Seeds the time base so the first Tick measures a sensible elapsed time.
            lastTick = Now;
        }
        // Real time, so fades and voices keep running while Time.timeScale is 0.
        static double Now => Time.realtimeSinceStartupAsDouble;

        /// <summary>The other channel takes the clip and fades in; a null clip fades both out.</summary>
        public void SwitchMusic(AudioClip clip)
        {
            channel = 1 - channel;
            // Outside play mode no clip is assigned, and Begin receives false so both channels
            // just fade down.
            if (clip && isPlaying) { music[channel].clip = clip; music[channel].Play(); }
            // The outgoing channel keeps its clip and fades from its current level.
            fade.Begin(channel, clip && isPlaying); fadeStart = Now; Apply();
        }
        public void SetMusicVolume(float volume) { musicVolume = Mathf.Clamp01(volume); Apply(); }
        public void SetSfxVolume(float volume) { sfxVolume = Mathf.Clamp01(volume); Apply(); }
        /// <summary>The plain path: any free voice at the effect volume, outside the cue policy.</summary>
        public void PlayEffect(AudioClip clip)
        {
            // Takes the first source that is neither reserved nor playing. If none is free, the
            // clip is dropped silently.
            if (!isPlaying || !clip) return;
            for (int i = 0; i < voices.Length; i++)
                if (!started[i] && !voices[i].isPlaying) { voices[i].clip = clip; voices[i].volume = sfxVolume; voices[i].Play(); return; }
        }
        public bool TryPlayEffect(AudioClip clip, AudioCue cue, float gain)
        {
            if (!isPlaying || !clip || sfxVolume <= 0f) return false;
            // The clip length becomes the voice duration, so the same cue stays blocked until the
            // clip would have finished.
            if (!policy.TryStart(cue, gain, Now, clip.length, out int slot)) return false;
            // A new voice lowers the scale at once; Tick lets it recover.
            scale = AudioMixCalibration.Recover(scale, AudioMixCalibration.VoiceScale(policy.GainSum), 0f);
            // The source is stopped first because the slot may have been stolen. The mark and
            // Apply come before Play, so the clip starts at its mixed volume.
            voices[slot].Stop(); voices[slot].clip = clip; started[slot] = true; Apply(); voices[slot].Play();
            return true;
        }
        public void Tick()
        {
            // Elapsed time is measured in real time between ticks and feeds the scale recovery.
            double now = Now; float elapsed = (float)(now - lastTick); lastTick = now;
            policy.Expire(now);
            // A voice the policy has expired is stopped.
            for (int i = 0; i < voices.Length; i++) if (started[i] && policy.GainAt(i) <= 0f) { started[i] = false; voices[i].Stop(); }
            // The scale climbs by elapsed/0.12 per tick. For example, going from 0.77 back to 1
            // takes about 0.03 s.
            scale = AudioMixCalibration.Recover(scale, AudioMixCalibration.VoiceScale(policy.GainSum), elapsed);
            float progress = (float)((now - fadeStart) / FadeSeconds);
            fade.Advance(progress);
            // A channel faded out completely is stopped.
            if (progress >= 1f) for (int i = 0; i < music.Length; i++) if ((i == 0 ? fade.First : fade.Second) <= 0f && music[i].isPlaying) music[i].Stop();
            Apply();
        }
        void Apply()
        {
            // The total effect loudness and the music volume together set one headroom factor that
            // every source shares.
            float effects = sfxVolume * policy.GainSum * scale, headroom = AudioMixCalibration.Headroom(musicVolume, effects);
            music[0].volume = fade.First * musicVolume * headroom; music[1].volume = fade.Second * musicVolume * headroom;
            // Only policy voices with a non-zero gain are rescaled here. The remaining sources
            // keep whatever volume they last had.
            for (int i = 0; i < voices.Length; i++) if (policy.GainAt(i) > 0f) voices[i].volume = sfxVolume * policy.GainAt(i) * scale * headroom;
        }
        /// <summary>
        /// Stops all six sources, plain-path ones included, and resets the ducking scale.
        /// </summary>
        public void StopEffects() { policy.Clear(); Array.Clear(started, 0, started.Length); foreach (var voice in voices) voice.Stop(); scale = 1f; Apply(); }
        public void StopAll()
        {
            // The reset start time makes the next Tick treat the fade as finished, and the sources
            // are silenced directly.
            StopEffects(); fade.Clear(); fadeStart = double.NegativeInfinity;
            foreach (var source in music) { source.Stop(); source.volume = 0f; }
        }
        public void Dispose()
        {
            StopAll();
            if (!root) return;
            // Destroy is deferred in play mode, while DestroyImmediate removes the object at once
            // outside it.
            if (Application.isPlaying) UnityEngine.Object.Destroy(root); else UnityEngine.Object.DestroyImmediate(root);
        }
    }
}
