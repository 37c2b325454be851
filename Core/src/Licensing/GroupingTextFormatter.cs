using System.Linq;

namespace Core.Licensing
{
    /// <summary>
    /// Responsible for formatting a string into a group format.
    /// </summary>
    public class GroupingTextFormatter : IGroupingTextFormatter
    {
        /// <summary>
        /// Converts a string into groups of specified sizes.
        /// </summary>
        /// <param name="data">The string to process.</param>
        /// <param name="groupSize">The size of the group text which is separated by spaces. You can use 0 if no group formatting is desired.</param>
        /// <returns></returns>
        public string Format(string data, int groupSize)
        {
            var groupCounter = 0;
            // Trim removes the space added after a final full group, so "ABCD1234" with size 4
            // gives "ABCD 1234", not "ABCD 1234 ".
            return data.ToUpperInvariant().ToCharArray()
                .Aggregate("", (accum, next) => FormatWithGroups(accum, next, groupSize, ref groupCounter)).Trim();
        }

        /// <summary>
        /// Private. Formats strings in group sizes.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="next"></param>
        /// <param name="groupSize"></param>
        /// <param name="counter"></param>
        /// <returns></returns>
        private static string FormatWithGroups(string current, char next, int groupSize, ref int counter)
        {
            // Characters that are not letters or digits are dropped and do not count toward a
            // group; "ab-cd12" with size 4 gives "ABCD 12".
            if (char.IsLetterOrDigit(next))
            {
                current += next.ToString();
                counter++;
                // With groupSize 0 or less the counter never matches after being incremented, so
                // no spaces are inserted.
                if (counter == groupSize)
                {
                    current += " ";
                    counter = 0;
                }
            }

            return current;
        }
    }
}
