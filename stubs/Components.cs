// A plain stand-in for the Unity engine, not Unity itself: components that only keep their state
// (rendering, animation, audio, video, UI, events, Cinemachine) and scenes, as the scripts in src/ use them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Renderer : Behaviour
    {
        /// <summary>
        /// Visible here means enabled and active; in Unity it means some camera renders it.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Sprite : Object
    {
    }

    public class ParticleSystem : Component
    {
        bool emitting = true;
        public EmissionModule emission => new EmissionModule { system = this };

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get => system.emitting; set => system.emitting = value; }
        }
    }

    public class Animation : Behaviour
    {
        string playing;
        /// <summary>
        /// A name stays playing until another is played; in Unity IsPlaying turns false when the
        /// clip ends.
        /// </summary>
        public void Play(string animation) => playing = animation;
        public bool IsPlaying(string name) => playing == name;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new();
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.GetValueOrDefault(name);
    }

    public class AudioClip : Object
    {
        public float length { get; }
        public AudioClip(float length) => this.length = length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void PlayOneShot(AudioClip clip) => isPlaying = true;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> floats = new();

        /// <summary>
        /// Always true here; Unity returns false for a name the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => floats.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public float weight = 1;
    }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public float weight;
        public Transform sourceTransform;
    }

    public class AimConstraint : Behaviour
    {
        List<ConstraintSource> sources = new();
        public Vector3 upVector = Vector3.up;
        public int sourceCount => sources.Count;
        public ConstraintSource GetSource(int index) => sources[index];
        public void SetSource(int index, ConstraintSource source) => sources[index] = source;

        public int AddSource(ConstraintSource source)
        {
            sources.Add(source);
            return sources.Count - 1;
        }
    }
}

namespace UnityEngine.Video
{
    // Plays in its own frames from the start, and raises loopPointReached once at the end.
    public class VideoPlayer : Behaviour
    {
        public double length;
        double time;
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;

        void Update()
        {
            if (time < length && (time += Time.deltaTime) >= length)
                loopPointReached?.Invoke(this);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);

        // A control's setter: a new value is kept and announced.
        internal void Change(ref T0 field, T0 value)
        {
            if (!Equals(field, value))
                Invoke(field = value);
        }
    }
}

namespace UnityEngine.UI
{
    // Setting a new value invokes onValueChanged, as Unity does.
    public class Slider : Behaviour
    {
        float current;
        public UnityEvent<float> onValueChanged = new();

        /// <summary>
        /// There is no minValue or maxValue here, so any value is kept; Unity clamps it, to 0–1 by
        /// default.
        /// </summary>
        public float value { get => current; set => onValueChanged.Change(ref current, value); }
    }

    public class Toggle : Behaviour
    {
        bool on;
        public UnityEvent<bool> onValueChanged = new();

        public bool isOn { get => on; set => onValueChanged.Change(ref on, value); }
    }

    public class Dropdown : Behaviour
    {
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }
}

namespace Cinemachine
{
    using UnityEngine;

    public class CinemachineVirtualCamera : Behaviour
    {
        /// <summary>
        /// Looks on this same object; Cinemachine keeps pipeline components on a hidden child.
        /// </summary>
        public T GetCinemachineComponent<T>() where T : Component => GetComponent<T>();
    }

    public class CinemachineBasicMultiChannelPerlin : Component
    {
        public float m_AmplitudeGain;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    // Scenes are not written: a loaded scene is empty, and the host builds what it needs.
    public static class SceneManager
    {
        static int active;

        public static Scene GetActiveScene() => new Scene { buildIndex = active };

        /// <summary>
        /// Unloads and switches at once; Unity finishes a LoadScene in the next frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.objects.Where(o => o.inScene && o.transform.parent is null).ToList().ForEach(Object.Kill);
            active = sceneBuildIndex;
        }

        public static void LoadSceneAsync(int sceneBuildIndex) => LoadScene(sceneBuildIndex);
    }
}
