namespace AlfaCore.ADIF
{
	public interface IADIFDesignManager
	{
		///////////////////////////////////////////////////////////
		// Scheme operations
		// Read all schema definitions and returns a collection of schemes 
		ADIF_SchemeArray Schemes { get; }
		void ReadFromDatabase();    // memorize all schemes in Schemes
		void SaveIntoDatabase();	// Save all schemes from Schemes into the database
		/// <summary>
		/// Unlike SaveIntoDatabase, this touches only the schemes passed in rather than everything
		/// in Schemes.
		/// </summary>
		void MergeSchemesInDatabase(ADIF_SchemeArray schemes, bool bReplace); // save only the specified schemes
	}
}
