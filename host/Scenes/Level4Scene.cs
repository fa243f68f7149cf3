/*
 * Builds level four's objects through the Common and Kit helpers: a two-plate canvas with plaster
 * icons and a finger tip, the old man's armature with rub, wound, rinse and medicine targets, and
 * the start story. BuildChecks adds the EyeCheckManager with its lens, tap-timing and gesture
 * stages, and it must run after mainArmature is set because it keeps that armature. Six tools come
 * last, each given its targets.
 */
using System.Linq;
using BaseFrame;
using Level4;
using UnityEngine;
using UnityEngine.UI;
using static Host.Common;
using static Host.Kit;

namespace Host
{
    /// <summary>
    /// Level 4: the old man's sore eyes, six tools, then the lens, tap-timing and gesture checks
    /// that EyeCheckManager switches.
    /// </summary>
    static class Level4Scene
    {
        /// <summary>
        /// The icon list and each wound's plaster kinds use this one order.
        /// </summary>
        static readonly string[] Plasters = { "Plaster_Star", "Plaster_Heart", "Plaster_Dots" };
        /// <summary>
        /// Lens tool i is named "lens_" + Lenses[i] and given (LensIndex)i, so the name and the
        /// index agree only while this array follows the order of LensIndex.
        /// </summary>
        static readonly string[] Lenses = { "LIGHTBLUE", "GREEN", "PURPLE", "DARKBLUE", "ORANGE", "YELLOW" };

        public static void Build()
        {
            Page<LevelPageManager>();
            var parts = Canvas(2);
            var ui = parts.Canvas.AddComponent<GameUIController>();
            parts.CloseBtn.onClick.AddListener(ui.HideSecondBar);
            Icons(parts.SecondIcons, "WoundPlastIcons", Plasters);
            // The finger tip is made on the canvas with false.
            Img(UI("FingerUITip", parts.Canvas.transform, 0, 0, false), "finger");

            var view = Obj("GameView", null);
            var game = view.AddComponent<GameViewController>();
            game.useToolInOrder = true;
            game.bg = Spr(Obj("bg", view.transform), "beach").transform;
            // Here the container is made without the false argument that the other levels pass.
            var container = Obj("container", view.transform).transform;
            game.container = container;

            var oldman = Obj("oldman", container);
            game.mainArmature = Arm(oldman, "2standby2", "3standby_cure_wounds", "4standby", "5standby_heal");
            var slots = Obj("slots", oldman.transform).transform;
            // Grit i sits at x = i*0.3 - 0.75, which gives -0.45, -0.15, 0.15 and 0.45 at y 1.1.
            for (int i = 1; i <= 4; i++) Slot(Spr(Obj("foreign_matter" + i, slots, i * 0.3f - 0.75f, 1.1f), "grit").gameObject);
            var foamTarget = Rub(Obj("foam", slots, 0, 0.2f), false);
            var dirt = Obj("Dirt", oldman.transform, 0.8f, 0.4f);
            Spr(Obj("swap", dirt.transform), "dirt");
            var dirtTarget = Rub(dirt, false);
            // The wounds sit at -0.8 and 0.8, and each one also wires its plaster to the
            // controller.
            var woundTargets = new[] { Wound(oldman.transform, game, "Wound1", -0.8f), Wound(oldman.transform, game, "Wound2", 0.8f) };
            var massageTarget = Rub(Obj("massage", slots, 0, 0.8f), true);
            var rinseTargets = new[] { Rub(Obj("bloodshot1", slots, -0.5f, 1f), true), Rub(Obj("bloodshot2", slots, 0.5f, 1f), true) };
            var medicineTargets = new[]
            {
                (Collider2D)Target(Obj("MedicineLeft", oldman.transform, -0.5f, 1.2f)),
                Target(Obj("MedicineRight", oldman.transform, 0.5f, 1.2f)),
            };

            BuildChecks(view.transform, parts.Canvas.transform, game.mainArmature);

            game.startStory = Story<LevelStartStory>(view.transform, parts.BottomText, "startArmature",
                Line("1story", "Vo/80", "My eyes are sore from the sand and the sea.", "oldman"),
                Line("2story", "Vo/81", "Tap grandpa to begin.", "doctor", "StoryTouch"),
                Line("3story", "Vo/82", "Let's clean them up.", "doctor"));

            var p = parts.Plates;
            // The foam tool sets touchEnable, like the lens tools do.
            var foam = Tool(p[0], "tool1", -250, foamTarget);
            foam.touchEnable = true;
            foam.onHover.AddListener(game.OnTool1Hover);
            Tool(p[0], "tool2", 0, dirtTarget).onHover.AddListener(game.OnTool2Hover);
            var plaster = Tool(p[0], "tool3", 250, woundTargets);
            Img(UI("Plaster", plaster.transform), "plaster");
            plaster.onHover.AddListener(game.OnTool3Hover);
            Tool(p[1], "tool4", -250, massageTarget).onHover.AddListener(game.OnTool4Hover);
            Tool(p[1], "tool5", 0, rinseTargets).onHover.AddListener(game.OnTool5Hover);
            var medicine = Tool(p[1], "tool6", 250, medicineTargets);
            Arm(UI("Bottle", medicine.transform), "2use");
            medicine.onHover.AddListener(game.OnTool6Hover);
        }

