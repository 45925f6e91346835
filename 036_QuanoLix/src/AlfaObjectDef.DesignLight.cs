using System;

namespace QuanoLix
{
	/// <summary>
	/// A definition is a design-light object: its accessibility and visibility decide what the
	/// designers and the meta-model merges may do with it.
	/// </summary>
	public abstract partial class AlfaObjectDef : IAlfaDesignLightInfo
	{
		/// <summary>
		/// True when the definition is private: the design-light designer shows it locked.
		/// </summary>
		public bool IsPrivate
		{
			get { return accessibility == AlfaAccessibility.Private; }
		}

		/// <summary>True when the definition is protected: a configuration may change it but not replace it.</summary>
		public bool IsProtected
		{
			get { return accessibility == AlfaAccessibility.Protected; }
		}
	}
}
