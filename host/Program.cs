// The start. Unity would load the game's first scene and call the MonoBehaviours in it; the scenes are not in
// this repository, so this program plays the engine's part at start-up and no more: it runs the game's
// [RuntimeInitializeOnLoadMethod] methods, steps frames, and exits 0, or 1 if the game threw.
// Options: --frames N (frames to step, default 120).
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = 120;
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
        }

        var game = typeof(UpdateRunner).Assembly;
        StandIn.RunInitializeOnLoadMethods(game, RuntimeInitializeLoadType.BeforeSceneLoad);
        StandIn.RunInitializeOnLoadMethods(game, RuntimeInitializeLoadType.AfterSceneLoad);

        int updates = 0;
        UpdateRunner.UpdateCallback += () => updates++;
        StandIn.Step(frames);

        Debug.Log(string.Format("Host: {0} frames stepped, {1:F2} s of game time, UpdateRunner ran {2} updates.", Time.frameCount, Time.time, updates));
        if (StandIn.Exceptions.Count > 0)
        {
            Console.Error.WriteLine("Host: the game threw " + StandIn.Exceptions.Count + " exception(s).");
            return 1;
        }
        return updates == frames ? 0 : 1;
    }
}
