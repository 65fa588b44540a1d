/*
 * Plays a sound as up to four sources: an optional lead-in, a start sound, a loop scheduled to
 * follow the start, and a stop sound. PlayStart schedules the chain with delays from the clip
 * lengths, and PlayStop plays the stop sound while halting the start and loop. isPlaying reports
 * whether any of the start, stop or loop sources is still sounding.
 */
#nullable enable
using System;
using ZALRAZO.Core.Unity;
using UnityEngine;

namespace ZALRAZO.Unity
{
    [Serializable]
    public class MultiStateAudioSource
    {
        public AudioSource? preSound;
        public AudioSource? startSound;
        public AudioSource? loopSound;
        public AudioSource? stopSound;

        public void PlayStart()
        {
            float startWait = 0f;

            if (preSound != null)
            {
                preSound.Play();
                // The lead-in's clip length delays everything that follows. With no lead-in, the
                // start sound plays at once.
                startWait += preSound.clip.length;
            }
            // The loop is scheduled only from inside this branch, so without a start clip it is
            // never started here.
            if (startSound != null && startSound.clip != null)
            {
                startSound.PlayDelayed(startWait);
                if (!IGameObjectHelper.IsComponentDestroyed(loopSound))
                {
                    // The loop begins 0.1 s before the start clip ends. For example, a 1.5 s
                    // lead-in and a 2.0 s start clip put the start at 1.5 s and the loop at 3.4 s.
                    loopSound.PlayDelayed(startWait + startSound.clip.length - 0.1f);
                }
            }
        }

        public void PlayStop()
        {
            if (!IGameObjectHelper.IsComponentDestroyed(stopSound))
            {
                stopSound.Play();
            }
            if (!IGameObjectHelper.IsComponentDestroyed(startSound))
            {
                startSound.Stop();
            }
            if (!IGameObjectHelper.IsComponentDestroyed(loopSound))
            {
                loopSound.Stop();
            }
        }

        public void AddStart()
        {
            startSound?.Play();
        }

        public void AddStop()
        {
            stopSound?.Play();
        }

        public bool isPlaying
        {
            get
            {
                // preSound is not included, so this reads false while only the lead-in is
                // sounding.
                bool playing = false;
                if (startSound != null)
                {
                    playing = playing || startSound.isPlaying;
                }
                if (stopSound != null)
                {
                    playing = playing || stopSound.isPlaying;
                }
                if (loopSound != null)
                {
                    playing = playing || loopSound.isPlaying;
                }
                return playing;
            }
        }
    }
}