        /// <summary>A target that a tool works on by holding it there, under the shown part.</summary>
        static Collider2D Rub(GameObject shown, bool arrow)
        {
            // Slot goes on the shown object, and the collider on its child Target also gets a
            // HandleTarget.
            Slot(shown);
            var target = Target(Obj("Target", shown.transform), arrow);
            target.gameObject.AddComponent<HandleTarget>();
            return target;
        }

        /// <summary>A wound: the wound itself, the target, and the plaster that goes on it and is
        /// then tapped to move it.</summary>
        static Collider2D Wound(Transform oldman, GameViewController game, string name, float x)
        {
            var wound = Obj(name, oldman, x, 0.6f).transform;
            Obj("wound", wound).AddComponent<MeshRenderer>();
            // The returned collider is the wound's Target. The plaster's own collider is made too,
            // but disabled at build.
            var target = Target(Obj("Target", wound));
            var plaster = Obj("woundplast", wound);
            Arm(plaster, "2move");
            var hit = Target(plaster, false);
            hit.enabled = false;
            Spr(Obj("Hint", plaster.transform, 0, 0, false), "hand_tap");
            // Woundplast_1 holds one child per entry in Plasters and gets Bone2D.Slot directly.
            var kinds = Obj("Woundplast_1", Obj("slots", plaster.transform).transform, 0, 0, false);
            foreach (var kind in Plasters) Spr(Obj(kind, kinds.transform), kind);
            kinds.AddComponent<Bone2D.Slot>();
            // A tap on the plaster passes its own transform to WoundplastMoveEvent.
            plaster.AddComponent<SpriteTouch>().onClick.AddListener(() => game.WoundplastMoveEvent(plaster.transform));
            return target;
        }

