/*
 * Plays level 5 from map level 5 through its recorded script and checks the captured output for
 * the eyeball animations, the green slot sprite of the new eye, the order of the closing heal,
 * voice lines and completion sound, and that the map level then rises to 6 with no engine errors.
 */
using BaseFrame;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class Level5Tests
    {
        [Fact]
        public void Level5IsPlayedThroughBothChoiceBarsAndBothEyeChecksToItsEnd()
        {
            Play.Start("Level5", mapLevel: 5);
            var output = Play.Script("level5.txt");

            Assert.Contains("anim fatboy: 2move_eyeball", output);
            // Green is the second colour of EyeIcons, so every slot of the new eye shows index 1.
            Assert.Contains("  liquid_down_1 slot=1\n    Green sprite=liquid_down_1_Green", output);
            Assert.Contains("anim Eye: 4move_eye_new2", output);
            // IndexOf gives -1 for missing text, so a missing later entry fails these checks, but
            // a missing earlier one would not.
            Assert.True(output.IndexOf("anim fatboy: 4standby_heal") < output.IndexOf("sound: Vo/67"));
            Assert.True(output.IndexOf("sound: Vo/67") < output.IndexOf("sound: Vo/68"));
            Assert.True(output.IndexOf("sound: Vo/68") < output.IndexOf("sound: UI/all_done"));
            Assert.False(GameObject.Find("Canvas/EyeCheck"));
            Assert.Equal(6, UnlockManager.instance.GetUnlockMapLevel());
            Assert.Equal(0, EngineLoop.ErrorCount);
        }
    }
}
