/*
 * Plays Level 4 from its script, then starts single eye checks by dispatching their Messenger
 * events on a fresh level. Shaking steps the engine frame by frame and reports how far an object
 * strays from where it was. Scores counts tool_small particle plays. The tests check that wrong
 * lenses and gestures shake their objects and score nothing, that early taps count nothing, and
 * which voice line or animation ends each check.
 */
using System;
using System.Text.RegularExpressions;
using BaseFrame;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class Level4Tests
    {
        [Fact]
        public void Level4IsPlayedThroughItsThreeEyeChecksToItsEnd()
        {
            Play.Start("Level4", mapLevel: 4);
            var output = Play.Script("level4.txt");

            Assert.Contains("anim oldman: 3standby_cure_wounds", output);
            Assert.True(output.IndexOf("sound: Vo/85") < output.IndexOf("sound: Vo/86"));
            Assert.True(output.IndexOf("sound: Vo/86") < output.IndexOf("sound: Vo/87"));
            Assert.True(output.IndexOf("anim oldman: 5standby_heal") < output.IndexOf("sound: UI/all_done"));
            Assert.Equal(5, UnlockManager.instance.GetUnlockMapLevel());
            Assert.Equal(0, EngineLoop.ErrorCount);
        }

        // ---- the checks that EyeCheckManager switches, each started by its event ----

        static void StartCheck(string eventName)
        {
            Play.Start("Level4", mapLevel: 4);
            // Only the check named by the event starts; no script runs, so the test drives it
            // alone.
            Messenger.DispatchEvent(eventName);
        }

        /// <summary>Runs that long and returns how far the object strayed from where it was.</summary>
        static float Shaking(string path, float seconds)
        {
            var t = GameObject.Find(path).transform;
            var rest = t.localPosition;
            float most = 0;
            // Runs 30 steps per second asked for, e.g. 2.5 s gives 75 steps, and keeps the largest
            // local distance from the rest position.
            for (int i = 0; i < seconds * 30; i++)
            {
                EngineLoop.Step();
                most = Math.Max(most, (t.localPosition - rest).magnitude);
            }

            return most;
        }

        static int Scores(string output) => Regex.Matches(output, "particle: tool_small").Count;

        const string Lenses = "Canvas/EyeLensCheck/lensButtons/lens_";
        /// <summary>
        /// The leading space separates the drag command's source path from its target path.
        /// </summary>
        const string Eyes = " Canvas/EyeLensCheck/lens_corrector/slots/";

        [Fact]
        public void ALensOnTheWrongEyeShakesTheChartAndCountsNothing()
        {
            StartCheck(EyeCheckManager.EYELENSCHECK);
            Play.Commands("wait 5");
            var output = Play.Commands("drag " + Lenses + "YELLOW" + Eyes + "LensLeft/Target");
            // A stray of more than one local unit counts as a shake.
            Assert.True(Shaking("Canvas/EyeLensCheck/chart", 2.5f) > 1);
            output += Play.Commands("drag " + Lenses + "GREEN" + Eyes + "LensLeft/Target", "wait 5");
            Assert.Equal(1, Scores(output));
            // One right lens counts once, but Vo/86 is held back until the other eye also has its
            // lens.
            Assert.DoesNotContain("sound: Vo/86", output);

            output = Play.Commands("drag " + Lenses + "ORANGE" + Eyes + "LensRight/Target", "wait 5");
            Assert.Equal(1, Scores(output));
            Assert.Contains("sound: Vo/86", output);
        }

        [Fact]
        public void ATapWhileTheTagIsAwayFromItsTargetCountsNothing()
        {
            StartCheck(EyeCheckManager.EYEVISIONCHECK);
            const string tap = "click GameView/EyeVisionCheck/vision_corrector/slots/TAP/TAP";
            // A tap at 2.5 s comes while the tag is away from its target, so nothing is scored.
            var output = Play.Commands("wait 2.5", tap);
            Assert.Equal(0, Scores(output));

            // The waits time each tap to the tag's position; after the third tap counts, Vo/87
            // plays.
            output = Play.Commands("wait 4.4", tap, "wait 2.9", tap, "wait 4.4", tap, "wait 3");
            Assert.Contains("sound: Vo/87", output);
        }

        [Fact]
        public void AWrongGestureShakesTheHandAndTheThirdRightOneEndsTheGame()
        {
            StartCheck(EyeCheckManager.EYENUMCHECK);
            Play.Commands("wait 2.5");
            var shown = GameObject.Find("GameView/EyeNumCheck/gestures_check_hand/slots/1").GetComponent<Bone2D.Slot>();
            // The right button is displayIndex + 1, and (displayIndex + 1) % 5 + 1 is the next one
            // along, wrapping round. For example, index 2 is right at Number3 and wrong at
            // Number4, and index 4 is right at Number5 and wrong at Number1.
            var output = Play.Commands("click GameView/EyeNumCheck/Number" + ((shown.displayIndex + 1) % 5 + 1));
            Assert.True(Shaking("GameView/EyeNumCheck/gestures_check_hand", 1) > 1);
            Assert.Equal(0, Scores(output));

            for (int i = 0; i < 3; i++)
            {
                Assert.DoesNotContain("anim oldman: 5standby_heal", output);
                // displayIndex is read again each pass, since the shown gesture can change after a
                // right answer.
                output += Play.Commands("click GameView/EyeNumCheck/Number" + (shown.displayIndex + 1), "wait 1.5");
            }

            output += Play.Commands("wait 2");
            // All three scores come from the right gestures; the wrong one added none.
            Assert.Equal(3, Scores(output));
            Assert.Contains("anim oldman: 5standby_heal", output);
            Assert.Contains("sound: UI/all_done", output);
        }
    }
}
