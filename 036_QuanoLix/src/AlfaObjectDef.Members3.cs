using System;

namespace QuanoLix
{
	public abstract partial class AlfaObjectDef
	{
		/// <summary>
		/// True when the definition is private: the design-light designer shows it locked.
		/// </summary>
		public bool IsPrivate
		{
			get { return accessibility == AlfaAccessibility.Private; }
		}
	}
}
