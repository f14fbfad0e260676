/*
 * Plays a cue-tagged clip at a gain, returns whether it played, and exposes Tick.
 */
using UnityEngine;

namespace DevilLink2.Presentation
{
    public interface ICalibratedAudioOutput
    {
        bool TryPlayEffect(AudioClip clip, AudioCue cue, float gain);
        void Tick();
    }
}
