using Newtonsoft.Json;

namespace Common.Data.Extensions;

/// <summary>
/// Class ExtensionMethods.
/// </summary>
public static class ExtensionMethods
{
    /// <summary>
    /// Deep copies the specified object.
    /// </summary>
    /// <typeparam name="T">Type of object to copy.</typeparam>
    /// <param name="self">The object to copy.</param>
    /// <returns>A deep copy of the specified object.</returns>
    public static T? DeepCopy<T>(this T self)
    {
        // Round-trips through JSON, so only serializable state is copied, and whole numbers typed
        // as long or object come back as int.
        return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(self, new ParseNumbersAsInt32Converter()), new ParseNumbersAsInt32Converter());
    }
}
