namespace BayatGames.SaveGameFree
{

    /// <summary>
    /// Specifies the current mode for processing the save game.
    /// </summary>
    public enum SaveGamePath
    {

        /// <summary>
        /// The local user directory (i.e., <code>/home/username/.config</code> on POSIX systems). 
        /// </summary>
        PersistentDataPath = 0,

        /// <summary>
        /// The base directory relative to which user-specific data items should be stored
        /// </summary>
        DataPath = 1,

    }

}
