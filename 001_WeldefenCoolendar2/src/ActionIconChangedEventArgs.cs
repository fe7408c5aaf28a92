/*
 * Carries a changed action icon to event handlers in two forms, a WPF BitmapImage and a
 * System.Drawing.Icon, both fixed at construction.
 */
using System;
using System.Windows.Media.Imaging;

namespace Weldefen.Coolendar2 {
    public class ActionIconChangedEventArgs : EventArgs {
        public ActionIconChangedEventArgs( BitmapImage icon, System.Drawing.Icon legacyIcon ) {
            Icon = icon;
            LegacyIcon = legacyIcon;
        }

        public BitmapImage Icon { get; private set; }

        public System.Drawing.Icon LegacyIcon { get; private set; }
    }
}
