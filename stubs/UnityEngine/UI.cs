// Stand-in for Unity's UI, event system, TextMesh Pro, Input System and video packages. Nothing is drawn
// or decoded: a VideoPlayer with a clip raises prepareCompleted on the frame after Prepare and
// loopPointReached once the clip's length has run after Play; with no clip it raises errorReceived.
// The keyboard and mouse hold the state that the host gives each frame.
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private Action listeners;

        public void AddListener(Action call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    /// <summary>A UI element that raycasts hit within its rectangle.</summary>
    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public readonly Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        internal GameObject selected;

        /// <summary>The event system of the loaded scenes, or null when they have none.</summary>
        public static EventSystem current => Object.FindAnyObjectByType<EventSystem>();

        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;

        /// <summary>Whether the mouse is over an active UI element that raycasts reach.</summary>
        public bool IsPointerOverGameObject()
        {
            Vector2 pointer = Mouse.current.position.ReadValue();
            foreach (GameObject gameObject in Engine.objects)
            {
                Graphic graphic = gameObject.GetComponent<Graphic>();
                if (graphic != null && graphic.enabled && gameObject.activeInHierarchy
                    && gameObject.transform is RectTransform rect && rect.ScreenRect.Contains(pointer)
                    && Engine.Reaches(graphic, false))
                    return true;
            }
            return false;
        }
    }
}

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : Behaviour
    {
        /// <summary>-1 on a dropdown with a placeholder until an option is picked.</summary>
        public int value;
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        Space,
        Escape
    }

    public sealed class ButtonControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        internal void Set(bool pressed)
        {
            wasPressedThisFrame = pressed && !isPressed;
            wasReleasedThisFrame = !pressed && isPressed;
            isPressed = pressed;
        }
    }

    public sealed class Vector2Control
    {
        internal Vector2 value;

        public Vector2 ReadValue() => value;
    }

    public sealed class Keyboard
    {
        public static Keyboard current { get; internal set; }

        public readonly ButtonControl spaceKey = new ButtonControl();
        public readonly ButtonControl escapeKey = new ButtonControl();
    }

    public sealed class Mouse
    {
        public static Mouse current { get; internal set; }

        public readonly ButtonControl leftButton = new ButtonControl();
        /// <summary>In pixels from the bottom left of the screen.</summary>
        public readonly Vector2Control position = new Vector2Control();
        /// <summary>Pixels moved this frame.</summary>
        public readonly Vector2Control delta = new Vector2Control();
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        /// <summary>In seconds.</summary>
        public double length;
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public VideoClip clip;
        private int preparedOnFrame = -1;
        private double playedFor = -1;

        /// <summary>What the clip renders into: a blank texture once prepared.</summary>
        public Texture texture { get; private set; }

        public void Prepare() => preparedOnFrame = Time.frameCount;

        public void Play() => playedFor = 0;

        public void Stop()
        {
            playedFor = -1;
            texture = null;
        }

        private void Update()
        {
            if (preparedOnFrame >= 0 && Time.frameCount > preparedOnFrame)
            {
                preparedOnFrame = -1;
                if (clip == null)
                {
                    errorReceived?.Invoke(this, "no video clip to prepare");
                    return;
                }
                texture = new Texture { name = clip.name };
                prepareCompleted?.Invoke(this);
            }
            else if (playedFor >= 0 && (playedFor += Time.deltaTime) >= clip.length)
            {
                playedFor = -1;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
