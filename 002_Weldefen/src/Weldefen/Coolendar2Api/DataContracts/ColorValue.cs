#if !NO_WPF
using System.Windows.Media;

namespace Weldefen.Coolendar2Api.DataContracts
{
    /// <summary>
    /// Colors travel as ARGB numbers (0xAARRGGBB); the Color accessors of the contracts convert
    /// with these two methods.
    /// </summary>
    internal static class ColorValue
    {
        public static Color ToColor(uint value)
        {
            return Color.FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        public static Color? ToColor(uint? value)
        {
            return value == null ? (Color?)null : ToColor(value.Value);
        }

        public static uint FromColor(Color color)
        {
            return ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;
        }

        public static uint? FromColor(Color? color)
        {
            return color == null ? (uint?)null : FromColor(color.Value);
        }
    }
}
#endif
