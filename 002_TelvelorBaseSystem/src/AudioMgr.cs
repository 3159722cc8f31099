/*
 * Wraps FMOD Studio playback in three channels: one background-music instance, one ambient
 * instance and a list of short sound effects. Music and ambient each keep a single EventInstance,
 * which is stopped with fade-out and released before a replacement starts. Effects stay in
 * playingEvt until Update finds them stopped and releases them. Volume, pause and battle stage are
 * global Studio parameters set by name, so these strings must match the parameters in the FMOD
 * project. GameManager drives pausing through SetGamePause and LoadingGame.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using Telvelor.Framework;

using System.Collections.Generic;


namespace Telvelor.BaseSystem
{
    public class AudioMgr : SingletonBase<AudioMgr>
    {
        EventInstance BGMInstance;
        /// <summary>
        /// Holds the event now used for music so PlayBGM can skip a repeat request; it is null
        /// whenever no music instance is kept.
        /// </summary>
        EventReference? BGMEvent = null;

        EventInstance AmbientInstance;

        /// <summary>
        /// The getter asks the Studio system for the parameter's current value, so it reflects
        /// SetMusicVolume and the setter alike.
        /// </summary>
        public float MusicVolume
        {
            get
            {
                float val;
                FMODUnity.RuntimeManager.StudioSystem.getParameterByName("MusicVolume", out val);
                return val;
            }
            set
            {
                FMODUnity.RuntimeManager.StudioSystem.setParameterByName("MusicVolume", value);
            }
        }

        public float SFXVolume
        {
            get
            {
                float val;
                FMODUnity.RuntimeManager.StudioSystem.getParameterByName("SFX Volume", out val);
                return val;
            }
            set
            {
                FMODUnity.RuntimeManager.StudioSystem.setParameterByName("SFX Volume", value);
            }
        }

        public void PlayBGM(EventReference @event)
        {
            // Asking for the music already playing returns without restarting it, so a scene can
            // call PlayBGM on every load without the track jumping back to its start.
            if (BGMEvent != null && BGMEvent.Value.Guid == @event.Guid)
                return;
            // A default EventInstance is not valid, so the first call has nothing to stop. Release
            // comes straight after stop, and FMOD destroys a released instance only once it has
            // stopped, so the fade-out still plays.
            if (BGMInstance.isValid())
            {
                BGMInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                BGMInstance.release();
                BGMEvent = null;
            }

            BGMInstance = RuntimeManager.CreateInstance(@event);
            BGMInstance.start();
            BGMEvent = @event;
        }
        public void PlayAmbient(EventReference @event)
        {
            // There is no same-event check here, so asking for the running ambience fades the old
            // instance out and starts a new one.
            if (AmbientInstance.isValid())
            {
                AmbientInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                AmbientInstance.release();
            }

            AmbientInstance = RuntimeManager.CreateInstance(@event);
            AmbientInstance.start();
        }

        public void SetGamePause(bool isPaused)
        {
            RuntimeManager.StudioSystem.setParameterByName("isPaused", isPaused ? 1f : 0f);
        }

        public void SetMusicVolume(float volume)
        {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("MusicVolume", volume);
        }

        public void SetSFXVolume(float volume)
        {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("SFX Volume", volume);
        }

        /// <summary>
        /// The int stage is widened to float for the global BattleStage parameter.
        /// </summary>
        public void SetBattleStatge(int stage)
        {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("BattleStage", stage);
        }

        public void LoadingGame()
        {
            SetGamePause(true);
        }

        /// <summary>
        /// isForce cuts the music at once instead of fading. Clearing BGMEvent lets the next
        /// PlayBGM with the same event start it again.
        /// </summary>
        public void StopBGM(bool isForce = false)
        {
            if (BGMInstance.isValid())
            {
                BGMInstance.stop(isForce ? FMOD.Studio.STOP_MODE.IMMEDIATE : FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                BGMInstance.release();
                BGMEvent = null;
            }
        }

        public void StopAmbient(bool isForce = false)
        {
            if (AmbientInstance.isValid())
            {
                AmbientInstance.stop(isForce ? FMOD.Studio.STOP_MODE.IMMEDIATE : FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                AmbientInstance.release();
            }
        }

        #region SFX Method
        /// <summary>
        /// Ties a started sound effect to its event GUID and the unscaled time it began, so Play
        /// can throttle repeats and Update can release it.
        /// </summary>
        public class EvtPair
        {
            public FMOD.GUID Guid;
            public EventInstance instance;
            public float PlayTime;

            public EvtPair(FMOD.GUID guid, FMOD.Studio.EventInstance instance, float playTime)
            {
                Guid = guid;
                this.instance = instance;
                PlayTime = playTime;
            }
        }

        public const float MinimumInterval = 0.05f;

       
        List<EvtPair> playingEvt = new List<EvtPair>();

        /// <summary>
        /// If any tracked instance of this event began less than MinimumInterval ago, the call is
        /// dropped. If older instances are still tracked, the new one plays at 35% volume. Example:
        /// a first play at t=10.00 runs at Volume 1. A call at 10.03 returns, since 10.00+0.05 &gt;
        /// 10.03. A call at 10.06 while the first is still tracked plays at 0.35.
        /// </summary>
        public void Play(EventReference @event, float Volume = 1f)
        {
            List<EvtPair> playingOnes = playingEvt.FindAll(x => x.Guid == @event.Guid);
            foreach (EvtPair f in playingOnes)
            {
                if (f.PlayTime + MinimumInterval > Time.unscaledTime)
                    return;
            }
     
            var instance = RuntimeManager.CreateInstance(@event);
            instance.setVolume(playingOnes.Count > 0 ? Volume*0.35f : Volume);
            playingEvt.Add(new EvtPair(@event.Guid, instance, Time.unscaledTime));
            instance.start();
        }
        /// <summary>
        /// The interval check is the same, but volume is not reduced when other instances of the
        /// event are still tracked.
        /// </summary>
        public void Play(EventReference @event, Vector3 pos, float Volume = 1f)
        {
            foreach (EvtPair f in playingEvt.FindAll(x => x.Guid == @event.Guid))
            {
                if (f.PlayTime + MinimumInterval > Time.unscaledTime)
                    return;
            }

            var instance = RuntimeManager.CreateInstance(@event);
            instance.set3DAttributes(pos.To3DAttributes());
            instance.setVolume(Volume);
            playingEvt.Add(new EvtPair(@event.Guid, instance, Time.unscaledTime));
            instance.start();
        }

        /// <summary>
        /// Walks the list backwards so RemoveAt does not shift entries not yet visited. An instance
        /// is released and dropped only after FMOD reports it STOPPED.
        /// </summary>
        private void Update()
        {
            for (int i = playingEvt.Count - 1; i >= 0; i--)
            {
                playingEvt[i].instance.getPlaybackState(out var state);
                if (state == FMOD.Studio.PLAYBACK_STATE.STOPPED)
                {
                    playingEvt[i].instance.release();
                    playingEvt.RemoveAt(i);
                }
            }
        }
        #endregion
    }
}
