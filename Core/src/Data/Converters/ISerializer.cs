namespace Core.Data.Converters
{
  // The type passed in is the type that is deserialized to or serialized from
  public interface ISerializer<T>
  {
    /// <summary>
    /// Reads back text produced by Serialize into a T.
    /// </summary>
    T Deserialize(string serializedData);
    string Serialize(T value);
  }
}
