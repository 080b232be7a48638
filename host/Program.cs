// The start. Unity would load the game's first scene and call the MonoBehaviours in it; the scenes are not in
// this repository, so this program plays the engine's part and no more: it runs the game's
// [RuntimeInitializeOnLoadMethod] methods, creates the boot scene's objects (FlowManager first), steps frames while
// the flow walks the screens, loads the game scene's objects when the flow loads it (GameSceneLoader), touches the
// buttons a player taps (--tap), says whether the device has a network (--online), prints the game's log, the screens
// with what they show, a run's toasts, banners and end, and exits 0, 1 if the game threw or never reached its first screen,
// or 2 if a tapped button was not there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BBDrift.Scenes;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameModes.Bosses;
using TelraTia.BBDrift.GameOver;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;
using UnityEngine;

public static class Program
{
    private const string HELP = @"Usage: dotnet run --project host -- [options]
  --frames N       frames to play after the boot, and at most to wait for each tap's button (default 120;
                   1/60 s each, 1/20 s in a run)
  --seconds S      or the seconds to play (of real time: a paused run's too)
  --action KEY     a flow action to trigger once the first screen is reached, e.g. GO_TO_GAME_SCENE
  --steer X,X@T    in a run, the finger held at X of the screen's width, 0 (left) to 1 (right), or lifted
                   (-), each from its second T of the run on (real time: a paused run's too); default 0.5.
                   Lifting the finger pauses the run, holding it again resumes it
  --tap NAME       once the screen has settled, touch its active button NAME (in a run, once the button
                   shows), then let the flow settle; may be given several times, played in order
  --drag X,X       once the screen has settled, a finger slid across the screen's middle from X to X of its
                   width (0 to 1), then the flow let settle; played in order with the taps
  --save DIR       the device's save folder (PlayerPrefs); a second start with it continues the first;
                   without it, the start is a first launch and leaves no save
  --online         the device has a network (without it, it has none)
  --help           this text";

    private const float RUN_FRAME_LENGTH = 0.05f;
    /// <summary>Frames a screen is left to settle: its buttons appear, its taps' flow actions begin.</summary>
    private const int SETTLE_FRAMES = 30;
    private const int TAP_FINGER = 1;
    private const int DRAG_FRAMES = 20;

    private static FlowManager s_Flow;
    private static GameSceneLoader s_GameScene;
    private static List<(float At, float? X)> s_Steer;
    private static bool s_WasPaused;
    private static bool s_WasToastShown;
    private static string s_BannerText;
    // The toasts panel's state, which it keeps to itself.
    private static readonly FieldInfo s_ToastIsShowing = typeof(NotificationPanel).GetField("m_PanelIsShowing", BindingFlags.Instance | BindingFlags.NonPublic);
    private static string s_Mode;
    private static string s_BossMode;
    private static string s_Boss;
    private static (float Seconds, int Frames) s_Budget;
    private static bool s_RunPrinted;
    private static bool s_ScreenChanged;
    private static int s_ScreensPrinted;

    private class ScreenLog : IObserver
    {
        public void OnNotify(ISubject subject, object args)
        {
            ViewNodeLog(((FlowManager)subject).CurrentViewNode);
            s_ScreenChanged = true;
        }
    }

    public static int Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        // The taps and drags, in order: the option's name and its value.
        var taps = new List<(string Option, string Value)>();
        bool online = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--help")
            {
                Console.WriteLine(HELP);
                return 0;
            }
            if (args[i] == "--online")
            {
                online = true;
                continue;
            }
            if (!args[i].StartsWith("--") || i + 1 >= args.Length)
            {
                Console.Error.WriteLine("Unknown option " + args[i] + ".\n" + HELP);
                return 2;
            }
            if (args[i] == "--tap" || args[i] == "--drag")
            {
                taps.Add((args[i], args[++i]));
                continue;
            }
            options[args[i].Substring(2)] = args[++i];
        }
        var steer = new List<(float At, float? X)>();
        foreach (string position in (options.TryGetValue("steer", out string steerText) ? steerText : "0.5").Split(','))
        {
            string[] parts = position.Split('@');
            steer.Add((parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : 0f, parts[0] == "-" ? null : float.Parse(parts[0], CultureInfo.InvariantCulture)));
        }
        string save = options.TryGetValue("save", out string saveText) ? Path.GetFullPath(saveText) : Path.Combine(Path.GetTempPath(), "bbdrift-" + Guid.NewGuid().ToString("N"));
        StandIn.Reset(save);
        StandIn.SetInternetReachable(online);

        Assembly game = typeof(UpdateRunner).Assembly;
        StandIn.RunInitializeOnLoadMethods(game, RuntimeInitializeLoadType.BeforeSceneLoad);
        FlowManager flow = BootScene.Build();
        StandIn.RunInitializeOnLoadMethods(game, RuntimeInitializeLoadType.AfterSceneLoad);
        var gameScene = new GameSceneLoader();
        flow.RegisterObserver(new ScreenLog());
        TelraTia.BBDrift.GameEvents.GameEventDispatcher.AddEventHandler<TelraTia.BBDrift.GameModes.Bosses.BossTriggeredEvent>(boss =>
        {
            // (The boss's zone tells of it on each entry into it: printed once a mode.)
            if (s_BossMode != s_Mode)
            {
                s_BossMode = s_Mode;
                s_Boss = boss.BossName;
                Console.WriteLine("Host: boss " + boss.BossName + " comes in");
            }
        });

        if (!StandIn.StepUntil(() => flow.CurrentView != null && !flow.IsBusy, 600))
        {
            Console.Error.WriteLine("Host: the flow never reached its first screen.");
            return 1;
        }
        bool timed = options.TryGetValue("seconds", out string secondsText);
        s_Budget = (timed ? float.Parse(secondsText, CultureInfo.InvariantCulture) : 0f, options.TryGetValue("frames", out string framesText) ? int.Parse(framesText) : 120);
        s_Flow = flow;
        s_GameScene = gameScene;
        s_Steer = steer;
        s_RunPrinted = false;
        s_WasPaused = false;
        s_Mode = null;
        PrintChanges();
        if (options.TryGetValue("action", out string action))
        {
            flow.TriggerAction(action);
            Play(() => !flow.IsBusy);
        }
        foreach ((string option, string tap) in taps)
        {
            int idleFrames = 0;
            if (option == "--drag")
            {
                Play(() => IsIdle() && ++idleFrames > SETTLE_FRAMES);
                string[] xs = tap.Split(',');
                Drag(float.Parse(xs[0], CultureInfo.InvariantCulture), float.Parse(xs[1], CultureInfo.InvariantCulture));
            }
            else
            {
                UIButton button = null;
                // In a run the button may come later (after a death); on a menu it is there once the screen has settled.
                if (!Play(() => IsIdle() && ((button = FindButton(tap)) != null || (!IsInRun() && ++idleFrames > SETTLE_FRAMES))) || button == null)
                {
                    Console.Error.WriteLine("Host: no button " + tap + " on " + (flow.CurrentViewNode != null ? flow.CurrentViewNode.Key : "(none)"));
                    return 2;
                }
                Touch(tap, button);
            }
            int settledFrames = 0;
            int screensPrinted = s_ScreensPrinted;
            Play(() => (settledFrames = IsIdle() ? settledFrames + 1 : 0) > SETTLE_FRAMES);
            if (s_ScreensPrinted == screensPrinted)
            {
                PrintScreen();
            }
            // A run that goes on (with a backup) has an end of its own to print.
            if (IsInRun() && flow.CurrentView == null)
            {
                s_RunPrinted = false;
            }
        }
        // The play goes on until the run's end, if any, when it is not the taps' walk through the menus.
        if (taps.Count == 0 || IsInRun())
        {
            Play(() => s_RunPrinted && IsRunEnd(flow.CurrentView));
        }

        Debug.Log(string.Format(CultureInfo.InvariantCulture, "Host: {0} frames, {1:F2} s of game time; coins {2}, crystals {3}",
            Time.frameCount, Time.time, PlayerFunds.GetAmount<SoftCurrency>(), PlayerFunds.GetAmount<HardCurrency>()));
        Application.Quit();
        if (saveText == null)
        {
            Directory.Delete(save, true);
        }
        if (StandIn.Exceptions.Count > 0)
        {
            Console.Error.WriteLine("Host: the game threw " + StandIn.Exceptions.Count + " exception(s).");
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Plays frames until <paramref name="until"/> holds (true) or the budget of <c>--seconds</c> (of real time, a
    /// paused run included) or <c>--frames</c> is spent (false).
    /// </summary>
    private static bool Play(Func<bool> until)
    {
        float start = Time.unscaledTime;
        for (int frame = 0; s_Budget.Seconds > 0f ? Time.unscaledTime - start < s_Budget.Seconds : frame < s_Budget.Frames; frame++)
        {
            if (until())
            {
                return true;
            }
            Frame(null);
        }
        return until();
    }

    /// <summary>
    /// A frame: in a run the player's finger steers and the run's physics plays; on a menu the frame just passes. A
    /// tap's finger is on the screen too, if given. A screen reached is printed once open.
    /// </summary>
    private static void Frame(Touch? tap)
    {
        if (IsInRun() && s_Flow.CurrentView == null)
        {
            float runTime = Time.unscaledTime - s_GameScene.LoadedAt;
            s_GameScene.Drive(s_Steer.FindLast(position => position.At <= runTime).X, RUN_FRAME_LENGTH, tap);
            GameModeState state = s_GameScene.Run.Modes != null ? s_GameScene.Run.Modes.CurrentGameModeState : null;
            string mode = state != null ? state.m_GameModeStateId + " " + state.CurrentBiome : null;
            if (mode != null && mode != s_Mode)
            {
                s_Mode = mode;
                Console.WriteLine("Host: mode " + mode);
            }
            NotificationPanel toasts = UnityEngine.Object.FindObjectOfType<NotificationPanel>();
            bool toastShown = toasts != null && (bool)s_ToastIsShowing.GetValue(toasts);
            if (toastShown && !s_WasToastShown)
            {
                PrintScreen("the toast", toasts.transform);
            }
            s_WasToastShown = toastShown;
            InGameInfoPanel banner = UnityEngine.Object.FindObjectOfType<InGameInfoPanel>();
            string bannerText = banner != null ? banner.GetComponentInChildren<TMPro.TextMeshPro>().text : null;
            if (!string.IsNullOrEmpty(bannerText) && bannerText != s_BannerText)
            {
                PrintScreen("the banner", banner.transform);
            }
            s_BannerText = bannerText;
            PauseController pause = InGameServiceLocator.IsInstanceNull ? null : InGameServiceLocator.Instance.GetService<PauseController>();
            if (pause != null && pause.IsPaused != s_WasPaused)
            {
                s_WasPaused = pause.IsPaused;
                Console.WriteLine("Host: the run " + (pause.IsPaused ? "is paused" : "goes on"));
                PauseMenu menu = UnityEngine.Object.FindObjectOfType<PauseMenu>();
                if (menu != null)
                {
                    PrintScreen("the pause menu", menu.transform);
                }
            }
        }
        else
        {
            StandIn.SetTouches(tap != null ? new[] { tap.Value } : new Touch[0]);
            StandIn.Step();
        }
        PrintChanges();
    }

    /// <summary>A screen reached, once the flow has opened it: what it shows, after the run's end on the screen a run ends on.</summary>
    private static void PrintChanges()
    {
        if (s_ScreenChanged && !s_Flow.IsBusy && s_Flow.CurrentView != null)
        {
            s_ScreenChanged = false;
            if (!s_RunPrinted && IsRunEnd(s_Flow.CurrentView))
            {
                s_RunPrinted = true;
                PrintRun(s_Flow.CurrentView);
            }
            PrintScreen();
        }
    }

    /// <summary>The screen a run ends on: the continue popup, or a boss's crate.</summary>
    private static bool IsRunEnd(View view)
    {
        return view is GameOverContinuePopupView || (view is TelraTia.BBDrift.Crate.CrateRewardView && view.Parameters.ContainsKey("IN_GAME_RUN_DATA_KEY"));
    }

    private static bool IsInRun()
    {
        return TelraTia.BBDrift.ExecutionOrder.ExecutionOrderParent.IsGameSceneRunning;
    }

    /// <summary>The flow is on a screen, or in a run, goes nowhere, and the screen takes touches (no sequence holds them).</summary>
    private static bool IsIdle()
    {
        return !s_Flow.IsBusy && (s_Flow.CurrentView != null || IsInRun()) && TouchManager.Instance.IsHandlingTouches;
    }

    /// <summary>
    /// The active button that takes touches, named <paramref name="name"/>, or ending that path of names (such as
    /// COIN_PACK_1/m_BuyButton): on the screen on top first, else anywhere it shows.
    /// </summary>
    private static UIButton FindButton(string name)
    {
        UIButton found = null;
        foreach (UIButton button in UnityEngine.Object.FindObjectsOfType<UIButton>())
        {
            string path = button.name;
            for (Transform parent = button.transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }
            Collider collider = button.GetComponent<Collider>();
            if (("/" + path).EndsWith("/" + name) && button.isActiveAndEnabled && button.m_IsEnabled && collider != null && collider.enabled
                && (found == null || (s_Flow.CurrentView != null && button.transform.IsChildOf(s_Flow.CurrentView.transform))))
            {
                found = button;
            }
        }
        return found;
    }

    /// <summary>
    /// A finger put down on the button's spot of the screen (as the GUI camera shows it) and lifted on the next frame:
    /// the game's touch manager gives it to what lies there.
    /// </summary>
    private static void Touch(string tap, UIButton button)
    {
        Debug.Log("Host: tap " + tap);
        Vector2 position = CameraManager.Instance.GUICamera.WorldToScreenPoint(button.GetComponent<Collider>().bounds.center);
        Frame(new Touch { fingerId = TAP_FINGER, position = position, phase = TouchPhase.Began, tapCount = 1 });
        Frame(new Touch { fingerId = TAP_FINGER, position = position, phase = TouchPhase.Ended, tapCount = 1 });
    }

    /// <summary>A finger put down at <paramref name="from"/> of the screen's width, on its middle, slid to <paramref name="to"/> and lifted.</summary>
    private static void Drag(float from, float to)
    {
        Debug.Log(string.Format(CultureInfo.InvariantCulture, "Host: drag {0} to {1}", from, to));
        var position = new Vector2(from * Screen.width, Screen.height / 2f);
        var step = new Vector2((to - from) * Screen.width / DRAG_FRAMES, 0f);
        Frame(new Touch { fingerId = TAP_FINGER, position = position, phase = TouchPhase.Began });
        for (int i = 0; i < DRAG_FRAMES; i++)
        {
            position += step;
            Frame(new Touch { fingerId = TAP_FINGER, position = position, deltaPosition = step, phase = TouchPhase.Moved });
        }
        Frame(new Touch { fingerId = TAP_FINGER, position = position, phase = TouchPhase.Ended });
    }

    /// <summary>What a player reads: the texts that the screen on top shows (in a run, the run's), and the player's funds.</summary>
    private static void PrintScreen()
    {
        bool onScreen = s_Flow.CurrentView != null;
        PrintScreen(onScreen ? "screen " + s_Flow.CurrentViewNode.Key : "the run", onScreen ? s_Flow.CurrentView.transform : null);
    }

    /// <summary>The texts shown under <paramref name="root"/> (everywhere, if null), and the player's funds.</summary>
    private static void PrintScreen(string what, Transform root)
    {
        s_ScreensPrinted++;
        Console.WriteLine("Host: " + what + " shows:");
        foreach (Component text in UnityEngine.Object.FindObjectsOfType<Component>())
        {
            string shown = text is TMPro.TMP_Text tmp && tmp.enabled ? tmp.text : text is TextMesh mesh ? mesh.text : null;
            if (!string.IsNullOrEmpty(shown) && (root == null || text.transform.IsChildOf(root)))
            {
                Console.WriteLine("Host:   " + text.name + ": " + shown.Replace("\n", " "));
            }
        }
        Console.WriteLine(string.Format("Host: coins {0}, crystals {1}, fuel {2}",
            PlayerFunds.GetAmount<SoftCurrency>(), PlayerFunds.GetAmount<HardCurrency>(), PlayerFunds.GetAmount<Fuel>()));
    }

    private static void ViewNodeLog(FlowManager.ViewNode node)
    {
        Console.WriteLine("Host: screen " + (node != null ? node.Key : "(none)"));
    }

    /// <summary>The run's end, as the screen it ends on was handed it.</summary>
    private static void PrintRun(View popup)
    {
        var data = (GameOverPopupView.GameOverData)popup.Parameters["IN_GAME_RUN_DATA_KEY"];
        Console.WriteLine(string.Format("Host: run over: distance {0}, score {1}, coins collected {2}", data.DistanceTravelled, data.TotalScore, data.SoftCurrencyCollected));
        if (s_Boss != null)
        {
            // How the boss's fight ended: the boss beaten (its crate), or the car destroyed (the continue popup).
            Console.WriteLine("Host: boss " + s_Boss + (popup is GameOverContinuePopupView ? " wins: the car is destroyed" : " is beaten: its crate"));
        }
    }
}
