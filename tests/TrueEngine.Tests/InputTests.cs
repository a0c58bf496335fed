/*
 * Drives the SDL2 input stream directly: KeyDown, KeyUp and MouseScroll take effect on the next
 * Update, bindings of the current profile remap what the states report, and the static GamePad
 * state stands in for a pad. The constructor points file paths at temp folders, re-runs
 * ProfileManager's internal Init for a fresh profile, and sets a test window and camera. Dispose
 * clears player one's pad so later tests see none connected. The last test writes a controller
 * mapping file and checks which lines reach GamePad.Mappings and the profile's copy.
 */
using System;
using System.IO;
using System.Linq;
using AdvanceMath;
using Microsoft.Xna.FrameworkMono;
using Microsoft.Xna.FrameworkMono.Input;
using TE;
using TE.SDL2;
using Xunit;

namespace TrueEngine.Tests
{
    /// <summary>
    /// Keyboard, mouse, bindings and gamepads through the game's input stream (SDL2_InputStream reading
    /// the current profile's bindings), with the test window, a camera and a profile in temp folders.
    /// </summary>
    [Collection("Files")]
    public class InputTests : IDisposable
    {
        /// <summary>
        /// Time step for every Update call.
        /// </summary>
        const float Dt = 0.1f;

        public InputTests()
        {
            FilesTestHelper.UseTempFolders();
            // The internal Init is called by reflection so a profile is loaded from the temp
            // folders.
            FilesTestHelper.CallInternal(typeof(ProfileManager), "Init");
            Globals.RenderWindow = new TestWindow();
            typeof(GraphicsManager).GetProperty("Camera").SetValue(null, new Camera());
        }

        public void Dispose()
        {
            // Resets the static pad state the gamepad test sets.
            GamePad.SetState(PlayerIndex.One, new GamePadState());
        }

        [Fact]
        public void KeysAndWheelGoThroughJustPressedPressedJustUpAndUp()
        {
            SDL2_InputStream input = new SDL2_InputStream(false, false);
            KeyboardState keyboard = input.KeyboardState;
            MouseState mouse = input.MouseState;

            // Events apply on the next Update; in that first frame A is both just pressed and
            // down.
            input.KeyDown(Key.A);
            input.MouseScroll(-1);
            input.Update(Dt);
            Assert.True(keyboard.IsJustPressed(Key.A));
            Assert.True(keyboard.IsDown(Key.A));
            // The wheel delta lasts one Update only, then returns to 0.
            Assert.Equal(-1f, mouse.WheelDelta);

            input.Update(Dt);
            Assert.True(keyboard.IsDown(Key.A));
            Assert.False(keyboard.IsJustPressed(Key.A));
            Assert.Equal(0f, mouse.WheelDelta);

            // The frame after release reports just released; the frame after that, plain up.
            input.KeyUp(Key.A);
            input.Update(Dt);
            Assert.True(keyboard.IsJustReleased(Key.A));
            Assert.False(keyboard.IsDown(Key.A));

            input.Update(Dt);
            Assert.False(keyboard.IsJustReleased(Key.A));
            // Update refreshes the same state objects, so references taken earlier stay current.
            Assert.Same(keyboard, input.KeyboardState);
            Assert.Same(mouse, input.MouseState);
        }

        [Fact]
        public void ReboundKeysChangeWhatTheActionsReadAndAreKeptInTheProfile()
        {
            Profile profile = ProfileManager.CurrentProfile;
            // Physical Enter is reported as Space, and physical Q as the right mouse button, as
            // the asserts below show.
            profile.InputBindings.SetBinding(Key.Space, Key.Enter);
            profile.InputBindings.SetBinding(MouseButton.Right, Key.Q);
            SDL2_InputStream input = new SDL2_InputStream(false, false);

            input.KeyDown(Key.Space);
            input.Update(Dt);
            // Pressing Space itself no longer reports Space.
            Assert.False(input.KeyboardState.IsDown(Key.Space));

            input.KeyDown(Key.Enter);
            input.KeyDown(Key.Q);
            input.Update(Dt);
            Assert.True(input.KeyboardState.IsJustPressed(Key.Space));
            Assert.True(input.MouseState.IsJustPressed(MouseButton.Right));

            // The wait blocks until the save has finished before the profile is loaded again.
            profile.SaveAll();
            profile.settingsSaveFinished.WaitOne();
            FilesTestHelper.CallInternal(typeof(ProfileManager), "Init");
            InputBindingConverter reloaded = ProfileManager.CurrentProfile.InputBindings;
            Assert.NotSame(profile, ProfileManager.CurrentProfile);
            Assert.Equal(new KeyOrButton(Key.Enter), reloaded.GetBindingForKeyOrButton(Key.Space));
            Assert.Equal(new KeyOrButton(Key.Q), reloaded.GetBindingForKeyOrButton(MouseButton.Right));
            // A key with no binding maps to itself.
            Assert.Equal(new KeyOrButton(Key.A), reloaded.GetBindingForKeyOrButton(Key.A));
        }

