namespace AlfaCore.DB
{
	/// <summary>
	/// Summary description for SQLRight.
	/// </summary>
	public enum SQLRight 
	{
		/// <summary>
		/// Sequential values, not bit flags; each right is a distinct number from 0 to 9.
		/// </summary>
		SELECT = 0,
		DELETE = 1,
		INSERT = 2,
		UPDATE = 3,
		ALTER  = 4,
		CONTROL= 5,
		REFERENCES = 6,
		TAKE_OWNERSHIP = 7,
		VIEW_CHANGE_TRACKING = 8,
		VIEW_DEFINITION        = 9,
	}
}
