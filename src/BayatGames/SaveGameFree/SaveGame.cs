using System.IO;
using System.Text;
using BayatGames.SaveGameFree.Serializers;
using UnityEngine;

namespace BayatGames.SaveGameFree
{

    /// <summary>
    /// Saves each identifier as one file in the folder that SaveGamePath names, through the serializer.
    /// </summary>
    public static class SaveGame
    {

        static readonly ISaveGameSerializer serializer = new SaveGameJsonSerializer();
        static readonly Encoding encoding = Encoding.UTF8;
        static readonly SaveGamePath savePath = SaveGamePath.PersistentDataPath;

        static string Folder => savePath == SaveGamePath.DataPath ? Application.dataPath : Application.persistentDataPath;

        static string FilePath(string identifier) => Path.Combine(Folder, identifier);

        public static void Save<T>(string identifier, T obj)
        {
            using (var stream = File.Create(FilePath(identifier)))
            {
                serializer.Serialize(obj, stream, encoding);
            }
        }

        /// <summary>
        /// Gives defaultValue when nothing is saved under the identifier.
        /// </summary>
        public static T Load<T>(string identifier, T defaultValue)
        {
            if (!Exists(identifier))
            {
                return defaultValue;
            }
            using (var stream = File.OpenRead(FilePath(identifier)))
            {
                return serializer.Deserialize<T>(stream, encoding);
            }
        }

        public static bool Exists(string identifier) => File.Exists(FilePath(identifier));

        /// <summary>
        /// Deletes everything saved in the folder.
        /// </summary>
        public static void Clear()
        {
            foreach (var file in Directory.GetFiles(Folder))
            {
                File.Delete(file);
            }
        }

    }

}
