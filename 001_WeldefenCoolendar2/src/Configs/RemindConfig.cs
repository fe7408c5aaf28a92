using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2
{
    /// <summary>
    /// How a reminder sounds on this computer: whether a sound plays, the default sound or a
    /// custom sound file (RemindConfigView's sound settings).
    /// </summary>
    public class RemindConfig : Config
    {
        public RemindConfig()
        {
            this.IsSoundUsed = true;
            this.SoundType = RemindSoundType.Default;
        }

        public RemindConfig(RemindConfig other)
        {
            this.IsSoundUsed = other.IsSoundUsed;
            this.SoundType = other.SoundType;
            this.CustomSoundPath = other.CustomSoundPath;
        }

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
