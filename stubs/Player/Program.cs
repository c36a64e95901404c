// The program's start: stands in for the Unity player. It holds the scene table (which root objects each of the
// game's scenes holds), starts the local stand-ins of the game's servers, loads scene 0 and runs frames at about
// 30 a second, reading typed commands (a player's taps) on standard input: tree [path], click <path>,
// call <path> <Component>.<Method> [args], wait <seconds>, gameserver stop|start, quit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        private const float FrameTime = 1f / 30f;

        public static int Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Program).Assembly));
            // The battle connection's byte dumps of each message are left out; the handled messages are logged.
            foreach (string wire in new[] { "ZeusTutorialGame", "TutorialServerConnection", "ServerConnection" })
            {
                ((log4net.Repository.Hierarchy.Logger)log4net.LogManager.GetLogger(typeof(Program).Assembly, wire).Logger).Level = log4net.Core.Level.Info;
            }
            string home = Environment.GetEnvironmentVariable("ZEUS_DATA_DIR");
            if (string.IsNullOrEmpty(home))
            {
                home = Path.Combine(Folders.Repository(), ".zeus");
            }
            Directory.CreateDirectory(home);
            Application.persistentDataPath = Path.Combine(home, "client");

            var backend = new Backend(Folders.Data(), Path.Combine(home, "backend"));
            backend.Start();
            var gameServer = new GameServer(Folders.Data(), backend);
            gameServer.Start();

            SceneTable.Register();
            SceneManager.LoadScene(0);

            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                commands.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            var taps = new Taps(gameServer);
            var clock = Stopwatch.StartNew();
            double nextFrame = 0;
            double waitUntil = 0;
            while (!PlayerLoop.QuitRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                if (now < nextFrame)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(nextFrame - now));
                }
                PlayerLoop.Step(FrameTime);
                nextFrame += FrameTime;

                if (Time.unscaledTime < waitUntil)
                {
                    continue;
                }
                while (commands.TryTake(out string command))
                {
                    float wait = taps.Run(command);
                    if (wait > 0)
                    {
                        waitUntil = Time.unscaledTime + wait;
                        break;
                    }
                }
                if (commands.IsCompleted && Time.unscaledTime >= waitUntil)
                {
                    break;
                }
            }
            gameServer.Stop();
            backend.Stop();
            PlayerPrefs.Save();
            return 0;
        }
    }
}
