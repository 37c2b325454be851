/*
 * Formats a string using a given group size; each implementation decides the grouping.
 */
namespace Core.Licensing
{
  public interface IGroupingTextFormatter
  {
    string Format(string data, int groupSize);
  }
}