        [Fact]
        public void BindingsFollowTheLastSetAndUnknownMeansNone()
        {
            InputBindingConverter bindings = new InputBindingConverter();
            // A fresh converter maps each button to itself.
            Assert.Equal(new KeyOrButton(MouseButton.Left), bindings.GetBindingForKeyOrButton(MouseButton.Left));

            bindings.SetBinding(Key.W, Key.Up);
            // The last binding set wins, also when it changes from a key to a mouse button.
            bindings.SetBinding(Key.W, MouseButton.Middle);
            Assert.Equal(new KeyOrButton(MouseButton.Middle), bindings.GetBindingForKeyOrButton(Key.W));
            // W bound to a mouse button no longer counts as bound to a key.
            Assert.False(bindings.IsKeyBindedToKey((int)Key.W));

            bindings.SetBinding(MouseButton.Left, Key.E);
            bindings.SetBinding(MouseButton.Left, MouseButton.Right);
            Assert.Equal(new KeyOrButton(MouseButton.Right), bindings.GetBindingForKeyOrButton(MouseButton.Left));

            // Binding to Unknown yields a key result whose value is Unknown.
            bindings.SetBinding(Key.X, Key.Unknown);
            KeyOrButton none = bindings.GetBindingForKeyOrButton(Key.X);
            Assert.True(none.IsKey);
            Assert.Equal((int)Key.Unknown, none.Value);
        }

        [Fact]
        public void PadButtonsPressTheirBindingsAndTheStickMovesTheCursor()
        {
            SDL2_InputStream input = new SDL2_InputStream(false, false);
            // One Update first, so the starting cursor position is read after a frame.
            input.Update(Dt);
            Vector2D before = input.MouseState.Position;

            GamePadState pad = new GamePadState();
            pad.IsConnected = true;
            // A and B together; on this stream A acts as the left click and B as Escape.
            pad.Buttons = Buttons.A | Buttons.B;
            // The right stick pushed fully right moves the cursor right on the next Update.
            pad.ThumbStickRight = new Vector2D(1, 0);
            GamePad.SetState(PlayerIndex.One, pad);
            input.Update(Dt);

            Assert.True(GamepadInputManager.IsAnyGamepadConnected);
            Assert.Equal(KeyOrButtonState.JustPressed, input.GamepadStateCombined.GetButtonState(GamepadButton.A));
            Assert.True(input.MouseState.IsJustPressed(MouseButton.Left));
            Assert.True(input.KeyboardState.IsJustPressed(Key.Escape));
            Assert.True(input.MouseState.Position.X > before.X);

            pad.Buttons = 0;
            GamePad.SetState(PlayerIndex.One, pad);
            input.Update(Dt);
            // Releasing the buttons gives JustUp for a frame, then Up.
            Assert.Equal(KeyOrButtonState.JustUp, input.GamepadStateCombined.GetButtonState(GamepadButton.A));
            Assert.True(input.MouseState.IsJustReleased(MouseButton.Left));
            input.Update(Dt);
            Assert.Equal(KeyOrButtonState.Up, input.GamepadStateCombined.GetButtonState(GamepadButton.A));
        }

        [Fact]
        public void MappingFileIsCopiedToTheProfileAndOnlyThisSystemsMappingsAreAdded()
        {
            // An 8-character random suffix keeps these mapping lines apart from any others in
            // GamePad.Mappings.
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            File.WriteAllLines(FileHandling.PathData + "controller_mappings.txt", new[]
            {
                "win" + id + ",Windows Pad,a:b0",
                "OSX",
                "osx" + id + ",Mac Pad,a:b0",
                "LINUX",
                "lin" + id + ",Linux Pad,a:b0",
                "bad" + id
            });

            // Init copies the data file to the profile folder as the user file and adds only the
            // Linux section's line; the other lines are kept out.
            GamepadConfigManager.Init();
            string userFile = FileHandling.PathProfiles + "controller_mappings_user.txt";
            Assert.True(File.Exists(userFile));
            Assert.Contains("lin" + id + ",Linux Pad,a:b0", GamePad.Mappings);
            Assert.DoesNotContain(GamePad.Mappings, m => m.StartsWith("win" + id) || m.StartsWith("osx" + id) || m.StartsWith("bad" + id));

            // The user file now has two lines; Init reads it again, the new mapping reaches
            // GamePad.Mappings, and the file is not overwritten.
            File.WriteAllLines(userFile, new[] { "LINUX", "lin" + id + ",My Pad,a:b1" });
            GamepadConfigManager.Init();
            Assert.Contains("lin" + id + ",My Pad,a:b1", GamePad.Mappings);
            Assert.Equal(2, File.ReadAllLines(userFile).Length);
        }
    }
}
