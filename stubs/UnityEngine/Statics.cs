// Stand-in for the Unity engine (not the real engine): Time, Random, Debug, Application, Screen, Input, KeyCode.
using System;

namespace UnityEngine
{
    /// <summary>Clocks that advance with Host.Frame, not with the wall clock.</summary>
    public static class Time
    {
        /// <summary>Length of the current (or last) frame in seconds.</summary>
        public static float deltaTime
        {
            get { return Engine.deltaTime; }
        }

        /// <summary>Game time since Host.Reset: the sum of all frame lengths.</summary>
        public static float realtimeSinceStartup
        {
            get { return (float)Engine.clock; }
        }
    }

    public static class Random
    {
        /// <summary>An int from min up to, but not including, max (min when max &lt;= min).</summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : Engine.random.Next(min, max);
        }

        /// <summary>A float from min to max, both included.</summary>
        public static float Range(float min, float max)
        {
            double unit = Engine.random.Next() / (double)(int.MaxValue - 1);
            return (float)(min + (max - min) * unit);
        }
    }

    /// <summary>Writes to Host.Log.</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Host.Log.Add(message != null ? message.ToString() : "Null");
        }

        public static void LogWarning(object message)
        {
            Host.Log.Add("Warning: " + (message != null ? message.ToString() : "Null"));
        }

        public static void LogException(Exception exception)
        {
            Engine.LogException(exception);
        }
    }

    public static class Application
    {
        public static bool isEditor
        {
            get { return Host.IsEditor; }
        }

        /// <summary>False in edit mode: then only [ExecuteInEditMode] scripts get Awake, Start and Update.</summary>
        public static bool isPlaying
        {
            get { return Host.IsPlaying; }
        }

        public static bool runInBackground
        {
            get { return Engine.runInBackground; }
            set { Engine.runInBackground = value; }
        }

        /// <summary>True for levels added with Host.AddLevel.</summary>
        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return Engine.LevelIndex(levelName) >= 0;
        }

        /// <summary>Loads the level at the end of the frame (see Host.AddLevel).</summary>
        public static void LoadLevel(string name)
        {
            if (Engine.LevelIndex(name) < 0)
            {
                Debug.LogWarning("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Engine.pendingLevel = name;
        }
    }

    public static class Screen
    {
        public static int width
        {
            get { return Engine.screenWidth; }
        }

        public static int height
        {
            get { return Engine.screenHeight; }
        }

        public static bool lockCursor
        {
            get { return Engine.lockCursor; }
            set { Engine.lockCursor = value; }
        }
    }

    /// <summary>Reads the input that Host sets (MousePosition, SetAxis, SetKey, SetMouseButton).</summary>
    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return Host.MousePosition; }
        }

        public static float GetAxis(string axisName)
        {
            float value;
            return axisName != null && Engine.axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static bool GetKey(KeyCode key)
        {
            return Engine.keys.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return Engine.mouseButtons.Contains(button);
        }
    }

    public enum KeyCode
    {
        None = 0,
        RightShift = 303,
        LeftShift = 304,
    }
}
