using System;
using System.Globalization;
using GameServices;
using UnityEngine;

/// <summary>
/// Starts the game: the game-services stand-in, the scene, then one typed command a line.
/// </summary>
public static class Program
{
    const string Usage = "commands: wait S | tap X Y | drag X1 Y1 X2 Y2 | press NAME | slider music|effect V | focus on|off | state | quit";

    public static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        using var server = new GameServicesServer(IE_DataServices.s_RegisterKey, IE_DataServices.s_LoginKey, IE_DataServices.s_LevelDataKey);
        // GAME_API points the game at another address, e.g. a closed port to play offline.
        IE_DataServices.s_ApiUri = Environment.GetEnvironmentVariable("GAME_API") ?? server.ApiUri;
        Console.WriteLine("game-services stand-in at " + server.ApiUri + ", game uses " + IE_DataServices.s_ApiUri);
        var scene = GameScene.Build();
        scene.paced = true;
        Host.Load();
        scene.Frames(1);
        Console.WriteLine(Usage);
        Console.WriteLine(scene.State());

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            int hash = line.IndexOf('#');
            var words = (hash >= 0 ? line.Substring(0, hash) : line).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "quit") break;
            try
            {
                if (!Run(scene, words)) Console.WriteLine(Usage);
            }
            catch (FormatException)
            {
                Console.WriteLine(Usage);
            }
            Console.WriteLine(scene.State());
        }
        Host.Quit();
        Console.WriteLine("quit");
    }

    static float F(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    static bool Run(GameScene scene, string[] w)
    {
        switch (w[0])
        {
            case "wait" when w.Length == 2: scene.Wait(F(w[1])); return true;
            case "tap" when w.Length == 3: scene.Tap(F(w[1]), F(w[2])); return true;
            case "drag" when w.Length == 5: scene.Drag(F(w[1]), F(w[2]), F(w[3]), F(w[4])); return true;
            case "press" when w.Length == 2:
                if (!scene.Press(w[1])) Console.WriteLine($"({w[1]} is not on screen)");
                return true;
            case "slider" when w.Length == 3:
                if (!scene.Slide(w[1], F(w[2]))) Console.WriteLine($"({w[1]} slider is not on screen)");
                return true;
            case "focus" when w.Length == 2 && (w[1] == "on" || w[1] == "off"):
                Host.Focus(w[1] == "on");
                scene.Frames(1);
                return true;
            case "state" when w.Length == 1: return true;
            default: return false;
        }
    }
}
