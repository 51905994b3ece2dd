using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CyleRio.Overlord;
using Mafi;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Blueprints;
using Mafi.Core.Entities.Static;
using Mafi.Core.Terrain;
using Mafi.Core.Vehicles;
using Mafi.Unity;
using Mafi.Unity.Camera;
using Mafi.Unity.Entities;
using Mafi.Unity.Entities.Static;
using Mafi.Unity.Terrain;
using Mafi.Unity.Ui.Controllers.LayoutEntityPlacing;
using Mafi.Unity.Ui.Library.Inspectors;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using UnityEngine;
using UnityEngine.UIElements;
using UtilitiesPP;
using Label = UnityEngine.UIElements.Label;
using Toggle = Mafi.Unity.UiToolkit.Library.Toggle;
using Slider = Mafi.Unity.UiToolkit.Library.Slider;
using TextField = UnityEngine.UIElements.TextField;

namespace Example
{
    /// <summary>
    /// Plays the game's part: the stand-in game loads the mod through its entry class, and each command a user
    /// types becomes input, frames or simulation steps; `ui` and `world` print what a player would see.
    /// Screen points are pixels with y from the top.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Everything goes to this writer: command results, printouts and forwarded log lines.
        /// </summary>
        private readonly TextWriter _out;
        public StandInGame Game { get; }
        public UtilitiesPPMod Mod { get; }

        public Host(TextWriter output)
        {
            _out = output;
            Mod = new UtilitiesPPMod();
            Game = new StandInGame(Mod);
            // Log.MessageLogged is a static event, so this subscription keeps the host reachable
            // until Dispose removes it.
            Log.MessageLogged += OnLog;
        }

        private void OnLog(string line) { _out.WriteLine("log: " + line); }

        public void Dispose() { Log.MessageLogged -= OnLog; }

        public T Get<T>() { return Game.Resolver.Resolve<T>(); }

        public void Load(string save)
        {
            // World.Build fills the world for any save name. The two frames afterwards let frame
            // updates run on the new world before the version line is printed.
            Game.LoadSave(save, World.Build);
            Frames(2);
            _out.WriteLine("Loaded save '" + save + "' (game " + GameVersion.Version.Major + "." + GameVersion.Version.Minor + "." + GameVersion.Version.Patch + ").");
        }

        public void Frames(int n)
        {
            for (int i = 0; i < n; i++) Game.Frame();
        }

