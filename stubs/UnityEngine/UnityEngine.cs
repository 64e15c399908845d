// Stand-in for the Unity engine: the members that src/ calls, doing what Unity does; it draws nothing.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// A new GameObject here holds no components, whereas in Unity every GameObject starts with a
    /// Transform.
    /// </summary>
    public class GameObject
    {
        public readonly List<Component> components = new List<Component>();

        public bool activeSelf = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
    }

    public class Component
    {
        public GameObject gameObject;

        public T GetComponent<T>() where T : Component
        {
            return (T)gameObject.components.Find(c => c is T);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class SerializeField : Attribute
    {
    }

    public class RectTransform : Component
    {
        public Vector2 anchorMax;
    }

    public record struct Vector2(float x, float y);

    public static class Time
    {
        public static float time;
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0, 1);
        }
    }

    public enum KeyCode
    {
        F3
    }

    public static class Input
    {
        public static KeyCode? keyDown;

        public static bool GetKeyDown(KeyCode key)
        {
            return keyDown == key;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json here handles public fields and properties but no private fields;
        /// Unity's JsonUtility handles public and [SerializeField] fields and no properties.
        /// </summary>
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, _options);
        }

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), _options);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Image : Component
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
