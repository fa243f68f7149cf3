using System.IO;
using System.Linq;
using BaseFrame;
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
            Scenes.RegisterAll();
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

        /// <summary>
        /// Gives a tool a second target beside its first, at target + "2" under the same parent,
        /// as a scene may give a tool several.
        /// </summary>
        public static void AddSecondTarget(string tool, string target)
        {
            var first = GameObject.Find(target).transform;
            var second = Kit.Target(Kit.Obj(first.name + "2", first.parent, first.localPosition.x + 1f, first.localPosition.y));
            var trigger = GameObject.Find(tool).GetComponent<CollisionTriggerTool>();
            trigger.colliders = trigger.colliders.Append(second).ToArray();
        }

        /// <summary>Runs a play script, or its lines before the first that starts with until.</summary>
        public static string Script(string name, string until = null) =>
            Commands(File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "plays", name))
                .TakeWhile(line => until == null || !line.StartsWith(until)).ToArray());
    }
}
