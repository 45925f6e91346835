using AlfaCore;

namespace BellaTra
{
	/// <summary>
	/// A class shown in a list, indented by its level in the hierarchy.
	/// </summary>
	internal class ClassItem
	{
		AlfaClass cl;
		int lewel;

		internal ClassItem(AlfaClass aClass, int aLewel)
		{
			cl = aClass;
			lewel = aLewel;
		}

		/// <summary>
		/// Returns the class name indented according to its level.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Adds three spaces per level, so level 2 gives six spaces. A level of zero or below
			// gives no indent.
			string prefix = "";

			for(int i=0;i<lewel;i++)
			{
				prefix += "   ";
			}

			return prefix + cl.Name;
		}

		public AlfaClass Class
		{
			set {cl = value;}
			get {return cl;}
		}
	}
}
