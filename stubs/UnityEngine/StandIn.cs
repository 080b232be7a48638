// Not a Unity API: the one entry through which the start (host/) and the tests play the engine's part.
// It runs the game's [RuntimeInitializeOnLoadMethod] methods, steps frames, resets the world between tests,
// sets the input a player would give, and lists the exceptions the game threw inside the engine's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class StandIn
    {
        public const float DEFAULT_FRAME_LENGTH = 1f / 60f;

        /// <summary>Exceptions the game threw inside messages, coroutines and invokes (Unity logs them and goes on).</summary>
        public static IReadOnlyList<Exception> Exceptions => EngineLoop.s_Exceptions;

        /// <summary>Runs the static [RuntimeInitializeOnLoadMethod] methods of the assembly that have the given load type.</summary>
        public static void RunInitializeOnLoadMethods(Assembly assembly, RuntimeInitializeLoadType loadType)
        {
            IEnumerable<MethodInfo> methods = assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == loadType);
            foreach (MethodInfo method in methods)
            {
                try
                {
                    method.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    EngineLoop.Report(e.InnerException ?? e);
                }
            }
        }

        /// <summary>Steps the given number of frames, each of the given unscaled length in seconds.</summary>
        public static void Step(int frames = 1, float deltaTime = DEFAULT_FRAME_LENGTH)
        {
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.Step(deltaTime);
                Input.EndFrame();
            }
        }

        /// <summary>Steps frames until the condition holds; false if it never did within maxFrames.</summary>
        public static bool StepUntil(Func<bool> condition, int maxFrames, float deltaTime = DEFAULT_FRAME_LENGTH)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step(1, deltaTime);
            }
            return condition();
        }

        /// <summary>Destroys every object and resets the clocks, input and registered assets; PlayerPrefs then live under persistentDataPath.</summary>
        public static void Reset(string persistentDataPath = null)
        {
            EngineLoop.Reset();
            Input.Reset();
            Resources.ClearRegistered();
            AssetBundle.ClearRegistered();
            Physics2D.Reset();
            Application.platform = RuntimePlatform.Android;
            Application.internetReachability = NetworkReachability.NotReachable;
            if (persistentDataPath != null) Application.persistentDataPath = persistentDataPath;
            PlayerPrefs.Reload();
        }

        /// <summary>Makes an asset (a prefab, sprite, material...) loadable through Resources.Load at the given path.</summary>
        public static void RegisterResource(string path, Object asset) => Resources.Register(path, asset);

        /// <summary>Puts an asset into a bundle file so that AssetBundle.LoadFromFile of that file can load it.</summary>
        public static void RegisterBundleAsset(string bundleFileName, string assetName, Object asset) => AssetBundle.Register(bundleFileName, assetName, asset);

        /// <summary>Holds a key down from the next frame on; it reads as "down" during that frame.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.s_KeysHeld.Add(key);
            Input.s_KeysDown.Add(key);
        }

        public static void ReleaseKey(KeyCode key)
        {
            Input.s_KeysHeld.Remove(key);
            Input.s_KeysUp.Add(key);
        }

        /// <summary>Sets the touches that Input reports until they are set again.</summary>
        public static void SetTouches(params Touch[] touches) => Input.s_Touches = touches ?? new Touch[0];

        public static void SetPlatform(RuntimePlatform platform) => Application.platform = platform;

        /// <summary>Whether the device has a network; there is none unless the start or a test says so.</summary>
        public static void SetInternetReachable(bool reachable)
            => Application.internetReachability = reachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        /// <summary>The app loses or regains the focus, as on a phone: OnApplicationFocus to every active script.</summary>
        public static void SetFocus(bool hasFocus)
        {
            Application.RaiseFocus(hasFocus);
            SendToAll("OnApplicationFocus", hasFocus);
        }

        /// <summary>The app goes to the background or comes back: OnApplicationPause to every active script.</summary>
        public static void SetPaused(bool paused) => SendToAll("OnApplicationPause", paused);

        private static void SendToAll(string message, bool value)
        {
            foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (mb.isActiveAndEnabled) Messages.Send(mb, message, value);
            }
        }
    }
}
