/*
 * Builds level two's objects through the Common and Kit helpers. The order is: a three-plate
 * canvas, a GameViewController with its anchor, background and black mask, Lisa's armature with
 * her slots and targets, an off-side joystick, the eyelid-surgery marks, the letter chart and the
 * start story. Nine tools come last, each tied to the targets made before it.
 */
using System.Linq;
using BaseFrame;
using Level2;
using UnityEngine;
using UnityEngine.UI;
using static Host.Common;
using static Host.Kit;

namespace Host
{
    /// <summary>
    /// Level 2: Lisa's swollen eyelid, nine tools, then the five rows of the letter chart.
    /// </summary>
    static class Level2Scene
    {
        public static void Build()
        {
            Page<LevelPageManager>();
            var parts = Canvas(3);
            var ui = parts.Canvas.AddComponent<GameUIController>();
            parts.CloseBtn.onClick.AddListener(ui.HideSecondBar);
            Icons(parts.SecondIcons, "ScalpelIcons", "Silver", "Gold", "Pink");

            var view = Obj("GameView", null);
            var game = view.AddComponent<GameViewController>();
            game.useToolInOrder = true;
            // The canvas needs a direct child named Bottom_Anchor. Transform.Find returns null
            // otherwise, and .gameObject then throws.
            game.Bottom_Anchor = parts.Canvas.transform.Find("Bottom_Anchor").gameObject;
            game.bg = Obj("bg", view.transform).transform;
            // The controller keeps the result of Spr as blackMask.
            game.blackMask = Spr(Obj("blackMask", view.transform), "black");
            var container = Obj("container", view.transform, 0, 0, false).transform;
            game.container = container;

            var lisa = Obj("lisa", container);
            game.mainArmature = Arm(lisa, "1standby", "2open_eyes", "3standby_2", "5standby_4", "5happy");
            var clip = Obj("clip", lisa.transform, 3f, 0);
            Arm(clip, "2move");
            Arm(Obj("clip2", clip.transform), "2move");
            // Blanket and Swap start at Color.clear, so Tree shows them with alpha=0.
            Spr(Obj("Blanket", lisa.transform), "blanket").color = Color.clear;
            Spr(Obj("Swap", lisa.transform), "swap").color = Color.clear;
            Obj("ClipTargetPos", Obj("Positions", lisa.transform).transform, 0.3f, 1f);
            var slots = Obj("slots", lisa.transform).transform;
            var swollen = Obj("swollen_eye_1", slots, 0.3f, 1f);
            Spr(Obj("swelling", swollen.transform), "swelling");
            Slot(swollen);
            Obj("eye_1", slots, 0.3f, 1f);
            // Cut i sits at x = i*0.6 - 0.6, which gives 0 and 0.6 at y 1.2. The collider of its
            // child Target belongs to tool3.
            var cutTargets = Enumerable.Range(1, 2).Select(i =>
            {
                var cut = Obj("cut" + i, slots, i * 0.6f - 0.6f, 1.2f);
                Slot(cut);
                return (Collider2D)Target(Obj("Target", cut.transform));
            }).ToArray();
            var inject = Obj("inject", slots, 0.3f, 0.6f);
            Slot(inject);
            var injectTarget = Target(Obj("Target", inject.transform));
            var clipTarget = Target(Obj("ClipTarget", lisa.transform, 0.3f, 1.5f));
            var swellTarget = Target(Obj("SwellTarget", lisa.transform, 0.3f, 1f));
            var coverTarget = Target(Obj("CoverTarget", lisa.transform, 0, -1.5f));
            var lidTarget = Target(Obj("LidTarget", lisa.transform, -0.3f, 1f));

            // The joystick sits at x 10. A click on its TouchTool child goes to game.PlayJoyStick.
            var joystick = Obj("joystick", container, 10, -1);
            Arm(joystick, "2move");
            var touch = Obj("TouchTool", joystick.transform, 0, 0, false);
            Target(touch, false);
            touch.AddComponent<SpriteTouch>().onClick.AddListener(game.PlayJoyStick);

            var surgery = Obj("eyelid_surgery", container).transform;
            Spr(Obj("Background", surgery), "eyelid_bg").color = Color.clear;
            var surgerySlots = Obj("slots", surgery).transform;
            var line = Obj("line", surgerySlots).transform;
            // Line mark i sits at x = i*0.4 - 1.4, so the six marks run from -1.0 to 1.0 in steps
            // of 0.4 at y 0.5.
            var lineTargets = Enumerable.Range(1, 6).Select(i => Mark(line, "mark_line" + i, i * 0.4f - 1.4f, 0.5f)).ToArray();
            var scar = Obj("scar", surgerySlots, 0, 0, false).transform;
            // Scar mark i sits at x = i*0.5 - 1.25, which gives -0.75, -0.25, 0.25 and 0.75. Their
            // parent is made with false.
            var scarTargets = Enumerable.Range(1, 4).Select(i => Mark(scar, "scar" + i, i * 0.5f - 1.25f, 0f)).ToArray();
            Spr(Obj("eye_lid", Obj("eye_lid", surgerySlots).transform), "eye_lid").color = Color.clear;
            var stitchTarget = Target(Obj("StitchTarget", surgerySlots, 0, -0.5f));

            // The letter chart, off screen until the stitching is done.
            var alphabet = Obj("alphabet", container, 10, 0).transform;
            var chartSlots = Obj("slots", alphabet).transform;
            Spr(Obj("alphabet", Obj("alphabet", chartSlots).transform), "letter_chart");
            // For each of the three button texts, this gives which label child, from 0 to 6, is
            // made with true: 2, 4 and 1.
            int[] firstRow = { 2, 4, 1 };
            for (int i = 0; i < 3; i++)
            {
                // The texts sit at x = i - 1, that is -1, 0 and 1, at y -2, the same place as the
                // buttons.
                var text = Obj("buttonText" + (i + 1), chartSlots, i - 1, -2).transform;
                for (int label = 0; label < 7; label++)
                {
                    Spr(Obj(label.ToString(), text, 0, 0, label == firstRow[i]), "label" + label);
                }

                // The button parents are named button, button2 and button3, and each holds a child
                // named button; the target and the Button go on that child.
                var button = Obj("button", Obj(i == 0 ? "button" : "button" + (i + 1), chartSlots, i - 1, -2).transform);
                Target(button, false);
                // A C# for loop shares one i across iterations, so without this copy every
                // listener would read 3 after the loop ends.
                int index = i;
                button.AddComponent<Button>().onClick.AddListener(() => game.ClickButtonEvent(index));
            }

            Spr(Obj("pointer", Obj("pointer", chartSlots).transform, 10, 0), "pointer");
            var rows = Obj("Positions", alphabet).transform;
            // Row i+1 sits at y = 1.5 - i*0.5, which gives 1.5, 1.0, 0.5, 0 and -0.5, all at x
            // -1.5.
            for (int i = 0; i < 5; i++) Obj("row" + (i + 1), rows, -1.5f, 1.5f - i * 0.5f);

            var story = Story<LevelStartStory>(view.transform, parts.BottomText, "startArmature",
                Line("1story", "Vo/40", "My eye is so swollen I can hardly open it.", "lisa"),
                Line("2story", "Vo/41", "Tap Lisa to begin.", "doctor", "StoryTouch"),
                Line("3story", "Vo/42", "We will make it better!", "doctor"));
            game.startStory = story;
            // GetComponentInChildren searches the story object and its children and returns the
            // first Armature it finds.
            game.startArmature = story.GetComponentInChildren<Bone2D.Armature>();

            var p = parts.Plates;
            Tool(p[0], "tool1", -250, clipTarget).onHover.AddListener(game.OnTool1Hover);
            var scalpel = Tool(p[0], "tool2", 0, swellTarget);
            Img(UI("Blade", scalpel.transform), "blade");
            scalpel.onHover.AddListener(game.OnTool2Hover);
            Tool(p[0], "tool3", 250, cutTargets).onHover.AddListener(game.OnTool3Hover);

            // Plate 1 has the syringe, whose armature has two animations and which also gets a
            // TouchTool. Its drag start goes to OnDragStartEvent without the event argument.
            var syringe = Tool(p[1], "tool4", -250, injectTarget);
            Arm(UI("Syringe", syringe.transform), "0standby", "1inject");
            syringe.gameObject.AddComponent<TouchTool>();
            syringe.onHover.AddListener(game.OnTool4Hover);
            syringe.onDragStart.AddListener(_ => game.OnDragStartEvent());
            Tool(p[1], "tool5", 0, coverTarget).onHover.AddListener(game.OnTool5Hover);
            Tool(p[1], "tool6", 250, lidTarget).onHover.AddListener(game.OnTool6Hover);

            // Tools 7 and 8 go over the six line marks and the four scar marks; tool 9 stitches.
            Tool(p[2], "tool7", -250, lineTargets).onHover.AddListener(game.OnTool7Hover);
            Tool(p[2], "tool8", 0, scarTargets).onHover.AddListener(game.OnTool8Hover);
            var needle = Tool(p[2], "tool9", 250, stitchTarget);
            Arm(UI("Needle", needle.transform), "2animation");
            needle.onHover.AddListener(game.OnTool9Hover);
        }

        /// <summary>A dotted mark to go over (a target with its arrow), then the drawn piece, clear
        /// until drawn.</summary>
        static Collider2D Mark(Transform parent, string name, float x, float y)
        {
            // Each mark gets a "dots" child, whose collider is returned with arrow on and 0.15 as
            // Target's third argument. It also gets a "piece" child, whose sprite is named after
            // the mark and starts clear.
            var mark = Obj(name, parent, x, y).transform;
            var dots = Obj("dots", mark);
            Spr(dots, "dots");
            Spr(Obj("piece", mark), name).color = Color.clear;
            return Target(dots, true, 0.15f);
        }
    }
}
