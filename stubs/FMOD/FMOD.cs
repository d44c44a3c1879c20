// Stand-in for FMOD for Unity: no sound is made; what was played, started, stopped and set is kept so it can be seen.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public class EventInstance
    {
        public string Path { get; }
        public bool IsPlaying { get; private set; }

        internal EventInstance(string path) { Path = path; }

        public RESULT start() { IsPlaying = true; return RESULT.OK; }
        public RESULT stop(STOP_MODE mode) { IsPlaying = false; return RESULT.OK; }
        public RESULT setParameterByName(string name, float value, bool ignoreSeekSpeed = false) => RESULT.OK;
    }

    public class Bus
    {
        public float Volume { get; private set; } = 1f;

        public RESULT setMute(bool mute) => RESULT.OK;
        public RESULT getPaused(out bool paused) { paused = false; return RESULT.OK; }
        public RESULT setVolume(float volume) { Volume = volume; return RESULT.OK; }
    }
}

namespace FMODUnity
{
    using FMOD.Studio;

    public static class RuntimeManager
    {
        private static readonly Dictionary<string, Bus> Buses = new Dictionary<string, Bus>();

        /// <summary>Every one-shot played, with its position, in order.</summary>
        public static List<(string path, Vector3 position)> OneShots { get; } = new List<(string, Vector3)>();
        /// <summary>Every event instance created, in order.</summary>
        public static List<EventInstance> Instances { get; } = new List<EventInstance>();

        public static void PlayOneShot(string path, Vector3 position = default) => OneShots.Add((path, position));

        public static EventInstance CreateInstance(string path)
        {
            var instance = new EventInstance(path);
            Instances.Add(instance);
            return instance;
        }

        public static Bus GetBus(string path)
        {
            if (!Buses.TryGetValue(path, out var bus)) Buses[path] = bus = new Bus();
            return bus;
        }

        /// <summary>Forgets what was played and set, as a fresh start of the program.</summary>
        public static void Reset()
        {
            Buses.Clear();
            OneShots.Clear();
            Instances.Clear();
        }
    }
}
