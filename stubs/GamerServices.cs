// Stands in for XNA Game Studio 3.1's Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in,
// the Guide, the marketplace and the avatar system), which MonoGame does not have. Nobody is
// signed in, the game is always a trial unless a test sets Guide.SimulateTrialMode, the
// marketplace cannot sell, and avatars are plain descriptions whose renderer draws nothing.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string message)
            : base(message)
        {
        }
    }

    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public static class Guide
    {
        /// <summary>
        /// Unpaid (trial) unless a test's own call sets it to false.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// No Guide overlay is ever shown here.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new GamerPrivilegeException("The marketplace cannot be reached here.");
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex? player, AsyncCallback callback, object state)
        {
            return Complete(new GuideResult(state, new StorageDevice()), callback);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(null, callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((GuideResult)result).Result;
        }

        /// <summary>
        /// Nobody is there to press a button, so the box answers with its focus button.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(PlayerIndex? player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return Complete(new GuideResult(state, (int?)focusButton), callback);
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return BeginShowMessageBox(null, title, text, buttons, focusButton, icon, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GuideResult)result).Result;
        }

        // Completes at once, so the callback runs before Begin* returns: callers set their state before calling Begin*, and no component has to be updated to finish it (Avatar Dash skips Game1's components).
        static IAsyncResult Complete(GuideResult result, AsyncCallback callback)
        {
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        class GuideResult : IAsyncResult
        {
            public readonly object Result;
            readonly object state;
            readonly ManualResetEvent waitHandle = new ManualResetEvent(true);

            public GuideResult(object state, object result)
            {
                this.state = state;
                Result = result;
            }

            public object AsyncState { get { return state; } }
            public WaitHandle AsyncWaitHandle { get { return waitHandle; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection(new List<SignedInGamer>());

        /// <summary>
        /// Always empty: nobody signs in here.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; internal set; }
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; internal set; }

        public AvatarDescription Avatar { get; internal set; }
    }

    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers)
            : base(gamers)
        {
        }

        /// <summary>
        /// The gamer signed in on that pad, or null when there is none.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }
                return null;
            }
        }
    }

    public class AvatarDescription
    {
        AvatarDescription(float height)
        {
            Height = height;
        }

        public static AvatarDescription CreateRandom()
        {
            return new AvatarDescription(1.7f);
        }

        public bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// The avatar's height in metres.
        /// </summary>
        public float Height { get; private set; }
    }

    /// <summary>
    /// Keeps the matrices and lights it is given and draws nothing.
    /// </summary>
    public class AvatarRenderer : IDisposable
    {
        public const int BoneCount = 71;

        public AvatarRenderer(AvatarDescription avatarDescription)
        {
        }

        public bool IsLoaded
        {
            get { return true; }
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 LightDirection { get; set; }
        public Vector3 LightColor { get; set; }
        public Vector3 AmbientLightColor { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Only a field type in the project; no clip is ever made from it.
    /// </summary>
    public class AvatarAnimation
    {
    }

    public struct AvatarExpression
    {
        public AvatarMouth Mouth { get; set; }
        public AvatarEye LeftEye { get; set; }
        public AvatarEye RightEye { get; set; }
    }

    public enum AvatarMouth
    {
        Neutral,
        Happy,
        Sad,
        Angry,
        PhoneticDth
    }

    public enum AvatarEye
    {
        Neutral,
        Happy,
        Sad,
        Shocked,
        LookDown
    }
}
