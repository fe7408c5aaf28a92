using System.Text;

namespace Weldefen.Coolendar2.Behaviors
{
    /// <summary>
    /// Helpers the tooltip services use while building their text.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Removes the white space (spaces, line breaks) at the end of the buffer, in place.
        /// </summary>
        public static StringBuilder RTrim(this StringBuilder buffer)
        {
            var length = buffer.Length;
            while (length > 0 && char.IsWhiteSpace(buffer[length - 1]))
                length--;

            buffer.Length = length;
            return buffer;
        }
    }
}
