// The start: a console program playing the engine's part (runtime initializers, scenes, frames, keys); see README.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

/// <summary>
/// The engine's part of a start: runs the game's runtime initializers, loads the first scene ("splash"), runs frames and
/// presses the keys it is given. What the game logs goes to stdout/stderr.
/// Usage: host [--frames N] [--key FRAME:KeyCode]...  (a key is held from that frame for one frame)
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        int frames = 600;
        var keys = new List<KeyValuePair<int, KeyCode>>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
            else if (args[i] == "--key")
            {
                string[] parts = args[i + 1].Split(':');
                keys.Add(new KeyValuePair<int, KeyCode>(int.Parse(parts[0]), Enum.Parse<KeyCode>(parts[1])));
            }
            else { Console.Error.WriteLine("usage: host [--frames N] [--key FRAME:KeyCode]..."); return 2; }
        }

        StartScenes.Register();
        RaceScene.RegisterAll();
        PlayerLoop.RunInitializers(typeof(InputHandler).Assembly);
        SceneManager.LoadScene(0);

        int frame = 0;
        for (; frame < frames && !PlayerLoop.QuitRequested; frame++)
        {
            foreach (var key in keys)
            {
                if (key.Key == frame) Keys.Press(key.Value);
                else if (key.Key == frame - 1) Keys.Release(key.Value);
            }
            PlayerLoop.Frame();
        }

        Console.WriteLine(PlayerLoop.QuitRequested
            ? $"[host] the game asked to quit at frame {frame}; scenes: {LoadedScenes()}"
            : $"[host] ran {frame} frames; scenes: {LoadedScenes()}");
        return 0;
    }

    static string LoadedScenes()
    {
        var names = new List<string>();
        for (int i = 0; i < SceneManager.sceneCount; i++) names.Add(SceneManager.GetSceneAt(i).name);
        return string.Join(", ", names);
    }
}
