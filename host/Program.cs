// The start. Unity would load the game's first scene and call the MonoBehaviours in it; the scenes are not in
// this repository, so this program plays the engine's part and no more: it runs the game's
// [RuntimeInitializeOnLoadMethod] methods, creates the boot scene's objects (FlowManager first), steps frames while
// the flow walks the screens, loads the game scene's objects when the flow loads it (GameSceneLoader), prints the
// game's log, the screens and a run's end, and exits 0, or 1 if the game threw or never reached its first screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BBDrift.Scenes;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.GameOver;
using TelraTia.BBDrift.Configs;
using TelraTia.UnityIAP;
using UnityEngine;

public static class Program
{
    private const string HELP = @"Usage: dotnet run --project host -- [options]
  --frames N       frames to play after the boot (default 120; 1/60 s each, 1/20 s in a run)
  --seconds S      or the seconds of game time to play
  --action KEY     a flow action to trigger once the first screen is reached, e.g. GO_TO_GAME_SCENE
  --steer X        in a run, the finger held at X of the screen's width, 0 (left) to 1 (right); default 0.5
  --save DIR       the device's save folder (PlayerPrefs); a second start with it continues the first;
                   without it, the start is a first launch and leaves no save
  --help           this text";

    private const float RUN_FRAME_LENGTH = 0.05f;

    private class ScreenLog : IObserver
    {
        public void OnNotify(ISubject subject, object args)
        {
            ViewNodeLog(((FlowManager)subject).CurrentViewNode);
        }
    }

    public static int Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--help")
            {
                Console.WriteLine(HELP);
                return 0;
            }
            if (!args[i].StartsWith("--") || i + 1 >= args.Length)
            {
                Console.Error.WriteLine("Unknown option " + args[i] + ".\n" + HELP);
                return 2;
            }
            options[args[i].Substring(2)] = args[++i];
        }
        float steer = options.TryGetValue("steer", out string steerText) ? float.Parse(steerText, CultureInfo.InvariantCulture) : 0.5f;
        string save = options.TryGetValue("save", out string saveText) ? Path.GetFullPath(saveText) : Path.Combine(Path.GetTempPath(), "bbdrift-" + Guid.NewGuid().ToString("N"));
        StandIn.Reset(save);

        Assembly game = typeof(UpdateRunner).Assembly;
        StandIn.RunInitializeOnLoadMethods(game, RuntimeInitializeLoadType.BeforeSceneLoad);
        FlowManager flow = BuildBootScene();
        StandIn.RunInitializeOnLoadMethods(game, RuntimeInitializeLoadType.AfterSceneLoad);
        var gameScene = new GameSceneLoader();
        flow.RegisterObserver(new ScreenLog());

        if (!StandIn.StepUntil(() => flow.CurrentView != null && !flow.IsBusy, 600))
        {
            Console.Error.WriteLine("Host: the flow never reached its first screen.");
            return 1;
        }
        if (options.TryGetValue("action", out string action))
        {
            flow.TriggerAction(action);
        }

        bool timed = options.TryGetValue("seconds", out string secondsText);
        float seconds = timed ? float.Parse(secondsText, CultureInfo.InvariantCulture) : 0f;
        int frames = options.TryGetValue("frames", out string framesText) ? int.Parse(framesText) : 120;
        float start = Time.time;
        for (int frame = 0; timed ? Time.time - start < seconds : frame < frames; frame++)
        {
            if (TelraTia.BBDrift.ExecutionOrder.ExecutionOrderParent.IsGameSceneRunning && flow.CurrentView == null)
            {
                gameScene.Drive(steer, RUN_FRAME_LENGTH);
            }
            else
            {
                StandIn.Step();
            }
            if (flow.CurrentView is GameOverContinuePopupView && !flow.IsBusy)
            {
                PrintRun(flow.CurrentView);
                break;
            }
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
    /// The boot scene's objects: the flow first, then the services the menus find in the scene, and the two cameras
    /// (the main one with the effect that freezes the frame); and the character select's prefab, which the flow loads.
    /// </summary>
    private static FlowManager BuildBootScene()
    {
        Prefabs.RegisterCharacterSelect();
        FlowManager flow = new GameObject("FlowManager").AddComponent<FlowManager>();
        UnityEngine.Object.DontDestroyOnLoad(flow.gameObject);
        foreach (Type service in new[] { typeof(AudioManager), typeof(TouchManager), typeof(Store), typeof(MissionDataManager), typeof(TelraTia.BBDrift.Common.ReferenceCounter),
            typeof(BudgeInternetReachability), typeof(TelraTia.MoreApps.MoreAppsManager), typeof(StoreConfigDataManager), typeof(SwrveComponent) })
        {
            UnityEngine.Object.DontDestroyOnLoad(new GameObject(service.Name).AddComponent(service).gameObject);
        }
        var cameras = new GameObject("CameraManager");
        UnityEngine.Object.DontDestroyOnLoad(cameras);
        cameras.SetActive(false);
        Camera main = Prefabs.Child<Camera>(cameras, "MainCamera");
        PlayerScene.SetField(main.gameObject.AddComponent<PostProcessEffect>(), "m_Camera", main);
        Prefabs.Fill(main.GetComponent<PostProcessEffect>());
        Camera gui = new GameObject("GUICamera").AddComponent<Camera>();
        gui.transform.SetParent(cameras.transform);
        CameraManager manager = cameras.AddComponent<CameraManager>();
        PlayerScene.SetField(manager, "m_MainCamera", main);
        PlayerScene.SetField(manager, "m_GUICamera", gui);
        cameras.SetActive(true);
        return flow;
    }

    private static void ViewNodeLog(FlowManager.ViewNode node)
    {
        Console.WriteLine("Host: screen " + (node != null ? node.Key : "(none)"));
    }

    /// <summary>The run's end, as the game-over popup was handed it.</summary>
    private static void PrintRun(View popup)
    {
        var parameters = (Dictionary<string, object>)typeof(View).GetField("m_Parameters", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(popup);
        var data = (GameOverPopupView.GameOverData)parameters["IN_GAME_RUN_DATA_KEY"];
        Console.WriteLine(string.Format("Host: run over: distance {0}, score {1}, coins collected {2}", data.DistanceTravelled, data.TotalScore, data.SoftCurrencyCollected));
    }
}
