/*
 * Turns each text line into input for the running game. Execute splits the line, echoes it and
 * dispatches load, wait, click, drag or tree. Click and drag resolve their paths through Find and
 * Touchable, then deliver pointer events through Send, with EngineLoop.Step or Run between the
 * phases so the game can react. Tree prints the active hierarchy together with what each object
 * shows. Every failure raises CommandException, and Execute turns it into a one-line answer.
 */
using System;
using System.Globalization;
using System.Linq;
using BaseFrame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Reads the player's commands, one a line: load Scene · wait seconds · click path ·
    /// drag toolPath targetPath [seconds] · tree [path]. Paths run from a root object, as in
    /// GameObject.Find. A bad command or path is answered with one line, and the game goes on.
    /// </summary>
    public class CommandReader
    {
        public void Execute(string line)
        {
            // Spaces and tabs both split, and empty entries are dropped, so "click  a/b" and
            // "click a/b" mean the same. A path that contains a space cannot be given.
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and # lines are skipped before the echo, so they leave nothing in the
            // output.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return;
            }

            EngineLoop.Print("> " + line.Trim());
            try
            {
                // Matching is case sensitive, and the when guards check the word count. A known
                // command with the wrong count falls out of the switch and is answered as unknown;
                // for example, "wait" on its own.
                switch (words[0])
                {
                    case "load" when words.Length == 2:
                        // After Loading.Create, EngineLoop.Run gets 1, the same call that wait
                        // makes with its parsed number.
                        Loading.Create(words[1]);
                        EngineLoop.Run(1f);
                        return;
                    case "wait" when words.Length == 2:
                        EngineLoop.Run(Seconds(words[1]));
                        return;
                    case "click" when words.Length == 2:
                        Click(words[1]);
                        return;
                    case "drag" when words.Length == 3 || words.Length == 4:
                        // A drag with no fourth word holds for 0.5.
                        Drag(words[1], words[2], words.Length == 4 ? Seconds(words[3]) : 0.5f);
                        return;
                    case "tree" when words.Length <= 2:
                        Tree(words.Length == 2 ? words[1] : null);
                        return;
                }

                EngineLoop.Print("? unknown command: " + line.Trim());
            }
            catch (CommandException e)
            {
                EngineLoop.Print("? " + e.Message);
            }
        }

        /// <summary>
        /// Private to the reader; its message is printed after "? ".
        /// </summary>
        class CommandException : Exception
        {
            public CommandException(string message) : base(message) { }
        }

        static float Seconds(string word)
        {
            float seconds;
            // Invariant culture makes "0.5" parse the same on every locale. A negative value such
            // as "-1" is refused with the same message as a word that is not a number.
            if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
            {
                throw new CommandException("not a number of seconds: " + word);
            }

            return seconds;
        }

        static GameObject Find(string path)
        {
            // GameObject.Find returns active objects only, so an inactive object is reported as if
            // it did not exist.
            var go = GameObject.Find(path);
            if (go == null)
            {
                throw new CommandException("nothing active at " + path);
            }

            return go;
        }

        /// <summary>
        /// The object that takes a touch: not while the block layer is up, and not where its
        /// Graphic has raycastTarget off.
        /// </summary>
        static GameObject Touchable(string path)
        {
            // Find runs before the block check, so a wrong path is reported as a wrong path even
            // while input is blocked.
            var go = Find(path);
            if (BlockLayer.IsShown)
            {
                throw new CommandException("input is blocked");
            }

            // An object with no Graphic, such as a sprite with a collider, passes this check.
            var graphic = go.GetComponent<Graphic>();
            if (graphic != null && !graphic.raycastTarget)
            {
                throw new CommandException("not touchable: " + path);
            }

            return go;
        }

        /// <summary>
        /// Delivers an event to the enabled handlers of the object, or of its nearest parent that
        /// has one, as the engine's event system does.
        /// </summary>
        static bool Send<T>(GameObject go, Action<T> handle) where T : class
        {
            // Walks from the object up to the root and stops at the first level that has at least
            // one enabled handler of T; parents above that level never get the event. Disabled
            // behaviours are left out, so a disabled handler counts as absent. For example, a
            // child with no handler passes a click on to the first parent that has one.
            for (var t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.GetComponents<Behaviour>().Where(b => b.enabled).OfType<T>().ToList();
                if (handlers.Count == 0)
                {
                    continue;
                }

                foreach (var handler in handlers)
                {
                    // Each handler call goes through EngineLoop.Guard, one handler at a time.
                    EngineLoop.Guard(() => handle(handler));
                }

                return true;
            }

            return false;
        }

        static void Click(string path)
        {
            var go = Touchable(path);
            // One data object, made from the object's transform position, is shared by all three
            // phases.
            var data = new PointerEventData(go.transform.position);
            bool taken = Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            // The step between down and up lets the game run a frame with the pointer held.
            EngineLoop.Step();
            // The bool |= does not short-circuit, so up and click are still sent after down was
            // taken. taken ends true if any of the three phases found a handler.
            taken |= Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            taken |= Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            EngineLoop.Step();
            // This is only printed, not thrown, so the command still ends normally.
            if (!taken)
            {
                EngineLoop.Print("? nothing there takes a touch: " + path);
            }
        }

        static void Drag(string toolPath, string targetPath, float hold)
        {
            var tool = Touchable(toolPath);
            var target = Find(targetPath);
            var drag = tool.GetComponent<UGUIDrag>();
            // With a UGUIDrag whose triggerPos is set, the press starts at that point; otherwise
            // it starts at the tool's own position.
            var grip = drag != null && drag.triggerPos != null ? drag.triggerPos.position : tool.transform.position;
            var data = new PointerEventData(grip);
            // Send's results are ignored here, so a tool with no drag handlers gives no answer
            // line.
            Send<IPointerDownHandler>(tool, h => h.OnPointerDown(data));
            Send<IBeginDragHandler>(tool, h => h.OnBeginDrag(data));
            EngineLoop.Step();
            // The pointer jumps to the target in one move, so handlers get a single OnDrag.
            data.position = target.transform.position;
            Send<IDragHandler>(tool, h => h.OnDrag(data));
            // The tool stays over the target for the hold time before it is released.
            EngineLoop.Run(hold);
            // Release happens at the target's position, because data.position was moved there.
            Send<IPointerUpHandler>(tool, h => h.OnPointerUp(data));
            Send<IEndDragHandler>(tool, h => h.OnEndDrag(data));
            EngineLoop.Step();
        }

        static void Tree(string path)
        {
            if (path == null)
            {
                // With no path, each root from EngineLoop.RootObjects is printed from depth 0.
                foreach (var root in EngineLoop.RootObjects)
                {
                    Tree(root.transform, 0);
                }

                return;
            }

            Tree(Find(path).transform, 0);
        }

        /// <summary>
        /// Each active object with what it shows: sprite, colour alpha, a slot's display index,
        /// a text box's line.
        /// </summary>
        static void Tree(Transform t, int depth)
        {
            // An inactive object ends the walk here, so none of its children are printed either.
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }

            var shows = "";
            var image = t.GetComponent<Image>();
            var sprite = t.GetComponent<SpriteRenderer>();
            var slot = t.GetComponent<Bone2D.Slot>();
            var text = t.GetComponent<BottomText>();
            if (image != null && image.sprite != null) shows += " sprite=" + image.sprite.name;
            if (sprite != null && sprite.sprite != null) shows += " sprite=" + sprite.sprite.name;
            // Alpha is printed only when it is below 1. "0.##" gives 0.333 as "0.33", 0.5 as "0.5"
            // and 0 as "0".
            if (image != null && image.color.a < 1) shows += " alpha=" + image.color.a.ToString("0.##", CultureInfo.InvariantCulture);
            if (sprite != null && sprite.color.a < 1) shows += " alpha=" + sprite.color.a.ToString("0.##", CultureInfo.InvariantCulture);
            if (slot != null) shows += " slot=" + slot.displayIndex + (slot.color.a < 1 ? " alpha=" + slot.color.a.ToString("0.##", CultureInfo.InvariantCulture) : "");
            if (text != null) shows += " text=\"" + text.text + "\"";
            // rgb is printed for an Image only, and only when some channel is below 1.
            if (image != null && (image.color.r < 1 || image.color.g < 1 || image.color.b < 1))
                shows += " rgb=" + string.Join(",", new[] { image.color.r, image.color.g, image.color.b }.Select(c => c.ToString("0.##", CultureInfo.InvariantCulture)));
            // localEulerAngles runs from 0 to 360, so a turn of -10 prints as 350. The value is
            // rounded to whole degrees.
            if (t.localEulerAngles.z > 0.01f) shows += " turned=" + t.localEulerAngles.z.ToString("0", CultureInfo.InvariantCulture);
            if (t.localScale.x < 0) shows += " mirrored";
            // Exactly zero x scale is flagged, so objects kept at zero scale show as scale=0.
            if (t.localScale.x == 0) shows += " scale=0";
            // Each depth level indents by two spaces.
            EngineLoop.Print(new string(' ', depth * 2) + t.name + shows);
            foreach (Transform child in t)
            {
                Tree(child, depth + 1);
            }
        }
    }
}
