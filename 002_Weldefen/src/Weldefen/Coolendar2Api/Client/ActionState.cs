/*
 * Names each kind of server work the engine can be doing. Extension helpers test a value for the
 * upload or download kind and look up its display text in the client resources.
 */
using System;

namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// What the engine is doing with the server.
    /// </summary>
    public enum ActionState
    {
        None,
        SigningIn,
        SigningOut,
        Loading,
        Saving,
        Synchronizing,
        Uploading,
        Downloading,
    }

    public static class ActionStateExtensions
    {
        public static bool IsUploadAction(this ActionState value)
        {
            return value == ActionState.Uploading;
        }

        public static bool IsDownloadAction(this ActionState value)
        {
            return value == ActionState.Downloading;
        }

        public static string ToLocalizedString(this ActionState value)
        {
            // The resource name is "ActionState_" plus the value's name, for example
            // "ActionState_Saving" for Saving. A value with no such entry is refused rather than
            // shown as null.
            var text = ClientResources.ResourceManager.GetString("ActionState_" + value, ClientResources.Culture);
            if (text == null) throw new ArgumentOutOfRangeException("value");
            return text;
        }
    }
}
