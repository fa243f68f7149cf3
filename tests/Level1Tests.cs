/*
 * Plays Level 1 from its command script and checks the printed output for the story text, a plate
 * tool that cannot be touched yet, an out-of-turn drag, the characters' animations and the
 * finishing sound, particle and popup. It also checks that the map unlocks to level 2, the eye
 * slot's frame, mom's position and that no errors were logged.
 */
using BaseFrame;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class Level1Tests
    {
        [Fact]
        public void Level1IsPlayedFromItsStoryThroughTheTwelveToolsToItsEnd()
        {
            Play.Start("Level1");
            var output = Play.Script("level1.txt");

            Assert.Contains("log: text: Tap mom to take her to the eye doctor.", output);
            Assert.Contains("? not touchable: Canvas/Bottom_Anchor/BottomPlates/Plate3/tool7", output);
            // The output is cut at the first echo of the out-of-turn drag. Its next line must be
            // another command echo starting with "> ", which means that drag printed nothing.
            var outOfTurn = output.Substring(output.IndexOf("> drag Canvas/Bottom_Anchor/BottomPlates/Plate1/tool2"));
            Assert.StartsWith("> drag Canvas/Bottom_Anchor/BottomPlates/Plate1/tool2 GameView/container/mom/InjectTarget\n> ", outOfTurn);
            Assert.Contains("anim eye: 1standby", output);
            Assert.Contains("anim mom: 11stabdby_zb_human", output);
            Assert.Contains("sound: UI/all_done", output);
            Assert.Contains("particle: leveldone", output);
            Assert.Contains("log: Show popup: PresentPopup", output);
            Assert.Equal(2, UnlockManager.instance.GetUnlockMapLevel());
            Assert.Equal(3, GameObject.Find("GameView/container/mom/slots/eye3").GetComponent<Bone2D.Slot>().displayIndex);
            // Mom stands where the drawer step put her, in line with her background.
            Assert.Equal(-0.64f, GameObject.Find("GameView/container/mom").transform.localPosition.y, 3);
            Assert.Equal(0, EngineLoop.ErrorCount);
        }
    }
}
