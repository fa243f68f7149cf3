/*
 * Plays Level 2 from its command script, with the map already unlocked to level 2. It checks the
 * lisa animations, that a wrong letter-chart button prints no particle, the finishing sound, the
 * unlock to level 3 and that no errors were logged.
 */
using System.Text.RegularExpressions;
using BaseFrame;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class Level2Tests
    {
        [Fact]
        public void Level2IsPlayedThroughTheChoiceBarAndTheLetterChartToItsEnd()
        {
            Play.Start("Level2", mapLevel: 2);
            var output = Play.Script("level2.txt");

            Assert.Contains("anim lisa: 3standby_2", output);
            Assert.Contains("anim lisa: 5standby_4", output);
            // The wrong chart button scores nothing; the five right ones that follow finish it.
            var wrong = Regex.Match(output, @"> click GameView/container/alphabet/slots/button/button\n(?<after>[^>]*)> wait 1\n");
            Assert.True(wrong.Success);
            Assert.DoesNotContain("particle", wrong.Groups["after"].Value);
            Assert.Contains("anim lisa: 5happy", output);
            Assert.Contains("sound: UI/all_done", output);
            Assert.Equal(3, UnlockManager.instance.GetUnlockMapLevel());
            Assert.Equal(0, EngineLoop.ErrorCount);
        }
    }
}
