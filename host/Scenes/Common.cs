/*
 * Builds the shared objects of each level scene from Kit's helpers. Page adds the level's page
 * with its praise clips and particles. Canvas lays out the UI and returns its parts in
 * CanvasParts, whose Plates and SecondIcons then serve as parents for Syringe, Spray and Icons.
 * Story and the two quiz builders attach their own components under a given parent. Ids join
 * EngineLoop.SceneName as it stands at build time with tool, group and icon names.
 */
using System;
using System.Linq;
using BaseFrame;
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
    /// <summary>
    /// The parts every level scene has: the page with its particles, the canvas with its buttons,
    /// tips, plates, second bar and text box, and the opening story.
    /// </summary>
    static class Common
    {
        /// <summary>
        /// Page hands this same array to every page, so a change here reaches all levels.
        /// </summary>
        public static readonly string[] Praise = { "Vo/good", "Vo/great", "Vo/well_done" };

        public static T Page<T>() where T : GamePageManager
        {
            var page = Obj("LevelPageManager", null).AddComponent<T>();
            page.praiseSounds = Praise;
            // The three particles are made at the scene root, without a parent.
            Particle("leveldone");
            Particle("tooldone_fullscreen");
            Particle("tool_small");
            return page;
        }

        public class CanvasParts
        {
            public GameObject Canvas;
            public Transform[] Plates;
            public Transform SecondIcons;
            public Button CloseBtn;
            public BottomText BottomText;
        }

        public static CanvasParts Canvas(int plateCount)
        {
            var canvas = UI("Canvas", null);
            // Pixel positions below become world units through this scale: HomeBtn at (-450, 440)
            // px sits at (-4.5, 4.4) in the world.
            canvas.transform.localScale = new Vector3(0.01f, 0.01f, 1);
            var t = canvas.transform;
            Img(UI("HomeBtn", t, -450, 440), "btn_home");
            Img(UI("StoreBtn", t, 350, 440), "btn_store");
            Img(UI("MoreBtnInGame", t, 450, 440), "btn_more");
            // Both hand tips start inactive; the hand sprite sits on a child of HandUITip, while
            // HandClickTip carries its own image.
            var handTip = UI("HandUITip", t, 0, 0, false);
            Img(UI("Hand", handTip.transform), "hand");
            Img(UI("HandClickTip", t, 0, 0, false), "hand_click");
            var bottom = UI("Bottom_Anchor", t, 0, -384).transform;
            var platesParent = UI("BottomPlates", bottom, 0, 90).transform;
            // Names are 1-based, so plateCount 3 gives Plate1 to Plate3, all at x 768 under
            // BottomPlates; plateCount 0 gives an empty array.
            var plates = Enumerable.Range(0, plateCount)
                .Select(i => { var p = UI("Plate" + (i + 1), platesParent, 768, 0); Img(p, "plate"); return p.transform; })
                .ToArray();
            // SecondScrollView finds its close button by the child name "CloseBtn", so the button
            // made below must stay a direct child of this bar under that name.
            var bar = UI("SecondBar", bottom, 0, -284, false);
            bar.AddComponent<SecondScrollView>();
            // The content height of 150 matches the height that Icons gives each icon group.
            var content = UI("Content", UI("Viewport", UI("ScrollBar", bar.transform).transform).transform);
            ((RectTransform)content.transform).sizeDelta = new Vector2(0, 150);
            var close = UI("CloseBtn", bar.transform, 450, 60, false);
            Img(close, "btn_close");
            // Icon groups are kept here, 2000 px out on both axes, outside the rest of the layout.
            var icons = UI("SecondIcons", bottom, 2000, 2000).transform;
            var textBox = UI("BottomText", t, 0, -300);
            var bottomText = textBox.AddComponent<BottomText>();
            // ShowText only flips the sign of this x, so only its size, 400, matters.
            bottomText.headIcon = Img(UI("HeadIcon", textBox.transform, -400, 0), "head");
            return new CanvasParts
            {
                Canvas = canvas,
                Plates = plates,
                SecondIcons = icons,
                CloseBtn = close.AddComponent<Button>(),
                BottomText = bottomText,
            };
        }

        /// <summary>
        /// A group of choice icons for the second bar, one toggle each; a name with a shop type
        /// after a colon ("Purple:All_Content") is for sale.
        /// </summary>
        public static Transform Icons(Transform secondIcons, string groupName, params string[] icons)
        {
            // The width grows by 200 per icon, so three icons make a 600 by 150 group for the
            // layout group to arrange.
            var group = UI(groupName, secondIcons);
            ((RectTransform)group.transform).sizeDelta = new Vector2(200 * icons.Length, 150);
            group.AddComponent<HorizontalLayoutGroup>();
            var toggleGroup = group.AddComponent<ToggleGroup>();
            foreach (var entry in icons)
            {
                // An entry without a colon leaves iapShopType at its default, Free, the first
                // member of the enum; segments after a second colon are ignored.
                var parts = entry.Split(':');
                var icon = UI(parts[0], group.transform);
                Img(UI("Bg", icon.transform), "icon_bg");
                Img(UI("Icon", icon.transform), parts[0]);
                icon.AddComponent<Toggle>().group = toggleGroup;
                var button = icon.AddComponent<ToolIconButton>();
                // For example, scene "Level2", group "Colors" and icon "Purple" give
                // "Level2_Colors_Purple", the key that Unlock writes to PlayerPrefs.
                button.id = EngineLoop.SceneName + "_" + groupName + "_" + parts[0];
                if (parts.Length > 1)
                {
                    // Enum.Parse is case-sensitive and throws an ArgumentException for a name that
                    // IapShopType lacks.
                    button.iapShopType = (IapPopUp.IapShopType)Enum.Parse(typeof(IapPopUp.IapShopType), parts[1]);
                }
            }

            return group.transform;
        }

        /// <summary>
        /// Twelve clip names, "syringe0" to "syringe11".
        /// </summary>
        public static readonly string[] SyringeClips = Enumerable.Range(0, 12).Select(i => "syringe" + i).ToArray();

        /// <summary>A syringe whose armature plays its later clips on the taps on its plunger.</summary>
        public static CollisionTriggerTool Syringe(Transform plate, string name, float x, Collider2D target)
        {
            var tool = Tool(plate, name, x, target);
            Arm(UI("Syringe", tool.transform), SyringeClips);
            // The plunger sits 40 px above the tool's centre and carries the TouchTool that takes
            // the taps.
            UI("Plunger", tool.transform, 0, 40).AddComponent<TouchTool>();
            return tool;
        }

        /// <summary>A spray can: its armature plays "3use" while its particle sprays.</summary>
        public static CollisionTriggerTool Spray(Transform plate, string name, float x, Collider2D target)
        {
            var tool = Tool(plate, name, x, target);
            Arm(UI("Can", tool.transform), "3use");
            // Parented to the tool, the spray particle moves with it while it is dragged.
            Particle("Spray", tool.transform);
            return tool;
        }

        /// <summary>
        /// The role chooses the head icon in Story; an empty interaction means the line waits for
        /// no tap.
        /// </summary>
        public static SoundTimeLinePlayer.TimeLineData Line(string animation, string voice, string text,
            string role, string interaction = "") =>
            new SoundTimeLinePlayer.TimeLineData
            {
                animation = animation,
                filePath = voice,
                text = text,
                role = role,
                interaction = interaction,
            };

        /// <summary>
        /// The opening story: its armature plays each line's animation; a line with an interaction
        /// waits for a tap on that object.
        /// </summary>
        public static T Story<T>(Transform parent, BottomText bottomText, string armature,
            params SoundTimeLinePlayer.TimeLineData[] lines) where T : LevelStoryBase
        {
            var go = Obj("StartStory", parent);
            var story = go.AddComponent<T>();
            story.bottomText = bottomText;
            story.timeline = lines.ToList();
            // Distinct gives each role a single head sprite, keyed by role and loaded from "head_"
            // plus the role.
            foreach (var role in lines.Select(l => l.role).Distinct())
            {
                story.headIconSprites[role] = Art("head_" + role);
            }

            // The armature gets one clip per line, in line order, with repeats kept.
            Arm(Obj(armature, go.transform), lines.Select(l => l.animation).ToArray());
            foreach (var line in lines.Where(l => l.interaction != string.Empty))
            {
                // Each interaction object sits 0.5 world units above the story root and has a
                // radius-1 trigger with no arrow; SpriteTouch is reached through that collider.
                Target(Obj(line.interaction, go.transform, 0, 0.5f), false, 1f).gameObject.AddComponent<SpriteTouch>();
            }

            return story;
        }

        /// <summary>
        /// A picture quiz (colour-blind or colour check), inactive: BG with a picture of three
        /// frames, A with one answer button per frame in frame order, and its particle.
        /// </summary>
        public static T Quiz<T>(Transform parent, string name) where T : MonoBehaviour
        {
            // Art names follow the quiz name: the frames are name_0 to name_2 and the answers
            // name_answer0 to name_answer2.
            var check = UI(name, parent, 0, 0, false);
            var picture = UI("Picture", UI("BG", check.transform).transform);
            Img(picture, name + "_0");
            picture.AddComponent<DisplaySpriteFrames>().frames =
                Enumerable.Range(0, 3).Select(i => Art(name + "_" + i)).ToArray();
            var answers = UI("A", check.transform, 0, -250).transform;
            for (int i = 0; i < 3; i++)
            {
                // x runs -250, 0, 250, so answer i lines up under frame i.
                Img(UI("Answer" + i, answers, i * 250 - 250, 0), name + "_answer" + i).gameObject.AddComponent<Button>();
            }

            Particle("Particle", check.transform);
            // The component is added last, once all children exist; because the object is
            // inactive, its Awake waits until it is shown.
            return check.AddComponent<T>();
        }

        /// <summary>
        /// The letter-E quiz, inactive: BG/A with the LEFT, RIGHT, UP, DOWN buttons in that order,
        /// and BG/Question with nine black letters, turned and mirrored so that each direction
        /// occurs.
        /// </summary>
        public static VisualAcuityCheck LetterQuiz(Transform parent)
        {
            var check = UI("VisualAcuityCheck", parent, 0, 0, false);
            var bg = UI("BG", check.transform).transform;
            var answers = UI("A", bg, 0, -250).transform;
            foreach (var dir in new[] { "LEFT", "RIGHT", "UP", "DOWN" })
            {
                // childCount is read before each button is added, giving x -300, -100, 100 and 300
                // in LEFT, RIGHT, UP, DOWN order.
                Img(UI(dir, answers, answers.childCount * 200 - 300, 0), "arrow_" + dir).gameObject.AddComponent<Button>();
            }

            var question = UI("Question", bg, 0, 100).transform;
            for (int i = 0; i < 9; i++)
            {
                // The nine letters run from x -400 to 400 in steps of 100.
                var letter = UI("E" + (i + 1), question, i * 100 - 400, 0);
                Img(letter, "letter_E").color = Color.black;
                // i % 4 gives four poses: letters 1, 5 and 9 are mirrored, 2 and 6 are left as
                // drawn, 3 and 7 are turned 90°, and 4 and 8 are turned 270°.
                switch (i % 4)
                {
                    case 0: letter.transform.localScale = new Vector3(-1, 1, 1); break;
                    case 2: letter.transform.localEulerAngles = new Vector3(0, 0, 90); break;
                    case 3: letter.transform.localEulerAngles = new Vector3(0, 0, 270); break;
                }

                letter.AddComponent<VisualLetterE>();
            }

            Particle("Particle", check.transform);
            // As in Quiz, the checker is added after its letters and buttons, on an inactive
            // object.
            return check.AddComponent<VisualAcuityCheck>();
        }
    }
}
