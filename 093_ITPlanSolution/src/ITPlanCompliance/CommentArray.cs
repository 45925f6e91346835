/*
 * Typed indexer over AlfaObjectArray that returns Comment items without casting.
 */
using AlfaCore;
using QuanoLix;

namespace ITPlanCompliance
{
	public class CommentArray : AlfaObjectArray
	{
		public CommentArray()
			: base(4)
		{
		}

		public Comment this[int index]
		{
			get { return (Comment)base[index]; }
			set { base[index] = value; }
		}
	}
}
