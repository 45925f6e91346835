using System.Collections.Generic;

namespace ZendeLin
{
	/// <summary>
	/// The members that differ between the two objects of a comparison.
	/// </summary>
	public class AlfaMMAttributeChangesInfoArray : List<AlfaMMAttributeChangesInfo>
	{
	}
}
