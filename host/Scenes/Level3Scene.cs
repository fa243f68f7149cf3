/*
 * Builds level three's objects through the Common and Kit helpers: a two-plate canvas, the
 * controller, the baby's armature, the light, two eyeball slots, the two lid clips and the targets
 * for the other tools. It also adds a clip switch and an eye-check popup on the canvas, holding
 * three quiz components. The two Clip transforms are stored on the controller before tool1 reads
 * their CircleCollider2D back, so Clip has to run first. Six tools fill two plates.
 */
using BaseFrame;
using Level3;
using UnityEngine;
using static Host.Common;
using static Host.Kit;

namespace Host
{
    /// <summary>
    /// Level 3: the crying baby in the dark, the lid clips, five more tools, then the eye-check
    /// popup with its three quizzes.
    /// </summary>
    static class Level3Scene
    {
        public static void Build()
        {
            Page<LevelPageManager>();
            var parts = Canvas(2);
            var ui = parts.Canvas.AddComponent<GameUIController>();
            parts.CloseBtn.onClick.AddListener(ui.HideSecondBar);

            var view = Obj("GameView", null);
            var game = view.AddComponent<GameViewController>();
            game.useToolInOrder = true;
            game.Bottom_Anchor = parts.Canvas.transform.Find("Bottom_Anchor").gameObject;
            game.bg = Spr(Obj("bg", view.transform), "room").transform;
            var container = Obj("container", view.transform, 0, 0, false).transform;
            game.container = container;

            var baby = Obj("Baby", container);
            game.mainArmature = Arm(baby, "1stand_by", "3open_eyes", "4open_eyes_standby", "6cure_2");
            // The light touch sits at 3, 2, with 0.5 as Target's third argument, and holds the
            // Light armature with two animations.
            var light = Obj("LightTouch", baby.transform, 3f, 2f);
            Target(light, false, 0.5f);
            light.AddComponent<SpriteTouch>();
            Arm(Obj("Light", light.transform), "2move1", "3standby");
            var slots = Obj("slots", baby.transform).transform;
            // Slot gets the GameObject behind the SpriteRenderer that Spr returns.
            Slot(Spr(Obj("eyeball_left", slots, -0.5f, 1f), "eyeball").gameObject);
            Slot(Spr(Obj("eyeball_right", slots, 0.5f, 1f), "eyeball").gameObject);

            // tool1 later reads CircleCollider2D from these two transforms, so the clip objects
            // must carry that collider type; GetComponent returns null otherwise.
            game.leftClipTransform = Clip(baby.transform, "ClipLeftTarget", -0.5f);
            game.rightClipTransform = Clip(baby.transform, "ClipRightTarget", 0.5f);
            var rubTarget = Target(Obj("RubTarget", baby.transform, 0, 0.6f));
            // The rub target also gets a HandleTarget.
            rubTarget.gameObject.AddComponent<HandleTarget>();
            // Left comes before right, so the drop tool's targets follow that order.
            var dropTargets = new[] { Drop(slots, "left", -0.5f), Drop(slots, "right", 0.5f) };
            var tear = Obj("tear", slots, 0, 0.4f);
            Slot(tear);
            var injectTarget = Target(Obj("Target", tear.transform));
            var lash = Obj("Eyelash", baby.transform, 0.2f, 1.2f);
            Spr(lash, "eyelash");
            Spr(Obj("lash", lash.transform), "eyelash_piece");
            var lashTarget = Target(lash, false);
            var germ = Obj("Germ", baby.transform, -0.2f, 0.8f);
            var germArm = Arm(Obj("germ", germ.transform), "1standby");
            // The germ armature starts at zero scale, while its parent Germ keeps the collider
            // used by tool6.
            germArm.transform.localScale = Vector3.zero;
            var germTarget = Target(germ, false);

            // The switch that opens the clips once one is on the lid.
            var clipSwitch = UI("clipSwich", parts.Canvas.transform, 199, 0);
            Img(clipSwitch, "clip_switch");
            Arm(UI("Switch", clipSwitch.transform), "2move", "3stand by");
            game.clipSwich = clipSwitch.AddComponent<UITouchScale>();

            // The eye-check popup and its three quizzes.
            var popup = UI("eyeCheckPopup", parts.Canvas.transform, 0, 0, false);
            Img(popup, "popup_bg");
            var checks = popup.AddComponent<EyeCheckPopup>();
            checks.eyeColorBlindCheck = Quiz<ColorBlindCheck>(popup.transform, "ColorBlindCheck");
            checks.eyeColorCheck = Quiz<ColorCheck>(popup.transform, "ColorCheck");
            checks.eyeVisualAcuityCheck = LetterQuiz(popup.transform);
            game.eyeCheckPopup = checks;

            game.startStory = Story<LevelStartStory>(view.transform, parts.BottomText, "startArmature",
                Line("1story", "Vo/57", "The baby is crying in the dark.", "mom"),
                Line("2story", "Vo/58", "Tap the baby to calm her.", "doctor", "StoryTouch"),
                Line("3story", "Vo/59", "Let's see what hurts.", "doctor"));

            var p = parts.Plates;
            var clipTool = Tool(p[0], "tool1", -250, game.leftClipTransform.GetComponent<CircleCollider2D>(),
                game.rightClipTransform.GetComponent<CircleCollider2D>());
            // Only the clip tool on this plate sets touchEnable. Its drag start goes to
            // OnDragClipStartEvent without the event argument.
            clipTool.touchEnable = true;
            clipTool.onHover.AddListener(game.OnTool1Hover);
            clipTool.onDragStart.AddListener(_ => game.OnDragClipStartEvent());
            Tool(p[0], "tool2", 0, rubTarget).onHover.AddListener(game.OnTool2Hover);
            var drops = Tool(p[0], "tool3", 250, dropTargets);
            Arm(UI("Bottle", drops.transform), "1standby", "3use");
            drops.onHover.AddListener(game.OnTool3Hover);

            var syringe = Tool(p[1], "tool4", -250, injectTarget);
            Arm(UI("Syringe", syringe.transform), "0standby", "1inject");
            syringe.gameObject.AddComponent<TouchTool>();
            syringe.onHover.AddListener(game.OnTool4Hover);
            syringe.onDragStart.AddListener(_ => game.OnDragNeedleStartEvent());
            var tweezer = Tool(p[1], "tool5", 0, lashTarget);
            // The tweezer's armature and TweezerLogic go on the tool object itself, not on a
            // child.
            Arm(tweezer.gameObject, "3close");
            tweezer.gameObject.AddComponent<TweezerLogic>();
            tweezer.onHover.AddListener(game.OnTool5Hover);
            Tool(p[1], "tool6", 250, germTarget).onHover.AddListener(game.OnTool6Hover);
        }

        /// <summary>A lid-clip target, with the lower and upper clip halves that it moves.</summary>
        static Transform Clip(Transform parent, string name, float x)
        {
            // The target is made at y 0.5, and its "down" and "up" children each get the same two
            // animations.
            var target = Obj(name, parent, x, 0.5f);
            Target(target);
            Arm(Obj("down", target.transform), "2move", "3shtand by");
            Arm(Obj("up", target.transform), "2move", "3shtand by");
            return target.transform;
        }

        /// <summary>A drop target: its first child names the eyeball slot that it clears.</summary>
        static Collider2D Drop(Transform slots, string side, float x)
        {
            // For side "left" at -0.5, this makes drop_left at (-0.5, 1) with a child Target
            // holding eyeball_left. The returned collider is the one on Target.
            var shown = Obj("drop_" + side, slots, x, 1f);
            var target = Obj("Target", shown.transform);
            Obj("eyeball_" + side, target.transform);
            Slot(shown);
            return Target(target);
        }
    }
}