        public void Execute(string line)
        {
            // Splitting drops repeated spaces, so a holds just the words. rest keeps the original
            // spacing of everything after the command word, for labels that contain spaces.
            string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return;
            // This is cut from the trimmed line, so rest starts right after the first word. For
            // "click Belt speed" it is "Belt speed".
            string rest = line.Trim().Substring(a[0].Length).Trim();
            try
            {
                switch (a[0])
                {
                    case "help": _out.WriteLine(Help); break;
                    case "ui": PrintUi(); break;
                    case "world": PrintWorld(); break;
                    case "click": Click(rest); break;
                    case "toggle": ToggleRow(rest); break;
                    case "swatch": ClickSwatch(rest); break;
                    // The last word is the value and everything before the last space is the
                    // label. "slider Belt speed 40" gives label "Belt speed" and value 40. With no
                    // space, LastIndexOf gives -1 and Substring throws
                    // ArgumentOutOfRangeException, which the catch below reports.
                    case "slider": SetSlider(rest.Substring(0, rest.LastIndexOf(' ')), F(a[a.Length - 1])); break;
                    case "field": TypeField(rest.Substring(0, rest.LastIndexOf(' ')), a[a.Length - 1]); break;
                    case "press": Press(rest); break;
                    // Missing coordinates index past a and throw IndexOutOfRangeException, and
                    // non-numbers throw FormatException. Both end in the bad-arguments message.
                    case "drag": Drag(F(a[1]), F(a[2]), F(a[3]), F(a[4])); break;
                    case "leftclick": LeftClick(F(a[1]), F(a[2])); break;
                    case "grip": Grip(F(a[1]), F(a[2])); break;
                    case "gripreset": GripReset(); break;
                    case "movewin": MoveWindow(F(a[1]), F(a[2])); break;
                    case "inspect": Inspect(int.Parse(a[1])); break;
                    case "frames": Frames(int.Parse(a[1])); _out.WriteLine("Ran " + a[1] + " frames."); break;
                    case "sim": Sim(int.Parse(a[1])); break;
                    // Any word other than "on" sets the simulation running.
                    case "pause": Get<Simulation>().IsPaused = a[1] == "on"; _out.WriteLine("Simulation " + (a[1] == "on" ? "paused." : "running.")); break;
                    case "blueprint": PlaceBlueprint(a[1], int.Parse(a[2]), int.Parse(a[3])); break;
                    case "demolish": Demolish(int.Parse(a[1])); break;
                    case "bind": Bind(a[1], string.Join(" ", a.Skip(2))); break;
                    // Without a percentage the multipliers are computed at 200%.
                    case "boost": Boost(a.Length > 1 ? int.Parse(a[1]) : 200); break;
                    case "save": Game.Save(); _out.WriteLine("Saved '" + Game.SaveName + "'."); break;
                    case "load": Load(a[1]); break;
                    default: _out.WriteLine("Unknown command '" + a[0] + "'. Type 'help'."); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                // Only parsing and argument errors become this message; any other exception leaves
                // Execute.
                _out.WriteLine("Bad arguments for '" + a[0] + "'. Type 'help'.");
            }
        }

        /// <summary>
        /// quit is listed here but handled by the input loop in Program, which stops before calling
        /// Execute; passed to Execute it would be an unknown command.
        /// </summary>
        private const string Help =
            "ui | world | click TEXT|#RRGGBB|ICON | toggle TEXT | swatch TEXT | slider TEXT VALUE | field TEXT VALUE | press KEY[+KEY...]\n" +
            "drag X1 Y1 X2 Y2 | leftclick X Y | grip DX DY | gripreset | movewin DX DY | inspect ID\n" +
            "frames N | sim N | pause on|off | blueprint NAME X Y | demolish ID | bind ID COMBO | boost [PCT] | save | load NAME | quit";

        /// <summary>
        /// Invariant culture makes "1.5" parse the same under any system locale.
        /// </summary>
        private static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        // ----- input -----

        public void Press(string combo)
        {
            // Key names must match KeyCode members, e.g. "LeftControl+F". An unknown name makes
            // Enum.Parse throw ArgumentException.
            var keys = combo.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim())).ToList();
            // All keys go down together and stay down for exactly one frame. The second frame lets
            // the mod see them released, so a later press starts with no keys held.
            foreach (var k in keys) Input.SetKey(k, true);
            Game.Frame();
            foreach (var k in keys) Input.SetKey(k, false);
            Game.Frame();
            _out.WriteLine("Pressed " + combo + ".");
        }

        /// <summary>
        /// Unity measures mouse y from the bottom, so y is flipped. On a 1080-pixel-high screen, y
        /// 100 from the top becomes 980.
        /// </summary>
        private static void MouseAt(float x, float y) { Input.mousePosition = new Vector3(x, Screen.height - y, 0f); }

        public void Drag(float x1, float y1, float x2, float y2)
        {
            // The button stays down across three frames, at the start, the midpoint and the end,
            // so per-frame drag handling sees motion. Drag 0 0 100 200 passes (50, 100).
            MouseAt(x1, y1);
            Input.SetMouseButton(0, true);
            Game.Frame();
            MouseAt((x1 + x2) / 2f, (y1 + y2) / 2f);
            Game.Frame();
            MouseAt(x2, y2);
            Game.Frame();
            Input.SetMouseButton(0, false);
            // Two frames after release let the drop be handled before printing.
            Game.Frame();
            Game.Frame();
            _out.WriteLine("Dragged from (" + x1 + ", " + y1 + ") to (" + x2 + ", " + y2 + ").");
        }

        public void LeftClick(float x, float y)
        {
            MouseAt(x, y);
            Input.SetMouseButton(0, true);
            Game.Frame();
            Input.SetMouseButton(0, false);
            Game.Frame();
            // The extra frame lets handling of the release finish before printing.
            Game.Frame();
            _out.WriteLine("Clicked at (" + x + ", " + y + ").");
        }

        public void Sim(int n)
        {
            for (int i = 0; i < n; i++)
            {
                // Each simulation step is followed by a frame so the UI side catches up with the
                // new state.
                Game.SimStep();
                Game.Frame();
            }
            _out.WriteLine("Ran " + n + " simulation steps" + (Get<Simulation>().IsPaused ? " (paused)." : "."));
        }

        // ----- UI -----

        private static IEnumerable<VisualElement> Visible(VisualElement e)
        {
            // A hidden element hides its whole subtree, matching what a player sees. The walk is
            // depth-first, parent before children.
            if (e.style.display.value == DisplayStyle.None) yield break;
            yield return e;
            // Children are copied to a list first, so a change to the child list while the lazy
            // sequence is consumed does not break the walk.
            foreach (var c in e.Children().ToList())
                foreach (var d in Visible(c)) yield return d;
        }

        private static IEnumerable<VisualElement> VisibleOnScreen() { return Visible(Panel.Screen.visualTree); }

        /// <summary>
        /// Null for anything that is not a text element.
        /// </summary>
        private static string TextOf(VisualElement e) { return (e as TextElement)?.text; }

        public bool Click(string text)
        {
            // Matches are tried in priority order: a text button by its label, any text element, a
            // printed token such as "[x]" or "<icon>", an icon button by file name, then a colour
            // box as "#RRGGBB". Each pass walks the tree again, and the first kind with a match
            // wins.
            var target = VisibleOnScreen().FirstOrDefault(e => e.userData is ButtonText && e.Q<Label>()?.text == text)
                ?? VisibleOnScreen().FirstOrDefault(e => TextOf(e) == text) ?? VisibleOnScreen().FirstOrDefault(e => Token(e) == text)
                ?? VisibleOnScreen().FirstOrDefault(e => e.userData is ButtonIcon b && Path.GetFileNameWithoutExtension(b.IconAssetPath) == text)
                ?? VisibleOnScreen().LastOrDefault(e => ColourBox(e) == text); // the latest shown, e.g. in a popup
            if (target == null) { _out.WriteLine("Nothing visible reads '" + text + "'."); return false; }
            target.SendEvent(new ClickEvent());
            Game.Frame();
            _out.WriteLine("Clicked '" + text + "'.");
            return true;
        }

        private VisualElement RowOf(string text)
        {
            // The row is the parent of the first visible element with exactly this text. Swatch
            // and toggle lookups then search only that parent's direct children.
            var label = VisibleOnScreen().FirstOrDefault(e => TextOf(e) == text);
            return label?.parent;
        }

        // A colour box: an opaque coloured element with no text or content, e.g. a swatch.
        private static string ColourBox(VisualElement e)
        {
            // Only fully opaque, childless, non-text elements count, and each channel is rounded
            // to 0-255, so (1, 0.2, 0) reads "#FF3300".
            Color c = e.style.backgroundColor.value;
            return e.childCount > 0 || e is TextElement || c.a < 1f ? null
                : "#" + Mathf.RoundToInt(c.r * 255).ToString("X2") + Mathf.RoundToInt(c.g * 255).ToString("X2") + Mathf.RoundToInt(c.b * 255).ToString("X2");
        }

        public void ClickSwatch(string text)
        {
            // Takes the first direct sibling of the label that reads as a colour box.
            var box = RowOf(text)?.Children().FirstOrDefault(c => ColourBox(c) != null);
            if (box == null) { _out.WriteLine("No swatch beside '" + text + "'."); return; }
            box.SendEvent(new ClickEvent());
            Game.Frame();
            _out.WriteLine("Clicked the swatch of '" + text + "'.");
        }

        public void ToggleRow(string text)
        {
            // The toggle is found by its userData, not its element type. Its state is read back
            // after the click and one frame.
            var toggle = RowOf(text)?.Children().FirstOrDefault(c => c.userData is Toggle);
            if (toggle == null) { _out.WriteLine("No toggle labelled '" + text + "'."); return; }
            toggle.SendEvent(new ClickEvent());
            Game.Frame();
            _out.WriteLine("Toggled '" + text + "': " + (((Toggle)toggle.userData).IsOn ? "on." : "off."));
        }

        private Slider FindSlider(string text)
        {
            // A slider is matched by the first Label under its root element.
            return VisibleOnScreen().Select(e => e.userData as Slider).FirstOrDefault(s => s != null && s.RootElement.Q<Label>()?.text == text);
        }

        public void SetSlider(string text, float value)
        {
            var slider = FindSlider(text);
            if (slider == null) { _out.WriteLine("No slider labelled '" + text + "'."); return; }
            // The value is set through the slider object, not by pointer events.
            slider.Value(value);
            Game.Frame();
            _out.WriteLine("Set slider '" + text + "' to " + value + ".");
        }

        public void TypeField(string text, string value)
        {
            // The field is the first TextField anywhere under the parent of the slider's root, so
            // it must share that parent with the slider.
            var field = FindSlider(text)?.RootElement.parent?.Q<TextField>();
            if (field == null) { _out.WriteLine("No field beside '" + text + "'."); return; }
            // Focus-in, value, focus-out mimics typing and leaving the field. The printed value is
            // read back after the frame, so it shows what the field then holds, which need not be
            // what was typed.
            field.SendEvent(new FocusInEvent());
            field.value = value;
            field.SendEvent(new FocusOutEvent());
            Game.Frame();
            _out.WriteLine("Typed '" + value + "' beside '" + text + "': now " + field.value + ".");
        }

        public static VisualElement FindGrip()
        {
            // The grip is recognised only by the start of its tooltip text.
            return VisibleOnScreen().FirstOrDefault(e => e.tooltip != null && e.tooltip.StartsWith("Drag to make this window bigger"));
        }

        public void Grip(float dx, float dy)
        {
            var grip = FindGrip();
            if (grip == null) { _out.WriteLine("The hub has no resize grip showing."); return; }
            // The press lands 10 pixels inside the grip's top-left corner; the move and release
            // are offset from there by (dx, dy).
            var start = new Vector3(grip.worldBound.x + 10, grip.worldBound.y + 10, 0);
            // The camera's edge-pan count is sampled before the drag and compared after, so the
            // printout shows how many pans happened during it.
            int pans = Get<OrbitalCameraModel>().EdgePanCount;
            grip.SendEvent(new PointerDownEvent { button = 0, clickCount = 1, pointerId = 1, position = start });
            // The cursor crosses the screen edge mid-drag: the camera must not pan.
            MouseAt(Screen.width - 1, 500);
            // This frame runs while the pointer is held and the cursor sits one pixel from the
            // right edge.
            Game.Frame();
            grip.SendEvent(new PointerMoveEvent { pointerId = 1, position = start + new Vector3(dx, dy, 0) });
            grip.SendEvent(new PointerUpEvent { pointerId = 1, position = start + new Vector3(dx, dy, 0) });
            // The cursor goes back to mid-screen before the final frame, so that frame runs away
            // from the edge.
            MouseAt(500, 500);
            Game.Frame();
            _out.WriteLine("Dragged the grip by (" + dx + ", " + dy + "); extra size " + OverlordResize.ExtraWidth + " x " + OverlordResize.ExtraHeight
                + "; edge pans during the drag: " + (Get<OrbitalCameraModel>().EdgePanCount - pans) + ".");
        }

        public void GripReset()
        {
            var grip = FindGrip();
            if (grip == null) { _out.WriteLine("The hub has no resize grip showing."); return; }
            // clickCount 2 makes this a double-click. No release and no position are sent.
            grip.SendEvent(new PointerDownEvent { button = 0, clickCount = 2, pointerId = 1 });
            Game.Frame();
            _out.WriteLine("Double-clicked the grip; extra size " + OverlordResize.ExtraWidth + " x " + OverlordResize.ExtraHeight + ".");
        }

        private IEnumerable<Window> OpenWindows()
        {
            // Only windows whose element is visible and whose window reports open are listed, in
            // tree order.
            return VisibleOnScreen().Select(e => e.userData as Window).Where(w => w != null && w.IsOpen);
        }

        public void Inspect(int id)
        {
            // Only ids that resolve to a static entity are accepted; any other id gives the
            // message.
            if (!Get<EntitiesManager>().TryGetEntity(new EntityId(id), out StaticEntity e)) { _out.WriteLine("No building #" + id + "."); return; }
            Window w = Get<InspectorsManager>().OpenInspector(e);
            Game.Frame();
            // The position is read after one frame, in pixels from the top-left.
            _out.WriteLine("Opened the window of #" + id + ". It is at " + At(w) + ".");
        }

        private static string At(Window w) { return "(" + w.RootElement.worldBound.x + ", " + w.RootElement.worldBound.y + ")"; }

        public void MoveWindow(float dx, float dy)
        {
            // The last open window in tree order is the one moved.
            var w = OpenWindows().LastOrDefault();
            if (w == null) { _out.WriteLine("No window is open."); return; }
            // The first Label in the window serves as the title bar and is pressed 5 pixels inside
            // its corner. pointerId 2 keeps this drag apart from the grip's id 1.
            var title = w.RootElement.Q<Label>();
            var start = new Vector3(title.worldBound.x + 5, title.worldBound.y + 5, 0);
            title.SendEvent(new PointerDownEvent { button = 0, clickCount = 1, pointerId = 2, position = start });
            title.SendEvent(new PointerMoveEvent { pointerId = 2, position = start + new Vector3(dx, dy, 0) });
            title.SendEvent(new PointerUpEvent { pointerId = 2, position = start + new Vector3(dx, dy, 0) });
            Game.Frame();
            _out.WriteLine("Moved the window by (" + dx + ", " + dy + "). It is at " + At(w) + ".");
        }

        public void PrintUi()
        {
            // The ticker is looked up by object name on each call; when none exists, banner and
            // toast are skipped.
            var ticker = GameObject.Find("UtilitiesPP_Ticker")?.GetComponent<UtilitiesPPTicker>();
            _out.WriteLine("--- screen ---");
            foreach (var b in Get<Mafi.Unity.Ui.Hud.HudController>().ToolbarButtons)
                _out.WriteLine("toolbar: <" + b.RootElement.Q<Label>()?.text + ">");
            // Each top-level element starts at depth 0, and every level below it indents by one
            // more space.
            foreach (var root in Panel.Screen.visualTree.Children().ToList()) PrintElement(root, 0);
            if (ticker?.PersistentBanner != null) _out.WriteLine("banner: " + ticker.PersistentBanner);
            if (ticker?.CurrentToast != null) _out.WriteLine("toast: " + ticker.CurrentToast);
            _out.WriteLine("--------------");
        }

        // A row prints on one line; a toggle as [x] or [ ], a slider with its value, a button in <>, a vehicle icon in {}.
        private void PrintElement(VisualElement e, int depth)
        {
            if (e.style.display.value == DisplayStyle.None) return;
            if (e.userData is Window w && w.IsOpen) _out.WriteLine(new string(' ', depth) + "== window ==");
            // A row prints as one line of its visible descendants' tokens, with the row itself
            // skipped by Skip(1). A row whose tokens are all null prints nothing.
            if (e.userData is Row)
            {
                string line = string.Join(" ", Visible(e).Skip(1).Select(Token).Where(t => t != null));
                if (line.Length > 0) _out.WriteLine(new string(' ', depth) + line);
                return;
            }
            string token = Token(e);
            if (token != null) _out.WriteLine(new string(' ', depth) + token);
            // A slider's token already holds its label and value, so its children are not printed.
            if (e.userData is Slider) return;
            foreach (var c in e.Children().ToList()) PrintElement(c, depth + 1);
        }

        /// <summary>
        /// Checks run in order: toggle, slider and vehicle icon by userData, then text fields, icon
        /// buttons, colour boxes, labels inside text buttons, and last any non-empty text. Null
        /// means the element prints nothing of its own. A slider labelled "Speed" at 1.5 gives
        /// "Speed: 1.5", and at 2 gives "Speed: 2".
        /// </summary>
        private static string Token(VisualElement e)
        {
            switch (e.userData)
            {
                case Toggle t: return t.IsOn ? "[x]" : "[ ]";
                case Slider s: return s.RootElement.Q<Label>()?.text + ": " + s.CurrentValue.ToString("0.##", CultureInfo.InvariantCulture);
                case VehicleIcon v: return "{" + (v.Proto?.Strings.Name.TranslatedString ?? "no type") + "}";
            }
            if (e is TextField f) return "[" + f.value + "]";
            if (e.userData is ButtonIcon bi) return "<" + Path.GetFileNameWithoutExtension(bi.IconAssetPath) + ">";
            if (ColourBox(e) != null) return ColourBox(e);
            if (e.parent?.userData is ButtonText && e is Label bl) return "<" + bl.text + ">";
            string text = TextOf(e);
            // Text under a slider is dropped because the slider's token already shows it.
            return string.IsNullOrEmpty(text) || e.parent?.userData is Slider ? null : text;
        }

        // ----- world -----

        private static string ScreenPos(Tile2i t, int height)
        {
            // A tile spans 2 world units, so tile (x, y) at level h maps to world (2x, 2h, 2y).
            // Screen y is then flipped to count from the top.
            Vector3 s = Camera.main.WorldToScreenPoint(new Vector3(t.X * 2f, height * 2f, t.Y * 2f));
            return "(" + Mathf.RoundToInt(s.x) + ", " + Mathf.RoundToInt(UnityEngine.Screen.height - s.y) + ")";
        }

        public void PrintWorld()
        {
            var layout = Get<InstancedChunkBasedLayoutEntitiesRenderer>();
            var mbs = Get<MbBasedEntitiesRenderer>();
            var highlighter = Get<EntityHighlighter>();
            // Each label is its own object that follows its building.
            var labels = new Dictionary<GameObject, TextMesh>();
            // Billboards are keyed by the object they follow. Those without a target are skipped,
            // and a later billboard for the same target replaces an earlier one.
            foreach (var b in UnityEngine.Object.FindObjectsByType<EfficiencyBillboard>(FindObjectsSortMode.None))
                if (b.Target != null) labels[b.Target] = b.GetComponent<TextMesh>();
            _out.WriteLine("--- world ---" + (Get<Simulation>().IsPaused ? " (paused)" : ""));
            foreach (Entity e in Get<EntitiesManager>().AllEntities)
            {
                if (e is StaticEntity s)
                {
                    bool hasMb = mbs.RenderedEntities.TryGetValue(s, out EntityMb mb);
                    string drawn;
                    // Layout entities are asked of the instanced renderer. Others count as drawn
                    // only with a rendered object whose mesh renderers are all enabled, which also
                    // holds when it has none.
                    if (s is ILayoutEntity) drawn = layout.IsDrawn(s) ? "drawn" : "hidden";
                    else drawn = hasMb && mb.GetComponentsInChildren<MeshRenderer>().All(r => r.enabled) ? "drawn" : "hidden";
                    // Any state other than constructed or in construction prints as marked for
                    // deconstruction. Progress 0.456 prints as 46%.
                    string state = s.ConstructionState == ConstructionState.Constructed ? ""
                        : s.ConstructionState == ConstructionState.InConstruction ? " constructing " + Mathf.RoundToInt(s.ConstructionProgress * 100) + "%"
                        : " marked for deconstruction";
                    string label = "";
                    // A label prints only while its billboard object is active. Board scale and
                    // alpha are added only when the background child exists.
                    if (hasMb && labels.TryGetValue(mb.gameObject, out TextMesh tm) && tm != null && tm.gameObject.activeSelf)
                    {
                        var bg = tm.transform.Find("UPP_EfficiencyBg");
                        label = " label '" + tm.text + "' rgb(" + Mathf.RoundToInt(tm.color.r * 255) + "," + Mathf.RoundToInt(tm.color.g * 255) + "," + Mathf.RoundToInt(tm.color.b * 255) + ")"
                            + " size " + tm.characterSize.ToString("0.###", CultureInfo.InvariantCulture) + (bg == null ? "" : " board " + bg.localScale.x.ToString("0.##", CultureInfo.InvariantCulture)
                            + " alpha " + bg.GetComponent<MeshRenderer>().sharedMaterial.color.a.ToString("0.##", CultureInfo.InvariantCulture));
                    }
                    string machine = s is Mafi.Core.Factory.Machines.Machine mc ? " " + mc.CurrentState : "";
                    _out.WriteLine("#" + s.Id.Value + " " + s.GetType().Name + " " + s.Prototype.Id.Value + " tile " + s.CenterTile + " level " + s.Height
                        + " screen " + ScreenPos(s.CenterTile, s.Height) + " " + drawn + machine + state
                        + (s.IsElectricitySurplusConsumer ? " surplus-only" : "") + label);
                }
            }
            foreach (Vehicle v in Get<VehiclesManager>().AllVehicles)
            {
                _out.WriteLine("vehicle #" + v.Id.Value + " " + v.Prototype.Id.Value + " tile " + v.GroundPositionTile2i
                    + " screen " + ScreenPos(v.GroundPositionTile2i, 0)
                    + (v.TargetTile.HasValue ? " -> " + v.TargetTile.Value : "") + (v.IsRecovering ? " recovering" : "")
                    + (highlighter.IsHighlighted(v) ? " selected" : ""));
            }
            _out.WriteLine("trees: " + Get<TreesManager>().Trees.Count + (Get<TreesRenderer>().TreesRendered ? " drawn" : " hidden"));
            // Cheat++ is looked up by name, so its Instant Build line appears only when its
            // assembly was loaded.
            var cheat = LoadedType("CheatPP.CheatPPMod");
            if (cheat != null) _out.WriteLine("Cheat++ Instant Build: " + ((bool)cheat.GetProperty("InstantBuild").GetValue(null) ? "on" : "off"));
            _out.WriteLine("-------------");
        }

        public void PlaceBlueprint(string name, int x, int y)
        {
            // The first blueprint whose name matches exactly is used.
            var bp = Get<BlueprintsLibrary>().Blueprints.FirstOrDefault(b => b.Name == name);
            if (bp == null) { _out.WriteLine("No blueprint '" + name + "'."); return; }
            var placer = Get<StaticEntityMassPlacer>();
            // Each placing hands the placer fresh copies, as the game reads them from the blueprint's data.
            placer.SetEntitiesToClone(bp.Items.Select(c => new EntityConfigData { Prototype = c.Prototype, Position = c.Position,
                Height = c.Height, IsElectricitySurplusConsumer = c.IsElectricitySurplusConsumer }).ToList());
            // Placing returns the created entities. Destroyed ones print without a construction
            // state.
            var placed = placer.PlaceAt(new Tile2i(x, y));
            Game.Frame();
            _out.WriteLine("Placed blueprint '" + name + "': " + string.Join(", ", placed.Select(p => "#" + p.Id.Value
                + (p.IsElectricitySurplusConsumer ? " surplus-only" : " normal") + (p.IsDestroyed ? "" : " " + p.ConstructionState))) + ".");
        }

        public void Demolish(int id)
        {
            if (!Get<EntitiesManager>().TryGetEntity(new EntityId(id), out StaticEntity e)) { _out.WriteLine("No building #" + id + "."); return; }
            Get<ConstructionManager>().StartDeconstruction(e);
            Game.Frame();
            // Read after one frame: an entity already destroyed prints as gone, any other as
            // marked.
            _out.WriteLine("Ordered #" + id + " demolished: " + (e.IsDestroyed ? "gone." : "marked for deconstruction."));
        }

        // Asked of the loaded assemblies only: naming the type would load the mod.
        private static Type LoadedType(string name)
        {
            // Searches every loaded assembly and returns the first match, or null when none
            // defines the name.
            return AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(name)).FirstOrDefault(t => t != null);
        }

        private void Bind(string id, string combo)
        {
            var api = LoadedType("KeybindFramework.KeybindFrameworkApi");
            if (api == null)
            {
                _out.WriteLine("KeybindFramework is not loaded (start with --with-keybinds).");
                return;
            }
            // SetCombo is invoked as a static method with this mod's id, the binding id and the
            // combo text. An exception it throws arrives wrapped, and only the inner message is
            // printed.
            try { api.GetMethod("SetCombo").Invoke(null, new object[] { "utilities-plus-plus", id, combo }); }
            catch (System.Reflection.TargetInvocationException e) { _out.WriteLine(e.InnerException.Message + "."); return; }
            _out.WriteLine("Bound " + id + " to " + combo + ".");
        }

        // BoostBridge has no caller in the mod: this prints what it gives a caller.
        private void Boost(int pct)
        {
            // Energy and worker multipliers use the same percentage, each with its own scaling.
            _out.WriteLine("BoostPP " + (BoostBridge.IsAvailable ? "loaded" : "not loaded") + ": machine boost " + BoostBridge.MinMachineBoostPercent
                + ".." + BoostBridge.MaxMachineBoostPercent + "%, energy scaling " + BoostBridge.EnergyScaling + ", worker scaling " + BoostBridge.WorkerScaling
                + "; at " + pct + "% energy cost x" + BoostBridge.GetCostMultiplier(pct, BoostBridge.EnergyScaling).ToString(CultureInfo.InvariantCulture)
                + ", workers x" + BoostBridge.GetCostMultiplier(pct, BoostBridge.WorkerScaling).ToString(CultureInfo.InvariantCulture) + ".");
        }
    }
}
