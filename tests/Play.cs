using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GameServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the example does, with frames stepped without pacing.</summary>
static class Play
{
    public static readonly GameServicesServer Server = new GameServicesServer(IE_DataServices.s_RegisterKey, IE_DataServices.s_LoginKey, IE_DataServices.s_LevelDataKey);
    static int mark;
    static readonly string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

    /// <summary>A fresh install (or, with fresh false, the next start) with the saved level and control set first.</summary>
    public static GameScene Start(int level = 2, int control = 0, bool fresh = true, bool press = true, string api = null, Action loaded = null)
    {
        Host.Reset();
        mark = Server.Served().Length;
        Environment.SetEnvironmentVariable("GAME_DATA", data);
        if (fresh && Directory.Exists(data)) Directory.Delete(data, true);
        IE_DataServices.s_ApiUri = api ?? Server.ApiUri;
        if (fresh)
        {
            PlayerPrefs.SetInt("level", level);
            PlayerPrefs.SetInt("control", control);
        }
        var scene = GameScene.Build();
        Host.Load();
        loaded?.Invoke();
        scene.Frames(1);
        if (press) Assert.True(scene.Press("start"));
        return scene;
    }

    public static void Until(this GameScene scene, Func<bool> done, float seconds = 30)
    {
        for (int i = 0; i < seconds * 60 && !done(); i++) scene.Frames(1);
        Assert.True(done());
    }

    public static Vector3 At(this GameScene scene) => scene.player.transform.position;
    public static CharacterControllerScript Player => CharacterControllerScript.instance;
    public static T Field<T>(object target, string name) => GameScene.Get<T>(target, name);
    public static GameObject Panel(string name) => Field<GameObject>(GameManager.instance, name);
    public static GameObject Element(int level, int index) => LevelManager.instance.levels[level].transform.GetChild(index).gameObject;
    public static bool Logged(string text) => Host.log.Any(l => l != null && l.Contains(text));
    /// <summary>Whether the server stand-in has served such a request since this start.</summary>
    public static bool Served(string text) => Server.Served().Skip(mark).Any(l => l.Contains(text));

    /// <summary>Kills the player the way an obstacle hit does.</summary>
    public static void GameOver() => Player.StartCoroutine(GameManager.instance.GameOver());
}

/// <summary>A test's own HTTP responder that answers the requests with the given statuses in turn, the last one from then on.</summary>
sealed class Responder : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    /// <summary>Each request served, as method, path with query, and its eduKey header.</summary>
    public readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
    public readonly string uri;

    public Responder(params int[] statuses)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        uri = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(uri);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                context.Response.StatusCode = statuses[Math.Min(requests.Count, statuses.Length - 1)];
                requests.Enqueue($"{context.Request.HttpMethod} {context.Request.RawUrl} {context.Request.Headers["eduKey"]}");
                context.Response.Close();
            }
        });
    }

    public void Dispose() => listener.Close();
}
