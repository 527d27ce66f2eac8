using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using HarderPlatformer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

// Tests drive one game at a time, in one window.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HarderPlatformer.Tests
{
    /// <summary>
    /// Runs the program as Program starts it (a new Game1), frame by frame, with SDL's virtual
    /// joystick as the player's pad and the storage stand-in pointed at a temporary folder.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        public readonly Game1 Game;
        public readonly string StorageRoot;
        readonly MethodInfo pumpEvents;
        readonly object platform;
        readonly VirtualPad pad;

        public GameDriver(string storageRoot = null)
        {
            StorageRoot = storageRoot ?? Directory.CreateTempSubdirectory("hp-tests").FullName;
            StorageDevice.RootPath = StorageRoot;
            Microsoft.Xna.Framework.GamerServices.Guide.SimulateTrialMode = true;
            // The Utility library keeps the first game's device; each test's game has its own.
            foreach (string name in new[] { "graphicsDevice", "deviceManager", "camera" })
                typeof(AvatarRun.Utility).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Game = new Game1();
            // One Update per frame, however slow the machine: frames then count game time.
            Game.MaxElapsedTime = Game.TargetElapsedTime;
            Game.RunOneFrame();
            platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            pad = new VirtualPad(this);
        }

        /// <summary>Runs n frames: SDL's events first, then one Update and Draw, as the game's own loop does.</summary>
        public void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                pumpEvents.Invoke(platform, null);
                Game.Tick();
            }
        }

        /// <summary>Runs frames until the condition holds; fails after the given number of frames.</summary>
        public void Until(Func<bool> condition, int maxFrames, string what)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Frames(1);
            Assert.True(condition(), "timed out waiting for " + what);
        }

        public void Hold(Buttons button, bool down)
        {
            pad.Hold(button, down);
        }

        /// <summary>Presses and releases a button, one frame each.</summary>
        public void Press(Buttons button)
        {
            pad.Press(button);
        }

        /// <summary>Presses A on the splash and waits for the saved best times and levels to load.</summary>
        public void LeaveSplash()
        {
            Press(Buttons.A);
            Until(() => !Game.mainMenu.onSplash && Game.gameData != null && !Game.storageManager.loading, 120, "the save to load");
        }

        /// <summary>Left stick X in -1..1 (right is positive).</summary>
        public void Stick(float x)
        {
            Axis(0, (short)(x * 32767));
        }

        /// <summary>Sets one of the pad's axes to SDL's raw value (see platform.md for the numbers).</summary>
        public void Axis(int axis, short value)
        {
            pad.Axis(axis, value);
        }

        /// <summary>The frame on screen, as colours.</summary>
        public Color[] Screen()
        {
            var pp = Game.GraphicsDevice.PresentationParameters;
            var data = new Color[pp.BackBufferWidth * pp.BackBufferHeight];
            Game.GraphicsDevice.GetBackBufferData(data);
            return data;
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        public static void SetField(object o, string name, object value)
        {
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(o, value);
        }

        public void Dispose()
        {
            pad.Dispose();
            // Game.Dispose shuts SDL and OpenAL down for the whole process, which the next test's
            // game needs; the window and its device are let go without it.
            GC.SuppressFinalize(platform);
            // MediaPlayer is static: this game's music handler must not play its unloaded songs later.
            Microsoft.Xna.Framework.Media.MediaPlayer.MediaStateChanged -= Game.updateMusic;
            Microsoft.Xna.Framework.Media.MediaPlayer.Stop();
            Game.Content.Unload();
        }
    }

    /// <summary>
    /// An SDL virtual joystick attached as a game controller, which MonoGame's GamePad sees as a
    /// connected pad; a press shows from the frame after it is set.
    /// </summary>
    public sealed class VirtualPad : IDisposable
    {
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport("libSDL2-2.0.so.0")] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport("libSDL2-2.0.so.0")] static extern void SDL_JoystickClose(IntPtr joystick);

        static readonly Buttons[] ButtonOrder = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton,
            Buttons.Start, Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };

        readonly GameDriver run;
        readonly int device;
        readonly IntPtr pad;

        /// <summary>Attaches the pad to the driver's game, after its window exists.</summary>
        public VirtualPad(GameDriver run)
        {
            this.run = run;
            device = SDL_JoystickAttachVirtual(1, 6, 15, 0);
            pad = SDL_JoystickOpen(device);
            run.Frames(2);
        }

        public void Hold(Buttons button, bool down)
        {
            SDL_JoystickSetVirtualButton(pad, Array.IndexOf(ButtonOrder, button), (byte)(down ? 1 : 0));
        }

        /// <summary>Presses and releases a button, one frame each.</summary>
        public void Press(Buttons button)
        {
            Hold(button, true);
            run.Frames(1);
            Hold(button, false);
            run.Frames(1);
        }

        public void Axis(int axis, short value)
        {
            SDL_JoystickSetVirtualAxis(pad, axis, value);
        }

        public void Dispose()
        {
            SDL_JoystickClose(pad);
            SDL_JoystickDetachVirtual(device);
        }
    }
}
