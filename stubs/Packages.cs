// Stand-in for the Unity packages and plug-ins the scripts import (UI, TextMesh Pro, Timeline, scene
// loading, Cinemachine, the Input System, Game Foundation and DOTween), which run only inside Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color;
        public Transform rectTransform => transform;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text;
    }

    public class TMP_InputField : Component
    {
        public string text = "";
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public class PlayableDirector : Component
    {
        /// <summary>Stand-in only: how long the timeline runs, in seconds.</summary>
        public float duration;
        public PlayState state;
        public event Action<PlayableDirector> stopped;

        public void Play()
        {
            state = PlayState.Playing;
            Engine.Tween(duration, done =>
            {
                if (done < 1)
                    return;
                state = PlayState.Paused;
                stopped?.Invoke(this);
            });
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        /// <summary>Stand-in only: what the host lays out for each scene name.</summary>
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<(string, LoadSceneMode)> pending = new List<(string, LoadSceneMode)>();

        // The load happens at the next frame, as in Unity.
        public static void LoadScene(string sceneName, LoadSceneMode mode) => pending.Add((sceneName, mode));
    }
}

namespace Cinemachine
{
    public struct AxisState
    {
        public float Value, m_MaxSpeed, m_InputAxisValue;
    }

    /// <summary>
    /// The rig turns its transform about the up axis by the X axis, and moves its vertical orbit value
    /// (0 to 1) by the Y axis.
    /// </summary>
    public class CinemachineFreeLook : MonoBehaviour
    {
        public AxisState m_XAxis, m_YAxis = new AxisState { Value = 0.5f };

        void LateUpdate()
        {
            transform.eulerAngles += Vector3.up * (m_XAxis.m_InputAxisValue * m_XAxis.m_MaxSpeed * Time.deltaTime);
            m_YAxis.Value = Mathf.Clamp(m_YAxis.Value + m_YAxis.m_InputAxisValue * m_YAxis.m_MaxSpeed * Time.deltaTime, 0, 1);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        internal static readonly List<InputAction> all = new List<InputAction>();
        public readonly string name, binding;
        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed, canceled;

        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            this.binding = binding;
            all.Add(this);
        }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        /// <summary>
        /// Stand-in only: sets the control at path (a Vector2 for a stick, 1 or 0 for a button), as the
        /// device would; each enabled action bound to it raises performed, or canceled when it is zero.
        /// </summary>
        public static void SetControl(string path, object value)
        {
            bool zero = value is Vector2 stick ? stick.sqrMagnitude == 0 : Convert.ToSingle(value) == 0;
            foreach (InputAction action in all.Where(a => a.enabled && a.binding == path).ToArray())
                (zero ? action.canceled : action.performed)?.Invoke(new CallbackContext { m_Value = value });
        }

        public struct CallbackContext
        {
            internal object m_Value;
            public T ReadValue<T>() where T : struct => (T)m_Value;
        }
    }
}

namespace UnityEngine.GameFoundation
{
    public class GameFoundationDatabase : ScriptableObject
    {
    }

    public static class GameFoundationSettings
    {
        public static GameFoundationDatabase database;
    }
}

namespace DG.Tweening
{
    /// <summary>
    /// The transform goes linearly from where it is to the end over the duration, frame by frame.
    /// </summary>
    public static class ShortcutExtensions
    {
        public static void DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.position;
            Engine.Tween(duration, done => target.position = Vector3.Lerp(start, endValue, done));
        }

        public static void DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            Quaternion start = target.rotation;
            Engine.Tween(duration, done => target.rotation = Quaternion.Lerp(start, endValue, done));
        }
    }
}

// Imported by the scripts, with nothing in them used.
namespace UnityEngine.Events
{
    internal class Unused
    {
    }
}

namespace UnityEditor
{
    internal class Unused
    {
    }
}
