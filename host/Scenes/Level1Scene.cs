/*
 * Builds level one's objects through the Common and Kit helpers. The order is: a page, a
 * four-plate canvas, a GameViewController on GameView, the mother's armature with her slots and
 * targets, the close-up eye, the zero-scale new eye and its plate, then the start story. The
 * controller's fields are filled as each part is made. The twelve tools come last because each is
 * handed the colliders made earlier.
 */
using System.Linq;
using BaseFrame;
using Bone2D;
using Level1;
using UnityEngine;
using UnityEngine.UI;
using static Host.Common;
using static Host.Kit;

namespace Host
{
    /// <summary>
    /// Level 1: the mother's eye, treated with twelve tools, three to a plate.
    /// </summary>
    static class Level1Scene
    {
        /// <summary>
        /// One order serves the colour children under eye3, under the close-up eye and in every
        /// new-eye slot, so all of them list their colours the same way.
        /// </summary>
        static readonly string[] EyeColours = { "Blue", "Green", "Brown", "Purple" };

        public static void Build()
        {
            Page<LevelPageManager>();
            var parts = Canvas(4);
            var ui = parts.Canvas.AddComponent<GameUIController>();
            // The close button is wired to the controller's HideSecondBar.
            parts.CloseBtn.onClick.AddListener(ui.HideSecondBar);
            Icons(parts.SecondIcons, "ScalpelIcons", "Blue", "Green", "Brown", "Purple:All_Content");

            var view = Obj("GameView", null);
            var game = view.AddComponent<GameViewController>();
            game.useToolInOrder = true;
            // Everything else in the level hangs under this container, which is made with false as
            // its last argument.
            var container = Obj("container", view.transform, 0, 0, false).transform;
            game.container = container;

            // The mother, with the bands, the first injection and the clips on her face.
            var mom = Obj("mom", container);
            // The ten animation names go to Arm, and its result becomes game.mainArmature.
            game.mainArmature = Arm(mom, "1stabdby_zb", "2stabdby_zb2", "3stabdby_zb3", "4stabdby_zb4",
                "5stabdby_zb_bind", "6stabdby_zb_sleep", "8stabdby_zb_open_eye", "9stabdby_zb_with_eye",
                "10stabdby_zb_no_eye", "11stabdby_zb_human");
            var clips = Obj("clips", mom.transform, 1.5f, 0.5f);
            Arm(clips, "2move");
            Arm(Obj("clip2", clips.transform), "2move");
            var momSlots = Obj("slots", mom.transform).transform;
            var eye3 = Obj("eye3", momSlots, 0.4f, 1f);
            Spr(Obj("socket", eye3.transform), "eye_socket");
            Spr(Obj("closed", eye3.transform), "eye_closed");
            // eye3's children are socket, closed, then the four colours, so the colour children
            // sit at positions 2 to 5.
            foreach (var colour in EyeColours) Spr(Obj(colour, eye3.transform), "eye_" + colour);
            Slot(eye3, 1);
            var wound = Obj("wound", momSlots, 0.4f, 1f);
            Slot(wound, 0);
            var probeTarget = Target(Obj("Target", wound.transform));
            Obj("Background", mom.transform);
            var bands = Obj("Bands", mom.transform).transform;
            // Band i sits at x = -1.5 + i*0.6, which gives -0.9, -0.3, 0.3 and 0.9 at y 2.2. Only
            // band1 gets true as the last argument. The cast makes the array Collider2D[], which
            // is what the tool takes.
            var bandColliders = Enumerable.Range(1, 4).Select(i =>
            {
                var band = Obj("band" + i, bands, -1.5f + i * 0.6f, 2.2f, i == 1);
                Spr(Obj("Band", band.transform, 0, 0, false), "band");
                Obj("TargetPos", band.transform);
                return (Collider2D)Target(band, false);
            }).ToArray();
            // HandTipPos lists the four band transforms in the same order as the band tool's
            // targets.
            game.HandTipPos = bandColliders.Select(c => c.transform).ToList();
            var injectTarget = Target(Obj("InjectTarget", mom.transform, -1f, 0.5f), false);
            var clipTarget = Target(Obj("ClipTarget", mom.transform, 0.4f, 1f), false);

            // The eye seen close up.
            var eyeView = Obj("Eye", container, 0, 0, false).transform;
            var inside = Obj("eye_inside", eyeView);
            Arm(inside, "2move_eye", "4move_eye_new1", "4move_eye_new2");
            var insideSlots = Obj("slots", inside.transform).transform;
            var dirt = Obj("dirt", insideSlots, -0.5f, 0.5f);
            Spr(dirt, "dirt");
            Slot(dirt);
            // Dirt is its own target, for the rubbing tool on plate 1.
            var dirtTarget = Target(dirt);
            var newEye = Obj("eye", insideSlots);
            Spr(Obj("empty", newEye.transform), "eye_empty");
            foreach (var colour in EyeColours) Spr(Obj(colour, newEye.transform), "eye_" + colour);
            Slot(newEye, 0);
            var maskTarget = Target(Obj("MaskTarget", insideSlots, 0, -0.5f));
            var drawerTargets = Enumerable.Range(1, 2).Select(i =>
            {
                // Drawer i sits at x = i*1.2 - 1.8, which is -0.6 and 0.6. Its child Target is the
                // suction tool's collider.
                var drawer = Obj("drawer" + i, insideSlots, i * 1.2f - 1.8f, 0);
                Slot(drawer);
                return (Collider2D)Target(Obj("Target", drawer.transform), false);
            }).ToArray();
            var injectTarget2 = Target(Obj("InjectTarget", insideSlots, -1f, -1f));
            var handleTarget = Target(Obj("HandleTarget", insideSlots, 1f, -1f));
            var sprayTarget = Target(Obj("SprayTarget", insideSlots, 0, 1.5f));
            var positions = Obj("Positions", eyeView).transform;
            var dragBack = Obj("EyeDragBackCollider", positions, 1.5f, -1f, false);
            // The drag-back collider takes 0.6 as Target's third argument. Its SpriteTouch calls
            // game.DragBackEbent on click.
            Target(dragBack, false, 0.6f);
            dragBack.AddComponent<SpriteTouch>().onClick.AddListener(game.DragBackEbent);
            Spr(Obj("Arrow", positions, 1.5f, -0.5f, false), "arrow");

            // The new eye that the scalpel step makes, one child per colour in each slot.
            var eye = Obj("eye", container, -2f, 1f);
            // The new eye starts at zero scale, so Tree lists it with scale=0.
            eye.transform.localScale = Vector3.zero;
            Arm(eye, "1standby", "5activate_eye");
            var eyeSlots = Obj("slots", eye.transform).transform;
            foreach (var slot in new[] { "liquid_down_1", "liquid_up_1", "1", "pupil1", "pupil2" })
            {
                var s = Obj(slot, eyeSlots);
                // Each of the five slots gets four colour children, all made with false; the
                // sprite name joins slot and colour, as in "pupil1_Brown".
                foreach (var colour in EyeColours) Spr(Obj(colour, s.transform, 0, 0, false), slot + "_" + colour);
            }

            Spr(Obj("highlight", eye.transform, 0, 0, false), "eye_highlight");
            Spr(Obj("bg", eye.transform), "eye_bg");
            var dropTarget = Target(Obj("DropTarget", eye.transform), false);

            // The plate is placed at x 10, y -2.
            var plate = Obj("EyePlate", view.transform, 10, -2);
            Spr(Obj("EyeOnPlate", plate.transform, 0, 0, false), "eye_on_plate");
            var eyeDrag = Obj("EyeDragCollider", view.transform, 0, -2, false);
            Target(eyeDrag, false, 0.6f);
            Spr(Obj("Hint", eyeDrag.transform, 0, 0, false), "hand_drag");
            // A click on the eye-drag collider goes to game.DragEye, and the controller keeps its
            // transform as EyeDragCollider.
            eyeDrag.AddComponent<SpriteTouch>().onClick.AddListener(game.DragEye);
            game.EyeDragCollider = eyeDrag.transform;
            var folder = Obj("EyeIconFolder", view.transform).transform;
            // The icon folder holds one empty child per colour, in EyeColours order.
            foreach (var colour in EyeColours) Obj(colour, folder);
            game.EyeIconFolder = folder;
            game.ClipPos = Obj("ClipPos", view.transform, 0.4f, 1.2f).transform;
            game.JoyStickPos = Obj("JoyStickPos", view.transform, 3f, -1f).transform;

            // Only the second story line carries "StoryTouch".
            game.startStory = Story<LevelStartStory>(view.transform, parts.BottomText, "storyArm",
                Line("1story", "Vo/1", "Mom, your eye hurts so much!", "girl"),
                Line("2story", "Vo/2", "Tap mom to take her to the eye doctor.", "girl", "StoryTouch"),
                Line("3story", "Vo/3", "Don't worry, we will make it better.", "doctor"));

            // The plates, in the order that tools[n] assumes.
            var p = parts.Plates;
            // The band tool's targets are the four band colliders, and it wires drag start and end
            // as well as hover.
            var band = Tool(p[0], "tool1", -250, bandColliders);
            band.onHover.AddListener(game.OnTool1Hover);
            // These lambdas drop the event argument, because the controller's handlers take none.
            band.onDragStart.AddListener(_ => game.OnDragStartEvent());
            band.onDragEnd.AddListener(_ => game.OnDragEndEvent());
            Syringe(p[0], "tool2", 0, injectTarget).onHover.AddListener(game.OnTool2Hover);
            Tool(p[0], "tool3", 250, clipTarget).onHover.AddListener(game.OnTool3Hover);
            var joystick = UI("joystick", p[0], 350, 0);
            Arm(joystick, "2move");
            var joystickTouch = joystick.AddComponent<SpriteTouch>();
            // Send in CommandReader skips disabled behaviours, so a click on the joystick reaches
            // PlayJoyStick only once this SpriteTouch is enabled.
            joystickTouch.enabled = false;
            joystickTouch.onClick.AddListener(game.PlayJoyStick);

            var rub = Tool(p[1], "tool4", -250, dirtTarget);
            rub.onHover.AddListener(game.OnTool4Hover);
            var mask = Tool(p[1], "tool5", 0, maskTarget);
            // The mask's Lid child carries an Animator as well as its "2close" armature.
            var lid = UI("Lid", mask.transform);
            lid.AddComponent<Animator>();
            Arm(lid, "2close");
            mask.onHover.AddListener(game.OnTool5Hover);
            var suck = Tool(p[1], "tool6", 250, drawerTargets);
            Arm(UI("Pump", suck.transform), "2use");
            suck.onHover.AddListener(game.OnTool6Hover);

            // The scalpel has no targets. Its raycastTarget is off, so CommandReader's Touchable
            // refuses it with "not touchable". Its UITouchScale starts disabled, and its drag
            // start goes straight to OnTool7DragStart with the event.
            var scalpel = Tool(p[2], "tool7", -250);
            scalpel.GetComponent<Image>().raycastTarget = false;
            scalpel.gameObject.AddComponent<UITouchScale>().enabled = false;
            scalpel.onDragStart.AddListener(game.OnTool7DragStart);
            Tool(p[2], "tool8", 0, probeTarget).onHover.AddListener(game.OnTool8Hover);
            var drops = Tool(p[2], "tool9", 250, dropTarget);
            Arm(UI("Bottle", drops.transform), "2use");
            drops.onHover.AddListener(game.OnTool9Hover);

            // Plate 3 uses the Syringe and Spray helpers, with the close-up eye's targets.
            Syringe(p[3], "tool10", -250, injectTarget2).onHover.AddListener(game.OnTool10Hover);
            var handle = Tool(p[3], "tool11", 0, handleTarget);
            Arm(UI("Handle", handle.transform), "3use");
            handle.onHover.AddListener(game.OnTool11Hover);
            Spray(p[3], "tool12", 250, sprayTarget).onHover.AddListener(game.OnTool12Hover);
        }
    }
}
