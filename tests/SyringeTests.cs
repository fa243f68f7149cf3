/*
 * Checks, for three levels, that a syringe given a second target by the test runs only that
 * target's taps. After the first target is finished, the tool is dragged to the added target and
 * tapped again. The output from that second drag on must hold exactly one run of inject sounds,
 * plus the shiny sound. The tool must end up complete, with no engine errors.
 */
using System.Text.RegularExpressions;
using BaseFrame;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SyringeTests
    {
        /// <summary>
        /// A syringe whose scene gives it a second target: the taps on the second run that
        /// target's sequence alone, with nothing left over from the first.
        /// </summary>
        [Theory]
        [InlineData("Level2", 2, "Plate2/tool4", "", 1, "GameView/container/lisa/slots/inject/Target")]
        [InlineData("Level3", 3, "Plate2/tool4", "", 1, "GameView/container/Baby/slots/tear/Target")]
        [InlineData("Level5", 5, "Plate1/tool1", "/Plunger", 3, "GameView/container/fatboy/InjectTarget")]
        public void OnItsSecondTargetASyringeRunsThatTargetsTapsAlone(string scene, int mapLevel, string tool,
            string plunger, int taps, string target)
        {
            tool = "Canvas/Bottom_Anchor/BottomPlates/" + tool;
            Play.Start(scene, mapLevel);
            Play.Script(scene.ToLower() + ".txt", "drag " + tool + " ");
            Play.AddSecondTarget(tool, target);
            var output = string.Empty;
            foreach (var next in new[] { target, target + "2" })
            {
                // Assigning instead of appending drops the first target's output, so the inject
                // count covers the second target only.
                output = Play.Commands("drag " + tool + " " + next, "wait 0.5");
                for (int i = 0; i < taps; i++)
                {
                    output += Play.Commands("click " + tool + plunger, "wait 1.2");
                }
            }

            output += Play.Commands("wait 1");
            Assert.Equal(taps, Regex.Matches(output, "sound: inject").Count);
            Assert.Contains("sound: UI/shiny", output);
            Assert.True(GameObject.Find(tool).GetComponent<CollisionTriggerTool>().Complete);
            Assert.Equal(0, EngineLoop.ErrorCount);
        }
    }
}
