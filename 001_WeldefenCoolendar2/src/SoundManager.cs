/*
 * Plays reminder sounds, either the system asterisk or a custom file. Custom files go through a
 * MediaPlayer until an InvalidWmpVersionException clears a static flag; after that every instance
 * uses a SoundPlayer instead. PlayWithFallbackCatch routes failures: with UseFallback it plays the
 * default sound, otherwise it shows the message unless IgnoreException is set. Both players are
 * created lazily and discarded when playing throws, so the next call starts with a new one.
 */
using System;
using System.IO;
using System.Media;
using System.Windows.Media;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2
{
    class SoundManager
    {
        /// <summary>
        /// Static, so one media failure switches every SoundManager to SoundPlayer. Nothing shown
        /// sets it back to true.
        /// </summary>
        static bool IsMediaPlayerAvailable = true;
        MediaPlayer mediaPlayer;
        System.Media.SoundPlayer soundPlayer;

        public SoundManager()
        {
        }

        public bool UseFallback { get; set; }

        public bool IgnoreException { get; set; }

        void PlayDefaultSoundAsync()
        {
            try
            {
                SystemSounds.Asterisk.Play();
            }
            catch (Exception ex)
            {
                if (!this.IgnoreException)
                    UIHelper.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// The fallback sound catches its own exceptions, so a failure while playing it does not
        /// escape from here.
        /// </summary>
        void PlayWithFallbackCatch(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                if (this.UseFallback == true)
                {
                    this.PlayDefaultSoundAsync();
                }
                else
                {
                    if (!this.IgnoreException)
                        UIHelper.ShowError(ex.Message);
                }
            }
        }

        void PlayWithSoundPlayerAsync(string soundPath)
        {
            if (this.soundPlayer == null)
            {
                this.soundPlayer = new SoundPlayer();
            }

            try
            {
                // If this throws, the cached player is dropped and the exception rethrown, so the
                // wrapper can fall back or report the error.
                this.soundPlayer.SoundLocation = soundPath;
                this.soundPlayer.Play();
            }
            catch
            {
                this.soundPlayer = null;
                throw;
            }
        }

        void PlayWithMediaPlayerAsync(string soundPath)
        {
            if (this.mediaPlayer == null)
            {
                this.mediaPlayer = new MediaPlayer();
                // The handler is attached only when a player is created, because the player is
                // reused across calls. Errors reported later through MediaFailed do not surface as
                // exceptions from Open or Play.
                this.mediaPlayer.MediaFailed += this.MediaPlayer_MediaFailed;
            }

            try
            {
                // The path becomes a file URI here, and MediaPlayer_MediaFailed reads it back
                // through Source.OriginalString to retry with SoundPlayer.
                this.mediaPlayer.Open(new Uri("file:///" + soundPath));
                this.mediaPlayer.Play();
            }
            catch
            {
                this.mediaPlayer = null;
                throw;
            }
        }

        /// <summary>
        /// An InvalidWmpVersionException disables MediaPlayer from then on and retries the same
        /// source with SoundPlayer. Any other media error is rethrown inside the wrapper, which
        /// turns it into the fallback sound or an error message.
        /// </summary>
        void MediaPlayer_MediaFailed(object sender, ExceptionEventArgs e)
        {
            this.PlayWithFallbackCatch(() =>
            {
                if (e.ErrorException is InvalidWmpVersionException)
                {
                    SoundManager.IsMediaPlayerAvailable = false;
                    this.PlayWithSoundPlayerAsync(((MediaPlayer)sender).Source.OriginalString);
                }
                else
                    throw e.ErrorException;
            });
        }

        void PlayCustomSoundAsync(string customSoundPath)
        {
            this.PlayWithFallbackCatch(() =>
            {
                // A missing file is raised as an exception so it follows the same fallback or
                // error path as playback failures.
                if (!File.Exists(customSoundPath))
                    throw new Exception(string.Format(Properties.Resources.S_TheFileNotExist, customSoundPath));
                
                if (SoundManager.IsMediaPlayerAvailable)
                {
                    this.PlayWithMediaPlayerAsync(customSoundPath);
                }
                else
                {
                    this.PlayWithSoundPlayerAsync(customSoundPath);
                }
            });
        }

        public void PlaySoundAsync(RemindSoundType soundType, string customSoundPath)
        {
            switch (soundType)
            {
                case RemindSoundType.Default:
                    PlayDefaultSoundAsync();
                    break;
                case RemindSoundType.Custom:
                    PlayCustomSoundAsync(customSoundPath);
                    break;
                default:
                    // An unknown sound type throws straight to the caller, bypassing the fallback
                    // handling.
                    throw new ArgumentException(string.Format("The RemindSoundType '{0}' is not known.", soundType));
            }
        }
    }
}
