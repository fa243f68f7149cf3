/*
 * Drives whole levels and single commands through the test player. The first test checks that
 * replaying a lower level leaves the stored map level alone while the completion count in
 * PlayerPrefs grows. Each purchase test first shows IapPopUp appearing and the gated action not
 * happening. It then has PluginManager answer paid, clicks the popup, and repeats the same action
 * to see it go through.
 */
using BaseFrame;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What happens between and around the levels: progress, scene locks and purchases.
    /// </summary>
    public class ProgressTests
    {
        /// <summary>
        /// The purple scalpel icon in the second choice bar, clicked before and after buying.
        /// </summary>
        const string IconPath = "Canvas/Bottom_Anchor/SecondBar/ScrollBar/Viewport/Content/ScalpelIcons/Purple";

        [Fact]
        public void TheMapLevelOnlyRisesAndEachCompletedLevelIsCounted()
        {
            // Starting at map level 3 and finishing level 1 must leave it at 3.
            Play.Start("Level1", mapLevel: 3);
            Play.Script("level1.txt");
            Assert.Equal(3, UnlockManager.instance.GetUnlockMapLevel());
            Assert.Equal(1, PlayerPrefs.GetInt(UnlockManager.LvCompleteCountKey));

            // The completion count survives the scene load, so finishing level 2 makes it 2.
            Play.Commands("load Level2");
            Play.Script("level2.txt");
            Assert.Equal(3, UnlockManager.instance.GetUnlockMapLevel());
            Assert.Equal(2, PlayerPrefs.GetInt(UnlockManager.LvCompleteCountKey));
        }

        [Fact]
        public void ALevelPastTheMapLevelStaysLockedUntilTheFullVersionIsBought()
        {
            // With map level 1, Level2 lies past it: the popup shows, the purchase reports not
            // paid, and the opening animation and tray sound never play.
            var output = Play.Start("Level2", mapLevel: 1) + Play.Commands("wait 8", "click IapPopUp", "wait 8");
            Assert.Contains("log: Show popup: IapPopUp", output);
            Assert.Contains("purchase Full_Level: not paid", output);
            Assert.DoesNotContain("anim startArmature", output);
            Assert.DoesNotContain("sound: tray_in", output);

            // From here purchases report paid, so the same click unlocks the level and its story
            // animation starts.
            PluginManager.AnswerPaidForTests(true);
            output = Play.Commands("click IapPopUp", "wait 3");
            Assert.Contains("purchase Full_Level: paid", output);
            Assert.Contains("anim startArmature: 1story", output);
            Assert.True(UnlockManager.instance.GetUnlockFullVersion());

            // Once the full version is owned, loading a level logs that ads are removed.
            output = Play.Commands("load Level1");
            Assert.Contains("module xxx entered, ads removed", output);
        }

        [Fact]
        public void TheIconForSaleOpensThePurchasePopupUntilAllContentIsBought()
        {
            Play.Start("Level1");
            // Stops the script at the icon click so the test can make that click itself.
            Play.Script("level1.txt", until: "click " + IconPath);
            var output = Play.Commands("click " + IconPath);
            Assert.Contains("log: Show popup: IapPopUp", output);
            // With no choose sound, the click only opened the popup and did not pick the tool.
            Assert.DoesNotContain("sound: choose", output);

            PluginManager.AnswerPaidForTests(true);
            output = Play.Commands("click IapPopUp", "click " + IconPath);
            Assert.Contains("purchase All_Content: paid", output);
            Assert.Contains("sound: choose", output);
            // After buying, the purple colour reaches the scalpel on its plate.
            var scalpel = GameObject.Find("Canvas/Bottom_Anchor/BottomPlates/Plate3/tool7");
            Assert.Equal("Purple", scalpel.GetComponent<UnityEngine.UI.Image>().sprite.name);
        }

        [Fact]
        public void AFullLevelToolIsLockedUntilTheFullVersionIsBought()
        {
            Play.Start("Level1");
            // Replaces the Level1 builder so that tool1 is gated as Full_Level, and the following
            // load uses it.
            EngineLoop.RegisterScene("Level1", () =>
            {
                Level1Scene.Build();
                GameObject.Find("Canvas/Bottom_Anchor/BottomPlates/Plate1/tool1")
                    .GetComponent<CollisionTriggerTool>().iapShopType = IapPopUp.IapShopType.Full_Level;
            });
            const string drag = "drag Canvas/Bottom_Anchor/BottomPlates/Plate1/tool1 GameView/container/mom/Bands/band1";
            var output = Play.Commands("load Level1") + Play.Script("level1.txt", until: "# A tool dropped") + Play.Commands(drag);
            Assert.Contains("log: Show popup: IapPopUp", output);
            // While the tool is locked, the drop does not reach the mom's standby animation.
            Assert.DoesNotContain("anim mom: 2stabdby_zb2", output);

            PluginManager.AnswerPaidForTests(true);
            output = Play.Commands("click IapPopUp", drag);
            Assert.Contains("purchase Full_Level: paid", output);
            Assert.Contains("anim mom: 2stabdby_zb2", output);
        }

        [Fact]
        public void AfterALevelTheMapLoadsInsteadOfThePresentPopupWhenAllPresentsAreGotOrAllIsBought()
        {
            Play.Start("Level1");
            // With every present already got, finishing the level loads the map page instead of
            // the present popup.
            PresentPopupController.AllPresentGot = true;
            var output = Play.Script("level1.txt") + Play.Commands("wait 2");
            Assert.DoesNotContain("Show popup: PresentPopup", output);
            Assert.Contains("scene: MapPage (not part of this project)", output);

            Play.Start("Level1");
            PluginManager.AnswerPaidForTests(true);
            // Second case: buying all content through a popup shown directly must lead to the same
            // map load.
            BasePopUp.Show<IapPopUp>("IapPopUp").shopType = IapPopUp.IapShopType.All_Content;
            output = Play.Commands("click IapPopUp") + Play.Script("level1.txt") + Play.Commands("wait 2");
            Assert.Contains("purchase All_Content: paid", output);
            Assert.DoesNotContain("Show popup: PresentPopup", output);
            Assert.Contains("scene: MapPage (not part of this project)", output);
        }
    }
}
