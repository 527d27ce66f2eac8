using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace HarderPlatformer
{
    /// <summary>
    /// Keeps the storage device that the saves go to, and asks the player of Game1.playerIndex
    /// for one. The Guide is only opened from Update, so a caller may set SpecificCallback just
    /// before or just after PromptForDevice.
    /// </summary>
    public class StorageDeviceManager : GameComponent
    {
        /// <summary>
        /// The chosen device; null until one is chosen, or after it was removed.
        /// </summary>
        public StorageDevice Device
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by the callers while a load or save is under way.
        /// </summary>
        public bool loading;
        public bool saving;

        /// <summary>
        /// When set, the device selector calls this instead of deviceSelectorCallback, and the
        /// callee passes the result on to deviceSelectorCallback itself.
        /// </summary>
        public AsyncCallback SpecificCallback
        {
            get;
            set;
        }

        /// <summary>
        /// The device selector opens on the next Update.
        /// </summary>
        public bool showDeviceSelector;

        /// <summary>
        /// The device in use was removed: the player is asked whether to choose another.
        /// </summary>
        public bool promptForDisconnect;

        /// <summary>
        /// The player said yes after a removal: the selector is open again.
        /// </summary>
        public bool promptForDisconnectForced;

        /// <summary>
        /// The player closed the selector without a device: asked whether to choose one after all.
        /// </summary>
        public bool promptToReSelectDevice;

        /// <summary>
        /// The player said yes after closing the selector: it is open again, and the load or save
        /// that wanted a device resumes once one is chosen.
        /// </summary>
        public bool promptToForceReselect;

        // The callback of the load or save waiting for a device, kept for a second try.
        AsyncCallback pendingCallback;
        bool messageBoxShown;

        public StorageDeviceManager(Game game)
            : base(game)
        {
        }

        public void PromptForDevice()
        {
            showDeviceSelector = true;
        }

        /// <summary>
        /// Ends the device selector and keeps the device the player chose.
        /// </summary>
        public void deviceSelectorCallback(IAsyncResult result)
        {
            Device = Guide.EndShowStorageDeviceSelector(result);
            promptForDisconnectForced = false;
            promptToForceReselect = false;

            if (Device == null)
            {
                promptToReSelectDevice = true;
            }
            else
            {
                pendingCallback = null;
            }
        }

        public bool CheckSpace(int bytes)
        {
            return Device.FreeSpace >= bytes;
        }

        public override void Update(GameTime gameTime)
        {
            if (!Guide.IsVisible)
            {
                if (Device != null && !Device.IsConnected)
                {
                    Device = null;
                    promptForDisconnect = true;
                }

                if ((promptForDisconnect || promptToReSelectDevice) && !messageBoxShown)
                {
                    string text;
                    if (promptForDisconnect)
                    {
                        text = "The storage device was removed. Choose another one? Without one your best times and levels will not be saved.";
                    }
                    else
                    {
                        text = "No storage device was chosen. Choose one now? Without one your best times and levels will not be saved.";
                    }

                    messageBoxShown = true;
                    Guide.BeginShowMessageBox(Game1.game.playerIndex, "Storage Device", text, new string[] { "Yes", "No" }, 0, MessageBoxIcon.Warning, messageBoxCallback, null);
                }
                else if (showDeviceSelector)
                {
                    showDeviceSelector = false;
                    if (SpecificCallback != null)
                    {
                        pendingCallback = SpecificCallback;
                        Guide.BeginShowStorageDeviceSelector(Game1.game.playerIndex, SpecificCallback, null);
                    }
                    else
                    {
                        Guide.BeginShowStorageDeviceSelector(Game1.game.playerIndex, deviceSelectorCallback, null);
                    }
                }
            }

            base.Update(gameTime);
        }

        void messageBoxCallback(IAsyncResult result)
        {
            int? choice = Guide.EndShowMessageBox(result);

            if (choice == 0)
            {
                promptForDisconnectForced = promptForDisconnect;
                promptToForceReselect = promptToReSelectDevice;
                if (promptToReSelectDevice && SpecificCallback == null)
                {
                    SpecificCallback = pendingCallback;
                }
                pendingCallback = null;
                showDeviceSelector = true;
            }
            else
            {
                // The game goes on without storage, and a save that was waiting is dropped.
                pendingCallback = null;
                saving = false;
            }

            promptForDisconnect = false;
            promptToReSelectDevice = false;
            messageBoxShown = false;
        }
    }
}
