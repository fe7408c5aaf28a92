namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// Kind of the tag a <see cref="StateChangedEventArgs" /> carries; each names its tag class
    /// in Weldefen.Coolendar2Api.Client.Tags.
    /// </summary>
    public enum TagType
    {
        None,
        SignedIn,
        SignedOut,
        ConnectionRecovering,
        Reminding,
        CalendarChanged,
        CalendarDeleted,
        CalendarUserSettingChanged,
        ScheduleAdded,
        ScheduleChanged,
        ScheduleDeleted,
        ScheduleUserSettingChanged,
        TopicAdded,
        TopicDeleted,
        TaskAdded,
        TaskChanged,
        TaskDeleted,
        FileLinkAdded,
        FileLinkChanged,
        FileLinkDeleted,
        FileLinkDeletedByFileInfoKey,
        FileLinkDeletedByTarget,
        FolderChanged,
        FolderDeleted,
        Uploaded,
        /// <summary>The tag is the changed User.</summary>
        UserChanged,
        /// <summary>The tag is the changed Group.</summary>
        GroupChanged,
        DefaultColorConfigChanged,
        DataDisplayConfig,
        /// <summary>The schedule filter's settings changed; the tag is null.</summary>
        SchedulableItemFilterRelated,
    }
}
