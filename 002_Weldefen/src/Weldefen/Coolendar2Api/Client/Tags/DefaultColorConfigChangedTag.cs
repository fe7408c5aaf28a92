/*
 * Tag holding the changed DefaultColorConfig; it has no IsSync flag, so local and synced changes
 * look alike.
 */
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class DefaultColorConfigChangedTag
    {
        public DefaultColorConfigChangedTag(DefaultColorConfig target)
        {
            Target = target;
        }

        public DefaultColorConfig Target { get; private set; }
    }
}
