namespace BayatGames.SaveGameFree.Encoders
{

	/// <summary>
	/// An Encode followed by Decode with the same password should give back the input, or saved
	/// data cannot be loaded.
	/// </summary>
	public interface ISaveGameEncoder

	{

		/// <summary>
		/// Encode the specified input with the specified password.
		/// </summary>
		/// <param name="input">Input.</param>
		/// <param name="password">Password.</param>
		string Encode( string input, string password );

		/// <summary>
		/// Decode the specified input with the specified password.
		/// </summary>
		/// <param name="input">Input.</param>
		/// <param name="password">Password.</param>
		string Decode( string input, string password );

	}

}
