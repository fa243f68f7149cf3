/*
 * Builds level 5 in code. It sets up a canvas with tool plates and a second icon bar, and a
 * GameView whose container holds the boy and his targets. The container also holds the close-up
 * eye with five spots and the new eye with its colour slots. Last come the EyeCheckLv4 popup and
 * the opening story. All of these are handed to GameViewController through its public fields, and
 * each of the nine tools is wired to the game handler of the same number. Colour names come only
 * from EyeColours, so icons, slot children, sprite names and folder children match by name.
 */
using System.Linq;
using BaseFrame;
using Level5;
using UnityEngine;
using UnityEngine.UI;
using static Host.Common;
using static Host.Kit;

namespace Host
{
    /// <summary>
    /// Level 5: the boy's new eye, nine tools and two choice bars, then the colour-blind and colour
    /// checks of EyeCheckLv4.
    /// </summary>
    static class Level5Scene
    {
        /// <summary>
        /// Shared by the second-bar eye icons, the children of every eye slot, their sprite names
        /// and the EyeIconFolder children, so a colour added here appears in all four; sprite names
        /// follow it, as in pupil1_Brown.
        /// </summary>
        static readonly string[] EyeColours = { "Blue", "Green", "Brown" };

        public static void Build()
        {
            Page<LevelPageManager>();
            var parts = Canvas(3);
            var ui = parts.Canvas.AddComponent<GameUIController>();
            // The close button goes through the same GameUIController just added to the canvas, so
            // hiding the second bar needs no other lookup.
            parts.CloseBtn.onClick.AddListener(ui.HideSecondBar);
            Icons(parts.SecondIcons, "ScalpelIcons", "Steel", "Gold");
            Icons(parts.SecondIcons, "EyeIcons", EyeColours);

            var view = Obj("GameView", null);
            var game = view.AddComponent<GameViewController>();
            game.useToolInOrder = true;
            var container = Obj("container", view.transform).transform;
            game.container = container;

            var boy = Obj("fatboy", container);
            game.mainArmature = Arm(boy, "2move_eyeball", "2standby_noeyeball", "4standby_heal");
            Obj("eye1", Obj("slots", boy.transform).transform, -0.4f, 1f);
            var injectTarget = Target(Obj("InjectTarget", boy.transform, -1f, 0.5f));
            var cutTarget = Target(Obj("CutTarget", boy.transform, -0.4f, 1.2f));
            Obj("FollowPos", cutTarget.transform, 0.3f, 0);
            Obj("FinishPos", cutTarget.transform, -0.3f, 0);
            var hookTarget = Target(Obj("HookTarget", boy.transform, -0.4f, 0.8f));
            var deviceTarget = Target(Obj("DeviceTarget", boy.transform, -0.4f, 1f));

            // The eye seen close up.
            var inside = Obj("Eye", container, 0, 0, false);
            Arm(inside, "4move_eye_new1", "4move_eye_new2");
            // Five spots at x = i * 0.9 - 2.7, which gives -1.8, -0.9, 0, 0.9 and 1.8, all at y
            // 0.5. Each gets its own child Target, and the array of those targets becomes the
            // pump's (tool4) collider list, so the pump has five separate targets.
            var spots = Enumerable.Range(1, 5).Select(i =>
            {
                var spot = Obj("spot" + i, inside.transform, i * 0.9f - 2.7f, 0.5f);
                Spr(spot, "spot");
                Slot(spot);
                return (Collider2D)Target(Obj("Target", spot.transform));
            }).ToArray();
            var injectTarget2 = Target(Obj("InjectTarget", inside.transform, -1f, -1f));
            var creamTarget = Target(Obj("CreamTarget", inside.transform, 1f, -1f));
            var sprayTarget = Target(Obj("SprayTarget", inside.transform, 0, 1.5f));

            // The new eye, one child per colour in each slot.
            var eye = Obj("eye", container, -2f, 1f);
            // Scaled to zero, so the new eye shows nothing until something scales it up.
            eye.transform.localScale = Vector3.zero;
            Arm(eye, "1standby", "5activate_eye");
            Spr(Obj("shine", eye.transform), "eye_shine");
            var eyeSlots = Obj("slots", eye.transform).transform;
            // Five slots times three colours gives 15 child sprites, each named slot_colour, such
            // as liquid_up_1_Green or pupil2_Blue.
            foreach (var slot in new[] { "liquid_down_1", "liquid_up_1", "1", "pupil1", "pupil2" })
            {
                var s = Obj(slot, eyeSlots);
                foreach (var colour in EyeColours) Spr(Obj(colour, s.transform), slot + "_" + colour);
                Slot(s);
            }

            Spr(Obj("bg", eye.transform), "eye_bg");
            game.EyePlate = Obj("EyePlate", view.transform, 10, -1.6f).transform;
            var folder = Obj("EyeIconFolder", view.transform).transform;
            foreach (var colour in EyeColours) Obj(colour, folder);
            game.EyeIconFolder = folder;

            // The eye checks, after the last tool.
            var checks = UI("EyeCheck", parts.Canvas.transform, 0, 0, false);
            Img(checks, "popup_bg");
            var eyeCheck = checks.AddComponent<EyeCheckLv4>();
            eyeCheck.eyeColorBlindCheck = Quiz<ColorBlindCheck>(checks.transform, "ColorBlindCheck");
            eyeCheck.eyeColorCheck = Quiz<ColorCheck>(checks.transform, "ColorCheck");
            game.EyeCheck = checks.transform;

            game.startStory = Story<LevelStartStory>(view.transform, parts.BottomText, "startArmature",
                Line("1story", "Vo/90", "The ball hit my eye, and now I can't see with it.", "boy"),
                Line("2story", "Vo/91", "Tap the boy to begin.", "doctor", "StoryTouch"),
                Line("3story", "Vo/92", "We will give you a brand new eye!", "doctor"));

            // Three plates with three tools each, at x -250, 0 and 250: p[0] holds tools 1 to 3,
            // p[1] tools 4 to 6 and p[2] tools 7 to 9.
            var p = parts.Plates;
            Syringe(p[0], "tool1", -250, injectTarget).onHover.AddListener(game.OnTool1Hover);
            var scalpel = Tool(p[0], "tool2", 0, cutTarget);
            // The blade image takes no raycasts and its UITouchScale starts disabled, so pressing
            // it does not shrink it; Tip sits 40 to the right inside the scalpel.
            var blade = UI("Blade", scalpel.transform);
            Img(blade, "blade").raycastTarget = false;
            blade.AddComponent<TouchTool>();
            blade.AddComponent<UITouchScale>().enabled = false;
            UI("Tip", scalpel.transform, 40, 0);
            scalpel.onHover.AddListener(game.OnTool2Hover);
            Tool(p[0], "tool3", 250, hookTarget).onHover.AddListener(game.OnTool3Hover);

            var pump = Tool(p[1], "tool4", -250, spots);
            Arm(UI("Pump", pump.transform), "2use");
            pump.onHover.AddListener(game.OnTool4Hover);
            // tool5 is given no targets, so its Hover check never finds a listed collider and it
            // never raises onHover; the game hears about it only through onDragStart.
            var newEye = Tool(p[1], "tool5", 0);
            newEye.GetComponent<Image>().raycastTarget = false;
            newEye.gameObject.AddComponent<UITouchScale>().enabled = false;
            newEye.onDragStart.AddListener(game.OnTool5DragStart);
            var device = Tool(p[1], "tool6", 250, deviceTarget);
            Arm(UI("Device", device.transform), "2use");
            device.onHover.AddListener(game.OnTool6Hover);

            // Uses the InjectTarget inside the close-up eye, not the one on the boy that tool1
            // uses; the two objects share a name.
            var syringe2 = Tool(p[2], "tool7", -250, injectTarget2);
            Arm(UI("Syringe", syringe2.transform), SyringeClips);
            syringe2.gameObject.AddComponent<TouchTool>();
            syringe2.onHover.AddListener(game.OnTool7Hover);
            var cream = Tool(p[2], "tool8", 0, creamTarget);
            Arm(UI("Tube", cream.transform), "3use");
            cream.onHover.AddListener(game.OnTool8Hover);
            Spray(p[2], "tool9", 250, sprayTarget).onHover.AddListener(game.OnTool9Hover);
        }
    }
}
