// Stand-in for FMOD for Unity, the sound engine: FMOD's GUID and results, FMOD Studio's global
// parameters and event instances, and FMODUnity's RuntimeManager. No sound is made: an event
// instance only keeps its state, and each start and stop writes a console line so a run can be
// followed. An event plays until it is stopped or, when the host gave its path a length, until
// that many seconds of unscaled time have passed. Members marked stand-in-only are for the host
// and the tests.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMOD
{
    public struct GUID
    {
        readonly global::System.Guid guid;

        public GUID(global::System.Guid guid)
        {
            this.guid = guid;
        }

        internal bool IsNull => guid == global::System.Guid.Empty;

        public static bool operator ==(GUID a, GUID b) => a.guid == b.guid;
        public static bool operator !=(GUID a, GUID b) => a.guid != b.guid;

        public override string ToString() => "{" + guid.ToString("D") + "}";
    }

    public enum RESULT
    {
        OK, ERR_EVENT_NOTFOUND, ERR_INVALID_HANDLE
    }

    public struct VECTOR
    {
        public float x, y, z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT, IMMEDIATE
    }

    public enum PLAYBACK_STATE
    {
        PLAYING, STOPPED
    }

    /// <summary>The Studio system; its global parameters are shared by every handle.</summary>
    public struct System
    {
        static readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            parameters[name] = value;
            return RESULT.OK;
        }

        /// <summary>A name never set gives 0 and ERR_EVENT_NOTFOUND.</summary>
        public RESULT getParameterByName(string name, out float value)
        {
            if (parameters.TryGetValue(name, out value))
                return RESULT.OK;
            value = 0f;
            return RESULT.ERR_EVENT_NOTFOUND;
        }
    }

    /// <summary>
    /// A handle on an event's record; copies share it. The default handle is invalid, and so is
    /// every copy once released. A call on an invalid handle gives ERR_INVALID_HANDLE.
    /// </summary>
    public struct EventInstance
    {
        sealed class Record
        {
            public string path;
            public float volume = 1f;
            public bool started, stopped, released;
            public float startTime;
            public float? length;
            public STOP_MODE? stopMode;
            public ATTRIBUTES_3D attributes;
        }

        readonly Record record;

        EventInstance(Record record)
        {
            this.record = record;
        }

        internal static EventInstance Create(string path) => new EventInstance(new Record { path = path });

        /// <summary>Stand-in-only: the event's path (its GUID in braces when the reference had no path).</summary>
        public string Path => record?.path;

        /// <summary>Stand-in-only: the volume last set, 1 by default.</summary>
        public float Volume => record?.volume ?? 0f;

        /// <summary>Stand-in-only: the mode of the stop call that stopped it; null while not stopped by a call.</summary>
        public STOP_MODE? StopMode => record?.stopMode;

        /// <summary>Stand-in-only: whether release has been called.</summary>
        public bool Released => record?.released ?? false;

        public bool isValid() => record != null && !record.released;

        /// <summary>Plays from now, from the start again if it was playing.</summary>
        public RESULT start()
        {
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            record.started = true;
            record.stopped = false;
            record.stopMode = null;
            record.startTime = Time.unscaledTime;
            record.length = FMODUnity.RuntimeManager.EventLength(record.path);
            Debug.Log(string.Format(CultureInfo.InvariantCulture, "FMOD start {0} (volume {1:0.00})", record.path, record.volume));
            return RESULT.OK;
        }

        /// <summary>Both modes stop it at once: no fade is simulated, but the mode is kept.</summary>
        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            record.stopped = true;
            record.stopMode = mode;
            Debug.Log($"FMOD stop {record.path} ({mode})");
            return RESULT.OK;
        }

        /// <summary>The handle is invalid afterwards; a playing event plays on to its end.</summary>
        public RESULT release()
        {
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            record.released = true;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            record.volume = volume;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            record.attributes = attributes;
            return RESULT.OK;
        }

        /// <summary>
        /// PLAYING from start until stopped or, when its path has a length, until that many
        /// seconds of unscaled time have passed; STOPPED otherwise, and on an invalid handle.
        /// </summary>
        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = PLAYBACK_STATE.STOPPED;
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            if (IsPlaying)
                state = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        bool IsPlaying => record.started && !record.stopped && (record.length == null || Time.unscaledTime - record.startTime < record.length.Value);
    }
}

namespace FMODUnity
{
    public struct EventReference
    {
        public GUID Guid;
        public string Path;

        // What the stand-in calls the event: its path, or its GUID in braces when it has none.
        internal string Label => string.IsNullOrEmpty(Path) ? Guid.ToString() : Path;
    }

    public static class RuntimeManager
    {
        static readonly Dictionary<string, float> lengths = new Dictionary<string, float>();
        static readonly List<EventInstance> created = new List<EventInstance>();
        static readonly ReadOnlyCollection<EventInstance> createdView = created.AsReadOnly();

        public static FMOD.Studio.System StudioSystem => default;

        /// <summary>Stand-in-only: every instance created, in order.</summary>
        public static IReadOnlyList<EventInstance> Created => createdView;

        /// <summary>Stand-in-only: an event at this path stops by itself this many seconds after it starts.</summary>
        public static void SetEventLength(string path, float seconds) => lengths[path] = seconds;

        internal static float? EventLength(string path) => path != null && lengths.TryGetValue(path, out float seconds) ? seconds : (float?)null;

        /// <summary>
        /// Every event is there, as no banks are loaded; only an empty reference, with neither
        /// GUID nor path, is not found: the error is logged and the handle is invalid.
        /// </summary>
        public static EventInstance CreateInstance(EventReference eventReference)
        {
            if (eventReference.Guid.IsNull && string.IsNullOrEmpty(eventReference.Path))
            {
                Debug.LogError("FMOD: CreateInstance of an empty EventReference");
                return default;
            }
            var instance = EventInstance.Create(eventReference.Label);
            created.Add(instance);
            return instance;
        }

        /// <summary>Creates, places, starts and releases an instance.</summary>
        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
            EventInstance instance = CreateInstance(eventReference);
            instance.set3DAttributes(position.To3DAttributes());
            instance.start();
            instance.release();
        }
    }

    public static class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            return new ATTRIBUTES_3D { position = new VECTOR { x = pos.x, y = pos.y, z = pos.z } };
        }
    }
}
