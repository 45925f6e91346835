/*
 * Typed list of questions; FindByName searches only the direct items, not their child questions,
 * and returns the first exact match or null.
 */
using QuanoLix;

namespace ITPlanCompliance
{
	public class QuestionArray : AlfaObjectArray
	{
		public QuestionArray()
			: base(4)
		{
		}

		public Question this[int index]
		{
			get { return (Question)base[index]; }
			set { base[index] = value; }
		}

		public Question FindByName(string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Name == aName)
					return this[i];
			}
			return null;
		}
	}
}
