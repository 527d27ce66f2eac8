/*
 * Holds static shared state for the game: the Game, a gravity vector, a camera and the graphics
 * device objects. Camera and device lookups are filled lazily on first read and then cached. The
 * Game must be set before its getter is read, or that getter throws.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace AvatarRun
{
    public class Utility
    {
        /*
         * Game
         * */
        static Game game = null;
        public static Game Game
        {
            get {
                // Reading before assignment throws, so startup code must set Utility.Game first.
                if (game == null)
                    throw (new Exception("Initialize Utility Library with Utility.Game = game;"));
                return game; }
            set { game = value; }
        }

        public static Vector3 gravity = new Vector3(0f, -.5f, 0f);

        /*
         * Camera
         * */
        static Camera camera = null;
        public static Camera Camera
        {
            get {
                // The first read creates a default Camera, so this property never returns null.
                if (camera == null)
                    Camera = new Camera();
                return camera; }
            set { camera = value; }
        }

        /*
         * Graphics Device
         * */
        static GraphicsDevice graphicsDevice = null;
        public static GraphicsDevice GraphicsDevice
        { get {
            // The device is cached only once it is non-null; a null result is fetched again on the
            // next read.
            if (graphicsDevice == null)
                graphicsDevice = DeviceManager.GraphicsDevice;
            return graphicsDevice; } }

        /*
         * Graphics Device Manager
         * */
        static GraphicsDeviceManager deviceManager = null;
        public static GraphicsDeviceManager DeviceManager
        { get {
            // Cached from the main game's graphics manager on first read.
            if (deviceManager == null)
                deviceManager = AvatarDash.game.mainGame.graphics;
            return deviceManager; } }

        /*
         * Aspect Ratio Calculators
         * calculates aspect ratio for given window or viewport 
         * which is then fed into Camera for viewing perspective
         * */
        //Window
        public static float GetWindowAspectRatio(GameWindow window)
        {
            // Width over height, e.g. 1280 by 720 gives about 1.78; a zero height gives Infinity
            // or NaN under float division.
            return (float)window.ClientBounds.Width / (float)window.ClientBounds.Height;
        }

        //Viewport
        public static float GetViewportAspectRatio()
        {
            return GraphicsDevice.Viewport.AspectRatio;
        }
    }
}
