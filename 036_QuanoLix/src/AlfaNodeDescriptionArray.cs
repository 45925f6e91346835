namespace QuanoLix
{
	/// <summary>
	/// The node descriptions of a diagram definition (one per class). A typed ArrayList: the
	/// indexer casts, Sort orders by class name, and the XML form is a "NodeArray" element holding
	/// "NodeDescription" elements.
	/// </summary>
	public class AlfaNodeDescriptionArray : AlfaDescriptionArray<AlfaNodeDescription>
	{
		public AlfaNodeDescriptionArray()
		{
		}

		public AlfaNodeDescriptionArray(int capacity) : base(capacity)
		{
		}

		public override string XmlElementTag { get { return XmlConstants.NodeDescriptionArray; } }

		protected override string GetShowName(AlfaNodeDescription anItem)
		{
			return anItem.ShowName;
		}

		/// <summary>
		/// The description of the given class (exact class name), or null.
		/// </summary>
		public AlfaNodeDescription Find(string aClassName)
		{
			if (string.IsNullOrEmpty(aClassName))
				return null;
			for (int i = 0; i < Count; i++)
			{
				if (this[i].ClassName == aClassName)
					return this[i];
			}
			return null;
		}

		/// <summary>
		/// The description that equals the comma string aStr ("NodeDescription,ClassName", as made
		/// by AlfaNodeDescription.ToCommaString), or null.
		/// </summary>
		public AlfaNodeDescription FindByCommaString(string aStr)
		{
			if (string.IsNullOrEmpty(aStr))
				return null;
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Equals(aStr))
					return this[i];
			}
			return null;
		}

		/// <summary>
		/// The first node group of any description here that equals the comma string aStr (as made
		/// by AlfaNodeGroup.ToCommaString), or null.
		/// </summary>
		public AlfaNodeGroup FindNodeGroup(string aStr)
		{
			if (string.IsNullOrEmpty(aStr))
				return null;
			for (int i = 0; i < Count; i++)
			{
				foreach (AlfaNodeGroup group in this[i].Groups)
				{
					if (group.Equals(aStr))
						return group;
				}
			}
			return null;
		}
	}
}
