/*
 * Abstracts Unity AudioClip playback: switching music, separate music and effect volumes, playing
 * and stopping effects, and disposal.
 */
using System;
using UnityEngine;

namespace DevilLink2.Presentation
{
    public interface IAudioOutput : IDisposable
    {
        void SwitchMusic(AudioClip clip);
        void SetMusicVolume(float volume);
        void SetSfxVolume(float volume);
        void PlayEffect(AudioClip clip);
        void StopEffects();
        void StopAll();
    }
}
