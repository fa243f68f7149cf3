/*
 * Plays Level 3 from its script, then drives its eye-check popup directly. OpenChecks restarts the
 * level, seeds Random, opens the popup and returns its three checks. The helpers read the right
 * answer off the screen the way a player would, click answer buttons through their scene paths and
 * count scores as printed "Particle" plays. The tests cover wrong answers, double taps, the acuity
 * check's letters and when each check raises OnGameDone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BaseFrame;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class Level3Tests
    {
        [Fact]
        public void Level3IsPlayedThroughItsThreeEyeChecksToItsEnd()
        {
            Play.Start("Level3", mapLevel: 3);
            var output = Play.Script("level3.txt");

            Assert.Contains("anim Baby: 1stand_by", output);
            Assert.Contains("anim Baby: 3open_eyes", output);
            // These asserts fix the order of the three voice lines and put the cure animation
            // before the finishing sound.
            Assert.True(output.IndexOf("sound: Vo/67") < output.IndexOf("sound: Vo/68"));
            Assert.True(output.IndexOf("sound: Vo/68") < output.IndexOf("sound: Vo/69"));
            Assert.True(output.IndexOf("anim Baby: 6cure_2") < output.IndexOf("sound: UI/all_done"));
            Assert.Equal(4, UnlockManager.instance.GetUnlockMapLevel());
            Assert.Equal(0, EngineLoop.ErrorCount);
        }

        // ---- the three checks of the eye-check popup, as Level 3 opens it ----

        static MonoBehaviour[] OpenChecks(int seed = 1)
        {
            // Random is seeded after the level starts, so the seed governs what the popup draws
            // once it is opened here.
            Play.Start("Level3", mapLevel: 3);
            UnityEngine.Random.InitState(seed);
            var popup = GameObject.Find("GameView").GetComponent<Level3.GameViewController>().eyeCheckPopup;
            popup.gameObject.SetActive(true);
            Play.Commands("wait 1.5");
            // The array order (color-blind, color, visual acuity) is the order in which every test
            // below plays the checks.
            return new MonoBehaviour[] { popup.eyeColorBlindCheck, popup.eyeColorCheck, popup.eyeVisualAcuityCheck };
        }

        /// <summary>
        /// The acuity check keeps its answer buttons under BG/A, while the other two keep them
        /// directly under A.
        /// </summary>
        static Transform Answers(MonoBehaviour check) =>
            check is VisualAcuityCheck ? check.transform.Find("BG/A") : check.transform.Find("A");

        /// <summary>The answer a player reads off the screen: the picture's frame, or the
        /// direction of the flashing letter.</summary>
        static int RightAnswer(MonoBehaviour check)
        {
            if (!(check is VisualAcuityCheck))
            {
                // For picture checks, the answer button's child index equals the frame the picture
                // shows, e.g. frame 2 means the third button under A.
                return check.GetComponentInChildren<DisplaySpriteFrames>().displayIndex;
            }

            // The flashing letter's dir, taken as an int, is the child index of the matching
            // answer button.
            return (int)Flashing(check).GetComponent<VisualLetterE>().dir;
        }

        /// <summary>
        /// Single requires exactly one question image with a nonzero red channel; every other
        /// letter must have red at 0, or this throws.
        /// </summary>
        static Image Flashing(MonoBehaviour check) =>
            check.transform.Find("BG/Question").GetComponentsInChildren<Image>().Single(i => i.color.r > 0);

        /// <summary>
        /// This builds the path Canvas/eyeCheckPopup/&lt;check&gt;/A/&lt;button&gt; (or /BG/A/ for
        /// acuity) and returns what the click printed.
        /// </summary>
        static string Click(MonoBehaviour check, int answer) =>
            Play.Commands("click Canvas/eyeCheckPopup/" + check.name + (check is VisualAcuityCheck ? "/BG/A/" : "/A/")
                + Answers(check).GetChild(answer).name);

        static void AnswerRight(MonoBehaviour check, int times)
        {
            // The right answer is read again on each pass, because a right answer moves the check
            // to its next question.
            for (int i = 0; i < times; i++)
            {
                Click(check, RightAnswer(check));
                Play.Commands("wait 1.5");
            }
        }

        /// <summary>
        /// Each "particle: &lt;name&gt; at ..." line comes from ParticleSystem.Play, so this counts
        /// plays of systems whose name begins with Particle.
        /// </summary>
        static int Scores(string output) => Regex.Matches(output, "particle: Particle").Count;

        [Fact]
        public void AWrongAnswerLeavesTheQuestionOpenAndScoresNothing()
        {
            foreach (var check in OpenChecks())
            {
                int right = RightAnswer(check);
                // (right + 1) % count picks a different button whenever there are at least two,
                // e.g. right 2 of 3 gives 0.
                var output = Click(check, (right + 1) % Answers(check).childCount) + Play.Commands("wait 1");
                Assert.Equal(0, Scores(output));
                Assert.Equal(right, RightAnswer(check));
                Assert.Equal(1, Scores(Click(check, right) + Play.Commands("wait 1.5")));
                // With the one right answer just given, this makes three, which finishes the check
                // before the next one is played.
                AnswerRight(check, 2);
                Play.Commands("wait 2.5");
            }
        }

        [Fact]
        public void ASecondTapDuringTheRightAnswerPulseDoesNotScoreTwice()
        {
            foreach (var check in OpenChecks())
            {
                int right = RightAnswer(check);
                // Both taps land with no time passing between them, so the second falls inside the
                // first one's reaction.
                var output = Click(check, right) + Click(check, right) + Play.Commands("wait 1.5");
                Assert.Equal(1, Scores(output));
                AnswerRight(check, 2);
                Play.Commands("wait 2.5");
            }
        }

        [Fact]
        public void TheLettersOfOneVisualAcuityCheckAreAllDifferentAndAnyCanBeAsked()
        {
            var everAsked = new HashSet<string>();
            for (int seed = 1; seed <= 10; seed++)
            {
                var checks = OpenChecks(seed);
                // The first two checks are finished first, three right answers each, so the acuity
                // check is read in the same order the other tests use.
                for (int c = 0; c < 2; c++)
                {
                    AnswerRight(checks[c], 3);
                    Play.Commands("wait 2.5");
                }

                var check = checks[2];
                var asked = new List<string>();
                for (int i = 0; i < 3; i++)
                {
                    // The letter is read before it is answered, because the right answer moves the
                    // flash to another letter.
                    asked.Add(Flashing(check).name);
                    AnswerRight(check, 1);
                }

                Assert.Equal(3, asked.Distinct().Count());
                everAsked.UnionWith(asked);
            }

            // Across seeds 1 to 10, E9 must be asked at least once.
            Assert.Contains("E9", everAsked);
        }

        [Fact]
        public void EachCheckRaisesOnGameDoneOnceAfterItsLastRightAnswer()
        {
            foreach (var check in OpenChecks())
            {
                int done = 0;
                // The checks are held as MonoBehaviour, so each type is cast before this counter
                // is added to its OnGameDone.
                Action count = () => done++;
                switch (check)
                {
                    case ColorBlindCheck c: c.OnGameDone += count; break;
                    case ColorCheck c: c.OnGameDone += count; break;
                    case VisualAcuityCheck c: c.OnGameDone += count; break;
                }

                AnswerRight(check, 2);
                Play.Commands("wait 2");
                // After two right answers and 2 s of waiting, the event must not have fired yet.
                Assert.Equal(0, done);
                AnswerRight(check, 1);
                Play.Commands("wait 1.5");
                Assert.Equal(1, done);
                // Once done, the check converts to false as a Unity object, meaning it no longer
                // exists.
                Assert.False(check);
            }
        }
    }
}
