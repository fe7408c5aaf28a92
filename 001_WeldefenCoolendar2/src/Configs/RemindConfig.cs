using System.Collections.Generic;
using System.Linq;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2
{
    /// <summary>
    /// The reminders of this computer (RemindConfigView): whether they are used and their timings,
    /// which App hands to the engine, and whether a sound plays, the default sound or a custom file.
    /// </summary>
    public class RemindConfig : Config
    {
        public RemindConfig()
        {
            this.IsRemindUsed = true;
            this.RemindTimings = new List<RemindTiming> { new RemindTiming(true) };
            this.IsSoundUsed = true;
            this.SoundType = RemindSoundType.Default;
        }

        public RemindConfig(RemindConfig other)
        {
            this.IsRemindUsed = other.IsRemindUsed;
            this.RemindTimings = other.RemindTimings.Select(p => new RemindTiming(p)).ToList();
            this.IsSoundUsed = other.IsSoundUsed;
            this.SoundType = other.SoundType;
            this.CustomSoundPath = other.CustomSoundPath;
        }

        public bool IsRemindUsed { get; set; }

        public List<RemindTiming> RemindTimings { get; set; }

        public bool IsSoundUsed { get; set; }

        public RemindSoundType SoundType { get; set; }

        /// <summary>
        /// The sound file played when SoundType is Custom.
        /// </summary>
        public string CustomSoundPath { get; set; }

        protected override string FileName
        {
            get { return "RemindConfig.xml"; }
        }

        public static RemindConfig Load()
        {
            return Load<RemindConfig>("RemindConfig.xml");
        }
    }
}
