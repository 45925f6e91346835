namespace AlfaCore.Design
{
	/// <summary>
	/// In the PDC/UB, some user roles have to work in offline mode - they are not allowed to work with GIT
	/// (some roles should have work on the PDC master branch on the localhost).
	/// In the "in the master mode", user roles can work with GIT.
	/// These user roles should not see anything about "master mode" status and related options.
	/// These user roles should work all the time in the expert mode
	/// (inside of PDC/UB GIT is managed automatically when is required).
	/// </summary>
	public enum DeveloperMode {
		/// <summary>
		/// Developer is 0, so a DeveloperMode that was never set is Developer.
		/// </summary>
		Developer,
		Expand,
		Passive = 2,
		WebApplication,
		/// <summary>New member: no developer mode (the login dialog of a run-time client keeps the saved user
		/// and shows its login options).</summary>
		OFF,
	}

    public interface IDesignRepoManager
    {
        /// <summary>
        /// Both properties are read-only; through this interface, repository state changes only via
        /// the three methods below.
        /// </summary>
        public bool IsConnected { get; }
        public string CurrentBranch { get; }


        /// <summary>
        /// Go online
        /// </summary>
        public void GoOnline ();

        /// <summary>
        /// Go offline
        /// </summary>
        public void GoOffline ();

		/// <summary>
		/// Synchronize local repository with server
		/// </summary>
		public void ResetLocalRepository ();
    }
}
