using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace BayatGames.SaveGameFree.Serializers
{

    /// <summary>
    /// JSON serializer; [Serializable] classes are written by their fields, so classes without a
    /// parameterless constructor load too.
    /// </summary>
    public class SaveGameJsonSerializer : ISaveGameSerializer
    {

        static readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { IgnoreSerializableAttribute = false }
        });

        public void Serialize<T>(T obj, Stream stream, Encoding encoding)
        {
            using (var writer = new StreamWriter(stream, encoding, 1024, true))
            {
                json.Serialize(writer, obj, typeof(T));
            }
        }

        public T Deserialize<T>(Stream stream, Encoding encoding)
        {
            using (var reader = new StreamReader(stream, encoding, false, 1024, true))
            {
                return (T)json.Deserialize(reader, typeof(T));
            }
        }

    }

}
