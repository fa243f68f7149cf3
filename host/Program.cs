/*
 * Reads the arguments, registers the scenes and loads the chosen scene. It then gives every
 * standard-input line to one CommandReader until end of input, and exits with 1 when
 * EngineLoop.ErrorCount is not zero.
 */
using System;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The start: dotnet run --project host -- [--seed N] SceneName, then commands on standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = "Level1";
            for (int i = 0; i < args.Length; i++)
            {
                // A final --seed with no value after it becomes the scene name. A plain argument
                // replaces any earlier one, and a seed that is not an integer makes int.Parse
                // throw before any scene loads.
                if (args[i] == "--seed" && i + 1 < args.Length)
                {
                    UnityEngine.Random.InitState(int.Parse(args[++i]));
                }
                else
                {
                    scene = args[i];
                }
            }

            Scenes.RegisterAll();
            var reader = new CommandReader();
            reader.Execute("load " + scene);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                reader.Execute(line);
            }

            return EngineLoop.ErrorCount == 0 ? 0 : 1;
        }
    }
}
