/*
 * Tag holding the changed DataDisplayConfig; it has no IsSync flag, so local and synced changes
 * look alike.
 */
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class DataDisplayConfigChangedTag
    {
        public DataDisplayConfigChangedTag(DataDisplayConfig target)
        {
            Target = target;
        }

        public DataDisplayConfig Target { get; private set; }
    }
}
