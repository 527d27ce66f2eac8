/*
 * Names three responses to a storage selector event; None is zero, the default value.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace HarderPlatformer
{
    public enum StorageDeviceSelectorEventResponse
    {
        None = 0,

        Prompt,

        Force
    }
}
