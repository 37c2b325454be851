namespace Common.Extensions
{
    /// <summary>
    /// Class StringExtensions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns a new string that replaces all character instances (toRemove) with nothing.
        /// </summary>
        /// <param name="incoming">The string that will be interrogated for instances of character to be removed.</param>
        /// <param name="toRemove">The character to be removed.</param>
        /// <returns>A copy of this instance with nothing replacing all occurrences of character.</returns>
        public static string Sanitize(this string incoming, char toRemove)
        {
            // Null input gives an empty string instead of throwing.
            if (incoming != null)
            {
                return incoming.Replace(toRemove.ToString(), "");
            }
            return "";
        }

        /// <summary>
        /// Gets the substring with a maximum length.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="maxLength">Maximum length of the substring.</param>
        /// <returns>System.String.</returns>
        public static string SubstringMax(this string s, int maxLength)
        {
            if (s == null)
            {
                s = string.Empty;
            }
            // The result is always exactly maxLength characters, for example "abcdef" with 3 gives
            // "abc" and "ab" with 4 gives "ab  ". A negative maxLength throws
            // ArgumentOutOfRangeException.
            return s.Length >= maxLength ? s.Substring(0, maxLength) : s.PadRight(maxLength);
        }

        /// <summary>
        /// Gets the substring with a maximum length that is zero padded left.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="maxLength">Maximum length of the substring.</param>
        /// <returns>System.String.</returns>
        public static string ZeroPadLeftSubstringMax(this string s, int maxLength)
        {
            if (s == null)
            {
                s = string.Empty;
            }
            // Longer input keeps its leftmost characters, so "12345" with 3 gives "123". Shorter
            // input is zero-padded on the left, so "42" with 5 gives "00042".
            return s.Length >= maxLength ? s.Substring(0, maxLength) : s.PadLeft(maxLength, '0');
        }
    }
}
