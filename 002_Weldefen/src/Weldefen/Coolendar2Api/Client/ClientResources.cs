/*
 * Looks up user-facing texts by name from the ClientResources resource set in this assembly. Each
 * property reads its string afresh through one shared ResourceManager, in whatever culture Culture
 * holds at that moment.
 */
using System.Globalization;
using System.Resources;

namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// Texts of ClientResources.resx: action names and the error messages a user reads.
    /// </summary>
    internal static class ClientResources
    {
        internal static readonly ResourceManager ResourceManager =
            new ResourceManager("Weldefen.Coolendar2Api.Client.ClientResources", typeof(ClientResources).Assembly);

        /// <summary>
        /// Left null, ResourceManager.GetString falls back to the current UI culture. Setting it
        /// changes every text read afterwards.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Returns null when the resource set has no entry under the given name.
        /// </summary>
        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        internal static string S_AlreadySignedIn { get { return Get("S_AlreadySignedIn"); } }
        internal static string S_NotSignedIn { get { return Get("S_NotSignedIn"); } }
        internal static string S_NoServiceAddress { get { return Get("S_NoServiceAddress"); } }
        internal static string S_CouldNotReachServerAtN { get { return Get("S_CouldNotReachServerAtN"); } }
        internal static string S_ConnectionLostN { get { return Get("S_ConnectionLostN"); } }
        internal static string S_SessionEnded { get { return Get("S_SessionEnded"); } }
        internal static string S_FileIncomplete { get { return Get("S_FileIncomplete"); } }
    }
}
