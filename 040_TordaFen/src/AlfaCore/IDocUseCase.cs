using System.Collections.Generic;

namespace AlfaCore
{
	/// <summary>
	/// A named use of the document manager (e.g. "JobSchedule") with the folders it may pick from.
	/// </summary>
	public class IDocUseCase
	{
		public string Name { get; set; } = "";
		public List<IDocFolder> Folders { get; } = new List<IDocFolder>();
	}
}
