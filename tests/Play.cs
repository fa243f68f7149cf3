using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs play scripts (tests/plays) through the host's command reader, on a fresh engine with
    /// the map level given, nothing bought, and a fixed seed. Returns what was printed.
    /// </summary>
    static class Play
    {
        public static string Start(string scene, int mapLevel = 1)
        {
            EngineLoop.Reset();
            PluginManager.AnswerPaidForTests(false);
            BaseFrame.PresentPopupController.AllPresentGot = false;
            UnityEngine.Random.InitState(1);
            BaseFrame.UnlockManager.instance.SetMapLevel(mapLevel);
            return Commands("load " + scene);
        }

        public static string Commands(params string[] lines)
        {
            var output = new StringWriter();
            EngineLoop.Out = output;
            var reader = new CommandReader();
            foreach (var line in lines)
            {
                reader.Execute(line);
            }

            return output.ToString();
        }

        public static string Script(string name) =>
            Commands(File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "plays", name)));
    }
}
