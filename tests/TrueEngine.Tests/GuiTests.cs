/*
 * Drives the engine's GUI widgets through simulated frames in a fresh scene and checks the events,
 * values, focus and cursor snapping they report. The constructor installs a test window, a camera
 * and a brute-force culling scene. It puts one SDL2 input stream into both of InputManager's
 * private static stream fields by reflection, so every widget reads the states the helpers write.
 * Dispose puts the earlier stream values back. Frame writes the pointer and key states, runs the
 * scene update, then runs each entity's own Update; Click spreads one press over three Frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AdvanceMath;
using TE;
using TE.SDL2;
using Xunit;

namespace TrueEngine.Tests
{
    /// <summary>
    /// A font stand-in for the GUI style (the real one needs a GL context): every character is 10
    /// units wide and a line is 40 high, so a button's box is 10 per character by 24.
    /// </summary>
    internal class FixedWidthTextStyle : ITextStyle
    {
        public string AssetName { get { return "fixed"; } }
        /// <summary>
        /// Width grows with the character count, so "Press" measures 50 and "Mid" 30; an empty
        /// string measures 0.
        /// </summary>
        public float GetWidth(string text) { return 10f * text.Length; }
        /// <summary>
        /// The height does not depend on the text, the empty string included.
        /// </summary>
        public float GetHeight(string text) { return 40f; }
        public float LineHeight { get { return 40f; } }
        /// <summary>
        /// This and every DrawString overload do nothing, so nothing is drawn and no GL state is
        /// touched.
        /// </summary>
        public void SetCorrection(bool on) { }
        public void DrawString(string text, float x, float y, float z, ColorF color) { }
        public void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle) { }
        public void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle, BlendingMode blending) { }
        public void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle, TextAlignment format) { }
        public void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle, TextAlignment format, BlendingMode blending) { }
        public void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle, TextAlignment format, int startIndex, int endIndex) { }
        public void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle, TextAlignment format, int startIndex, int endIndex, BlendingMode blending) { }
        public void Dispose() { }
    }

    /// <summary>
    /// Gives all four text styles one shared font and both sounds one sound, so widget sizes and
    /// sound lookups need no real assets.
    /// </summary>
    internal class TestGuiStyle : GuiStyle
    {
        public TestGuiStyle(ITextStyle font, ISound sound)
        {
            titleTextStyle = paragraphTextStyle = buttonTextStyle = buttonTextStyleBig = font;
            sndSelect = sndHover = sound;
        }
    }

    /// <summary>
    /// A container window with the fixed name "window" and null as the base's last argument, placed
    /// at any position and size.
    /// </summary>
    internal class TestGuiWindow : GuiContainerWindow
    {
        public TestGuiWindow(Vector3D position, Vector2D size) : base("window", position, size, null) { }
    }

    /// <summary>
    /// The menu widgets in a scene run frame by frame as the program runs them (the scene's culling,
    /// then every entity of its update list), fed through the menu input stream's mouse and keyboard
    /// states. The camera shows world point (x, y) at window pixel (x, y + 50) (the test window's
    /// viewport starts 50 pixels down), and HUD coordinates equal world coordinates.
    /// </summary>
    public class GuiTests : IDisposable
    {
        /// <summary>
        /// Time step for every update; ten frames make the half second the first test waits.
        /// </summary>
        const float Dt = 0.05f;
        /// <summary>
        /// Both private static stream fields of InputManager, looked up once; each test sets both
        /// to its own stream so widgets reading either one see the same states.
        /// </summary>
        static readonly FieldInfo[] streams = { Stream("menuInput"), Stream("input") };
        /// <summary>
        /// The fields' values before the test, in the same order as streams, so Dispose can restore
        /// them index by index.
        /// </summary>
        readonly object[] streamsBefore;
        /// <summary>
        /// The one stream all widgets read in a test; Frame writes its mouse and keyboard arrays
        /// directly instead of feeding it events.
        /// </summary>
        readonly SDL2_InputStream menu;

        /// <summary>
        /// GetField finds only non-public static fields here and returns null when none has that
        /// name.
        /// </summary>
        static FieldInfo Stream(string name)
        {
            return typeof(InputManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
        }

        public GuiTests()
        {
            // Loads the sound data first, because the style below looks up the "beep" sound.
            SoundTestData.EnsureLoaded();
            Globals.RenderWindow = new TestWindow();
            Camera camera = new Camera();
            camera.Position = new Vector3D(640, 400, -640);
            // Camera is a static property, so it is set by reflection with a null target.
            typeof(GraphicsManager).GetProperty("Camera").SetValue(null, camera);
            SceneManager.CurrentScene = new Scene(new CullingSystemBruteForce());

            menu = new SDL2_InputStream(true, false);
            // Saved before the loop below overwrites them.
            streamsBefore = streams.Select(f => f.GetValue(null)).ToArray();
            foreach (FieldInfo stream in streams)
            {
                stream.SetValue(null, menu);
            }

            // With the fixed-width font, widget boxes follow the 10-per-character rule that the
            // tests' click points rely on.
            GuiManager.CurrentGuiStyle = new TestGuiStyle(new FixedWidthTextStyle(), SoundManager.Get("beep"));
            // Clears state that an earlier test in the same process may have left: widgets
            // enabled, no focused widget, no magnet helper.
            GuiManager.AreWidgetsEnabled = true;
            GuiManager.ReleaseWidgetFocus();
            MagnetHelper.Disable();
        }

        /// <summary>
        /// Undoes the constructor's global changes in reverse: helper off, focus released, both
        /// stream fields restored, sound players removed.
        /// </summary>
        public void Dispose()
        {
            MagnetHelper.Disable();
            GuiManager.ReleaseWidgetFocus();
            for (int i = 0; i < streams.Length; i++)
            {
                streams[i].SetValue(null, streamsBefore[i]);
            }
            SoundTestData.RemoveAllPlayers();
        }

        /// <summary>
        /// One frame with the pointer at world point (x, y), the left button in the given state and
        /// the given keys just pressed (every other key and button up).
        /// </summary>
        void Frame(float x, float y, KeyOrButtonState left = KeyOrButtonState.Up, params Key[] keys)
        {
            // The pointer is given in window pixels, so world point (103, 103) becomes (103, 153).
            menu.MouseState.Position = new Vector2D(x, y + 50);
            // All mouse buttons are cleared first so no state from the last frame lingers; then
            // only Left is set.
            Array.Clear(menu.MouseState.state, 0, menu.MouseState.state.Length);
            menu.MouseState.state[(int)MouseButton.Left] = left;
            // Keys are cleared and only the listed ones marked JustPressed, so a key is never held
            // across frames and each Frame is a fresh press.
            Array.Clear(menu.KeyboardState.state, 0, menu.KeyboardState.state.Length);
            foreach (Key key in keys)
            {
                menu.KeyboardState.state[(int)key] = KeyOrButtonState.JustPressed;
            }
            // The scene update runs first, then each entity; the update list is copied so that
            // dialogs removing themselves during Update don't change the list being walked.
            SceneManager.Update(Dt, Dt, Dt, Dt);
            foreach (Entity entity in SceneManager.CurrentScene.GetUpdateList().ToList())
            {
                entity.Update(Dt, Dt);
            }
        }

        /// <summary>
        /// Hover with the button up, then JustPressed, then JustUp, so a widget sees the pointer
        /// over it before the press arrives.
        /// </summary>
        void Click(float x, float y)
        {
            Frame(x, y);
            Frame(x, y, KeyOrButtonState.JustPressed);
            Frame(x, y, KeyOrButtonState.JustUp);
        }

        void ClickOn(GuiWidget widget)
        {
            // Clicks 3 units inside the top-left corner, e.g. a widget at (100, 100) is clicked at
            // (103, 103).
            Click(widget.Position.X + 3, widget.Position.Y + 3);
        }

        static List<T> Widgets<T>(GuiWidget parent) where T : GuiWidget
        {
            // Children of the given parent of type T, in scene entity order, skipping removed
            // ones.
            return SceneManager.CurrentScene.GetEntityList().OfType<T>().Where(w => w.Parent == parent && !w.IsRemoved).ToList();
        }

        [Fact]
        public void WidgetsInAWindowAnswerClicksKeysAndDialogs()
        {
            var window = new TestGuiWindow(new Vector3D(0, 0, 0), new Vector2D(1000, 700));
            var button = new GuiButton("Press", new Vector3D(100, 100, 0), window, 1f);
            var centred = new GuiButtonCenteredText("Mid", new Vector3D(500, 100, 0), window, 1f);
            var check = new GuiCheckbox("Check", new Vector3D(100, 200, 0), window, 1f);
            var events = new List<string>();
            button.OnClicked += b => events.Add("click");
            button.OnDoubleClicked += b => events.Add("double");
            centred.OnClicked += b => events.Add("centred");
            check.OnCheckedChanged += c => events.Add("checked " + c.IsChecked);
            // Half a second first: a button counts its first click as a double one within 0.4 s of being made.
            for (int i = 0; i < 10; i++)
            {
                Frame(0, 0);
            }

            // The first full click on "Press" records one "click".
            Click(100 + 3, 100 + 3);
            // A second press two frames (0.1 s) after the first press records another "click" and
            // then "double".
            Frame(103, 103, KeyOrButtonState.JustPressed);
            // "Mid" is 30 wide and centred on x = 500, so its box starts at 485 and 500 - 15 + 3
            // lands inside it.
            Click(500 - 15 + 3, 100 + 3);
            // Two clicks on the checkbox turn it on and then off, one change event each.
            Click(100 + 16, 200 + 16);
            Click(100 + 16, 200 + 16);
            Assert.Equal(new[] { "click", "click", "double", "centred", "checked True", "checked False" }, events);

            var answers = new List<bool>();
            // The question box makes its own buttons as children of itself; the first of them
            // answers true and closes the box.
            var question = new GuiQuestionbox("q", "question", a => answers.Add(a), window);
            Frame(0, 0);
            // Two idle frames before the child button is looked up and clicked.
            Frame(0, 0); // a child placed before its parent moves follows it a frame later
            ClickOn(Widgets<GuiButton>(question)[0]);
            Assert.True(question.IsRemoved);
            question = new GuiQuestionbox("q", "question", a => answers.Add(a), window);
            // Escape alone answers false and closes the box.
            Frame(0, 0, KeyOrButtonState.Up, Key.Escape);
            Assert.True(question.IsRemoved);
            Assert.Equal(new[] { true, false }, answers);

            bool okay = false;
            var message = new GuiMessagebox("m", "message", () => okay = true, window);
            // Enter confirms the message box, runs its callback and removes it.
            Frame(0, 0, KeyOrButtonState.Up, Key.Enter);
            Assert.True(okay && message.IsRemoved);

            var bound = new List<KeyOrButton>();
            var binding = new GuiKeyBindingbox("b", "jump", Key.Space, window);
            binding.OnKeyBindingChanged += (from, to) => { bound.Add(from); bound.Add(to); };
            // One idle frame, then the next key pressed replaces Space; the change is reported as
            // (old, new) and the box closes.
            Frame(0, 0);
            Frame(0, 0, KeyOrButtonState.Up, Key.Q);
            Assert.Equal(new[] { new KeyOrButton(Key.Space), new KeyOrButton(Key.Q) }, bound);
            Assert.True(binding.IsRemoved);
        }

        [Fact]
        public void SlidersMapThePointerOntoTheirRangeAlsoWhenTheMinimumIsNotZero()
        {
            // The horizontal track keeps 11 units free at each end: 222 wide leaves 200 for 10 steps.
            var horizontal = new GuiSliderHorizontal("h", 10, 20, null, new Vector3D(100, 100, 0), 222, null, 1f);
            // Records each reported value in order, so the assert below also shows no extra events
            // fired.
            var values = new List<int>();
            horizontal.OnValueChanged += s => values.Add(s.Value);
            Assert.Equal(10, horizontal.Value);

            // 100 of the 200 track units is half of the 10 steps above the minimum 10, giving 15.
            Click(100 + 11 + 100, 115);
            // The track's far end gives the maximum 20.
            Click(100 + 11 + 200, 115);
            // 41 units is 2.05 steps, read as 12.
            Click(100 + 11 + 41, 115);
            // A point left of the track's start clamps to the minimum 10.
            Click(100 + 2, 115);
            Assert.Equal(new[] { 15, 20, 12, 10 }, values);
            // A set value above the range is clamped to the maximum.
            horizontal.Value = 99;
            Assert.Equal(20, horizontal.Value);
            Frame(0, 0);
            // After a frame the knob's snap point sits at the track's right end, 311.
            Assert.Equal(100 + 11 + 200, horizontal.GetMagnetSnapPosition().X, 3);

            // The vertical one maps the pointer over its height less 15: 215 high leaves 200.
            var vertical = new GuiSliderVertical("v", -5, 5, null, new Vector3D(400, 100, 0), 215, null, 1f);
            Assert.Equal(-5, vertical.Value);
            // 100 of 200 units is half of the range -5..5, giving 0.
            Click(400 + 20, 100 + 100);
            Assert.Equal(0, vertical.Value);
            Click(400 + 20, 100 + 200);
            Assert.Equal(5, vertical.Value);
            Click(400 + 20, 100 + 2);
            Assert.Equal(-5, vertical.Value);
        }

        [Fact]
        public void TextFieldEditsAtItsCursorWhileHoveredUpToItsLength()
        {
            // A field 300 wide at (100, 100) that holds at most 4 characters, as the typing below
            // shows.
            var field = new GuiTextfield("name", new Vector3D(100, 100, 0), 300, 4, null, 1f);
            int changes = 0;
            field.OnValueChanged += f => changes++;
            Frame(0, 0);
            // Each key is pressed alone, a quarter second after the last edit (the arrows wait that long).
            Action<Key[]> type = keys =>
            {
                // (200, 110) lies over the field; editing only happens while the pointer hovers
                // it.
                Frame(200, 110, KeyOrButtonState.Up, keys);
                for (int i = 0; i < 5; i++)
                {
                    Frame(200, 110);
                }
            };

            type(new[] { Key.A });
            // Shift pressed in the same frame as B gives an upper-case B.
            type(new[] { Key.B, Key.ShiftLeft });
            type(new[] { Key.Number1 });
            // Space changes nothing, as the next assert shows.
            type(new[] { Key.Space });
            Assert.Equal("aB1", field.Text);
            Assert.Equal(3, changes); // one notification per typed character

            // Left moves the cursor back between "B" and "1", so BackSpace removes the "B".
            type(new[] { Key.Left });
            type(new[] { Key.BackSpace });
            Assert.Equal("a1", field.Text);
            // The cursor now stands before "1", so Delete removes it.
            type(new[] { Key.Delete });
            Assert.Equal("a", field.Text);
            type(new[] { Key.C });
            type(new[] { Key.D });
            type(new[] { Key.E });
            // Only three of these four fit under the limit of 4, so F is dropped.
            type(new[] { Key.F });
            Assert.Equal("acde", field.Text);

            // At x = 700 the pointer is off the field, so BackSpace is ignored.
            Frame(700, 110, KeyOrButtonState.Up, Key.BackSpace);
            Assert.Equal("acde", field.Text);
            // Assigned text has "/" and ":" replaced by "_".
            field.Text = "a/b:c";
            Assert.Equal("a_b_c", field.Text);
        }

        [Fact]
        public void ListBoxKeepsItsItemsInOrderSelectsOneClearsAndScrolls()
        {
            // Size 300 by 200; rows are 25 apart, as the positions below show.
            var list = new GuiListBox("list", new Vector3D(100, 100, 0), new Vector2D(300, 200), null);
            list.ItemsCanBeSelected = true;
            // AddItem returns each item's button, kept in creation order.
            var items = Enumerable.Range(1, 12).Select(i => list.AddItem("item" + i)).ToList();
            var clicked = new List<int>();
            // The callback gets the clicked button; IndexOf turns it back into its creation index.
            list.RegisterItemClickAction(b => clicked.Add(items.IndexOf(b)));

            // Order 0,1,2,3 becomes 2,0,1,3 after these two moves, and then 2,0,1,4 once item 3 is
            // removed.
            list.MoveItemUp(items[2]);
            list.MoveItemDown(items[0]);
            list.RemoveItem(items[3]);
            // A removed item reports position -1 and no parent.
            Assert.Equal(new[] { 1, 2, 0, -1, 3 }, items.Take(5).Select(list.GetItemPosition));
            Assert.Null(items[3].Parent);
            Frame(0, 0);
            // After one frame the rows are laid out 32 below the list's top at 100, 25 apart: 132,
            // 157, 182.
            Assert.Equal(new[] { 132f, 157f, 182f }, new[] { items[2], items[0], items[1] }.Select(b => b.Position.Y));

            // Rows at 157 and 182 hold creation indices 0 and 1; the last one clicked stays
            // selected.
            Click(120, 157 + 3);
            Click(120, 182 + 3);
            Assert.Equal(new[] { 0, 1 }, clicked);
            Assert.Same(items[1], list.SelectedItem);

            // The scroll bar runs from 40 below the top to 16 above the bottom (145 high); a click at
            // its end shifts the items up by the contents' overflow plus two rows: 11 * 25 - 200 + 50.
            GuiSliderVertical scrollBar = SceneManager.CurrentScene.GetEntityList().OfType<GuiSliderVertical>().Single();
            // A click 140 into the bar moves it to its end value, 145.
            Click(scrollBar.Position.X + 6, scrollBar.Position.Y + 140);
            Assert.Equal(145, scrollBar.Value);
            // One frame applies the scroll to the rows.
            Frame(0, 0);
            Assert.Equal(132f - 125f, items[2].Position.Y, 3);

            // Clearing removes and unparents every item, the one removed earlier included; the
            // list still takes new items.
            list.ClearItems();
            Assert.True(items.All(b => b.IsRemoved && b.Parent == null));
            Assert.Equal(list, list.AddItem("again").Parent);
        }

        [Fact]
        public void FocusStaysInTheFocusedWindowAndReturnsToTheParent()
        {
            // Made before the window and with no parent, so it is outside it.
            var outside = new GuiButton("Outside", new Vector3D(800, 50, 0), null, 1f);
            int outsideClicks = 0;
            outside.OnClicked += b => outsideClicks++;
            var window = new TestGuiWindow(new Vector3D(0, 0, 0), new Vector2D(700, 500));
            var first = new GuiButton("First", new Vector3D(100, 100, 0), window, 1f);
            var second = new GuiButton("Second", new Vector3D(100, 150, 0), window, 1f);
            // A new window takes the focus at once.
            Assert.Same(window, GuiManager.FocusedWidget);

            // While the window has focus, the click on the outside button is not delivered.
            Click(810, 55);
            Assert.Equal(0, outsideClicks);
            Assert.Same(window, GuiManager.FocusedWidget);

            // Hovering a child gives it the focus; hovering empty window space gives it back to
            // the window.
            Frame(110, 105);
            Assert.Same(first, GuiManager.FocusedWidget);
            Frame(110, 155);
            Assert.Same(second, GuiManager.FocusedWidget);
            Frame(600, 400);
            Assert.Same(window, GuiManager.FocusedWidget);

            var message = new GuiMessagebox("m", "message", window);
            // The message box keeps the focus even with the pointer over a window button.
            Click(110, 105);
            Assert.Same(message, GuiManager.FocusedWidget);
            Frame(0, 0, KeyOrButtonState.Up, Key.Enter);
            Assert.Same(window, GuiManager.FocusedWidget);

            // A list box lets go of the focus to anything; a removed window does too.
            var list = new GuiListBox("list", new Vector3D(750, 300, 0), new Vector2D(300, 200), null);
            Assert.Same(list, GuiManager.FocusedWidget);
            Frame(110, 105);
            Assert.Same(first, GuiManager.FocusedWidget);
            Frame(600, 400);
            // With the window removed, the outside button gets clicks again.
            window.Remove();
            Click(810, 55);
            Assert.Equal(1, outsideClicks);
        }

        [Fact]
        public void TheStickMovesTheCursorToTheNextWidgetInItsDirection()
        {
            var window = new TestGuiWindow(new Vector3D(0, 0, 0), new Vector2D(1000, 700));
            var centre = new GuiButton("C", new Vector3D(400, 300, 0), window, 1f);
            var right = new GuiButton("R", new Vector3D(600, 300, 0), window, 1f);
            var left = new GuiButton("L", new Vector3D(200, 300, 0), window, 1f);
            var up = new GuiButton("U", new Vector3D(400, 150, 0), window, 1f);
            var down = new GuiButton("D", new Vector3D(400, 450, 0), window, 1f);
            // A title has no magnet parent, as the last assert shows.
            var title = new GuiTitle("T", new Vector3D(700, 300, 0), window);
            Frame(0, 0);
            MagnetHelper helper = MagnetHelper.Current;
            bool found = false;

            // Each stick move first snaps with a zero direction at C's point (405, 305 in world,
            // +50 in pixels) so C is the snapped magnet, then snaps in the given direction from
            // there.
            Func<Vector2D, Vector2D> stick = direction =>
            {
                helper.SnapToMagnet(new Vector2D(405, 305 + 50), new Vector2D(), out found);
                return helper.SnapToMagnet(new Vector2D(405, 305 + 50), direction, out found);
            };
            // The snap point lies 90% across the button's box (10 by 24).
            Vector2D snapped = stick(new Vector2D(0.9f, -0.3f));
            Assert.True(found);
            // R is at (600, 300): 600 + 0.9 * 10 = 609 and 300 + 0.9 * 24 = 321.6.
            Assert.Equal(609f, snapped.X, 2);
            Assert.Equal(321.6f, snapped.Y, 2);
            // Negative y points up; mostly-right with a slight upward part still picks R.
            Assert.Same(right, helper.snappedMagnet.ParentObject);
            stick(new Vector2D(0, -1));
            Assert.Same(up, helper.snappedMagnet.ParentObject);
            // Mostly-left with a slight downward part picks L.
            stick(new Vector2D(-1, 0.2f));
            Assert.Same(left, helper.snappedMagnet.ParentObject);
            stick(new Vector2D(0, 1));
            Assert.Same(down, helper.snappedMagnet.ParentObject);
            stick(new Vector2D(1, 0));
            Assert.Same(right, helper.snappedMagnet.ParentObject);
            // Snapping straight to a magnet records its snap point as the last snapped HUD point.
            helper.SnapToMagnet(left.Magnet);
            Assert.Equal(left.Magnet.SnapPosition, MagnetHelper.LastSnappedHudPoint());
            Assert.Same(centre, centre.Magnet.ParentObject);
            Assert.Null(title.Magnet.ParentObject);
        }
    }
}