        static void BuildChecks(Transform view, Transform canvas, Bone2D.Armature mainArmature)
        {
            var manager = Obj("EyeCheckManager", view).AddComponent<EyeCheckManager>();
            // The manager keeps the main armature and one transform for each of the three stages.
            manager.MainArmature = mainArmature;

            // The lens stage, on the canvas: six lens tools; each eye takes the lens of its colour.
            var lens = UI("EyeLensCheck", canvas, 0, 0, false);
            var check = lens.AddComponent<LensCheckStart>();
            // Resources.Load returns null when no Material named "blur" exists. The chart uses the
            // same material.
            check.blur = Resources.Load<Material>("blur");
            var corrector = UI("lens_corrector", lens.transform, -17, 800);
            var eyes = UI("slots", corrector.transform).transform;
            var left = Eye(eyes, "LensLeft", -150, EyeLensCheck.LensIndex.GREEN, true);
            var right = Eye(eyes, "LensRight", 150, EyeLensCheck.LensIndex.ORANGE, false);
            var chart = Img(UI("chart", lens.transform, 156, -800), "lens_chart");
            chart.material = check.blur;
            var buttons = UI("lensButtons", lens.transform, -268, -800).transform;
            for (int i = 0; i < Lenses.Length; i++)
            {
                // Lens tool i sits at x = i*90 - 225, which runs from -225 to 225 in steps of 90.
                // Every lens tool targets both eyes.
                var lensTool = Tool(buttons, "lens_" + Lenses[i], i * 90 - 225, left, right);
                lensTool.touchEnable = true;
                var lensCheck = lensTool.gameObject.AddComponent<EyeLensCheck>();
                lensCheck.CurLensIndex = (EyeLensCheck.LensIndex)i;
                // lensCheck is declared inside the loop body, so each lambda keeps its own tool's
                // EyeLensCheck.
                lensTool.onDragStart.AddListener(_ => check.OnLensDragStartEvent(lensCheck));
                lensTool.onHover.AddListener(check.OnDragLensEvent);
                lensTool.onDragEnd.AddListener(_ => check.OnLensDragEndEvent());
            }

            manager.EyeLensCheck = lens.transform;

            // The tap-timing stage: each tag moves to its target line; a tap when it is there.
            var vision = Obj("EyeVisionCheck", view, 7, 0, false);
            var visionCheck = vision.AddComponent<VisionCheck>();
            var visionArm = Obj("vision_corrector", vision.transform);
            Arm(visionArm);
            var visionSlots = Obj("slots", visionArm.transform).transform;
            // Bone2D.Slot goes on the tag's parent, reached through transform.parent, not on the
            // sprite.
            Spr(Obj("tag1", Obj("tag1", visionSlots).transform, 2, 0), "tag").transform.parent.gameObject.AddComponent<Bone2D.Slot>();
            Spr(Obj("tag2", Obj("tag2", visionSlots).transform, 2, -0.5f), "tag").transform.parent.gameObject.AddComponent<Bone2D.Slot>();
            var line = Obj("move_line", visionSlots).transform;
            // Each tag has a matching empty object on move_line at 0.1 x.
            Obj("tag1Target", line, 0.1f, 0.2f);
            Obj("tag2Target", line, 0.1f, -0.5f);
            foreach (var tap in new[] { "TAP", "TAP2" })
            {
                var button = Obj(tap, Obj(tap, visionSlots, 0, -2).transform);
                // Both tap buttons start at zero scale. TAP's SpriteTouch calls
                // visionCheck.OnClickTapEvent.
                button.transform.localScale = Vector3.zero;
                Spr(button, "tap");
                Target(button, false);
                if (tap == "TAP") button.AddComponent<SpriteTouch>().onClick.AddListener(visionCheck.OnClickTapEvent);
            }

            manager.EyeVisionCheck = vision.transform;

            // The gesture stage: the hand shows one of five gestures; a button for each.
            var gestures = Obj("EyeNumCheck", view, 7, 0, false);
            var hand = Obj("gestures_check_hand", gestures.transform);
            Arm(hand);
            var shown = Obj("1", Obj("slots", hand.transform).transform);
            // The shown slot holds five gestures, gesture1 to gesture5.
            for (int i = 0; i < 5; i++) Spr(Obj("gesture" + (i + 1), shown.transform), "gesture" + (i + 1));
            Slot(shown);
            Obj("Pos", hand.transform, 0, 1);
            for (int i = 0; i < 5; i++)
            {
                // Button i+1 sits at x = i*0.8 - 1.6, which runs from -1.6 to 1.6 at y -2.5.
                var button = UI("Number" + (i + 1), gestures.transform, i * 0.8f - 1.6f, -2.5f);
                Img(button, "number" + (i + 1));
                button.AddComponent<UITouchScale>();
                // Number1 gets enum value 0, so CurIndex is one less than the number in the name.
                button.AddComponent<GestureHelper>().CurIndex = (GestureHelper.GestureEnum)i;
            }

            gestures.AddComponent<GestureCheck>();
            manager.EyeNumCheck = gestures.transform;
        }

        /// <summary>An eye of the lens stage: the six glasses by lens index, then its target.</summary>
        static Collider2D Eye(Transform slots, string name, float x, EyeLensCheck.LensIndex needs, bool open)
        {
            var eye = UI(name, slots, x, 0);
            // The eye's own image is named after the lens it needs, as in "needs_GREEN".
            Img(eye, "needs_" + needs);
            // The six glass children follow Lenses order and start at zero scale.
            foreach (var glass in Lenses) Img(UI("glass_" + glass, eye.transform), "glass_" + glass).transform.localScale = Vector3.zero;
            eye.AddComponent<EyeLensCheck>().CurLensIndex = needs;
            // The returned collider belongs to the child Target, made with the open flag as its
            // last argument and with 40 as Target's third argument.
            return Target(UI("Target", eye.transform, 0, 0, open), false, 40);
        }
    }
}
