using System.IO;
using System.Text;

namespace BayatGames.SaveGameFree.Serializers
{

    /// <summary>
    /// Interface for creating a serializer.
    /// </summary>
    public interface ISaveGameSerializer
    {

        ///<summary>
        ///Serializes an object to a stream.
        ///</summary>
        ///<param name="obj">The object to serialize.</param>
        ///<param name="stream">The stream to save to.</param>
        void Serialize<T>(T obj, Stream stream, Encoding encoding);

        ///<summary>
        ///Deserializes an object from a stream.
        ///</summary>
        ///<param name="stream">The stream to read from.</param>
        T Deserialize<T>(Stream stream, Encoding encoding);

    }

}
