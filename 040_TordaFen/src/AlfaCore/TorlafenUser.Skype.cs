namespace AlfaCore
{
	public partial class AlfaUser
	{
		/// <summary>
		/// The Skype id of the user (the "SkypeId" attribute of the Person class); empty when the
		/// user has none. Not read from nor written to the Person instance here.
		/// </summary>
		public string SkypeId { get; set; } = "";

		/// <summary>
		/// The Skype domain the user signs in to (the web client's Skype SDK login); empty when none.
		/// </summary>
		public string SkypeDomain { get; set; } = "";
	}
}
