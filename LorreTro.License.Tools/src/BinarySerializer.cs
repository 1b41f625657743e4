using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace LorreTro.License.Tools
{
  /// <summary>
  /// Binary serialization of the registered instances container (container.dat)
  /// </summary>
  public static class BinarySerializer
  {
    public static void Serialize(Stream stream, object graph)
    {
      new BinaryFormatter().Serialize(stream, graph);
    }

    /// <exception cref="System.Runtime.Serialization.SerializationException">If the stream is empty or holds no object</exception>
    public static object Deserialize(Stream stream)
    {
      return new BinaryFormatter().Deserialize(stream);
    }
  }
}
