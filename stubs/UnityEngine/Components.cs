// Stand-in for the Unity engine: 2D colliders, particle systems, sprites, audio and the UI components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A box collider: size (1 x 1 by default) times the object's scale, at its position.</summary>
    public class Collider2D : Behaviour
    {
        public Vector2 size = new Vector2(1, 1);

        internal Rect Box
        {
            get
            {
                var s = transform.lossyScale;
                return Rect.Around(transform.position, size.x * Math.Abs(s.x), size.y * Math.Abs(s.y));
            }
        }
    }

    public class ParticleSystem : Component
    {
        float duration = 5, velocityY, elapsed;
        bool loop, playing, paused;
        internal bool collisionOn;
        [NonSerialized] internal HashSet<Collider2D> hits = new HashSet<Collider2D>();

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float duration { get => system.duration; set => system.duration = value; }
            public bool loop { get => system.loop; set => system.loop = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem system;
            internal VelocityOverLifetimeModule(ParticleSystem system) { this.system = system; }
            public float yMultiplier { get => system.velocityY; set => system.velocityY = value; }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem system;
            internal CollisionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.collisionOn; set => system.collisionOn = value; }
        }

        public MainModule main => new MainModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public CollisionModule collision => new CollisionModule(this);

        public bool isPlaying => playing;
        public bool isPaused => paused;
        public float time { get => elapsed; set => elapsed = value; }

        public void Play()
        {
            if (!playing && !paused)
            {
                elapsed = 0;
                hits.Clear();
            }
            playing = true;
            paused = false;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            if (playing) paused = true;
            playing = false;
        }

        internal void Advance(float dt)
        {
            if (!playing) return;
            elapsed += dt;
            if (!loop && elapsed >= duration)
            {
                elapsed = duration;
                playing = false;
            }
            else if (loop && elapsed >= duration) elapsed -= duration;
        }

        // The particles as one box at the system's position plus velocity times time.
        internal Rect Box
        {
            get
            {
                var s = transform.lossyScale;
                return Rect.Around(transform.position + new Vector3(0, velocityY * elapsed), Math.Abs(s.x), Math.Abs(s.y));
            }
        }
    }

    public class Sprite : Object
    {
        public Bounds bounds;

        /// <summary>A blank sprite of the given size in world units.</summary>
        public Sprite(float width, float height)
        {
            bounds = new Bounds { size = new Vector3(width, height, 0) };
        }
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Slider : Behaviour
    {
        public float value = 1;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent
        {
            readonly List<Action> listeners = new List<Action>();
            public void AddListener(Action call) => listeners.Add(call);
            public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}
