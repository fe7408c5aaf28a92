using System;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Answers ISyncStateChecker by asking its function on every call, so an item learns whether
    /// the period it was loaded for is still kept in sync by the engine.
    /// </summary>
    public class SyncStateChecker : ISyncStateChecker
    {
        /// <summary>
        /// For items read on their own, outside any loaded period; they always count as
        /// synchronized.
        /// </summary>
        public static readonly SyncStateChecker AlwaysSynchronized = new SyncStateChecker(() => true);

        private readonly Func<bool> isCurrentlySynchronized;

        public SyncStateChecker(Func<bool> isCurrentlySynchronized)
        {
            if (isCurrentlySynchronized == null)
                throw new ArgumentNullException("isCurrentlySynchronized");

            this.isCurrentlySynchronized = isCurrentlySynchronized;
        }

        public bool IsCurrentlySynchronized()
        {
            return isCurrentlySynchronized();
        }
    }
}
