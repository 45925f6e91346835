using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// One node of the property tree that AlfaDataSet builds from its dotted column names. The
	/// root stands for the class of the instance; every child stands for one property name, and
	/// columns that share a path prefix ("Order.Customer.Name", "Order.Customer.Code") share the
	/// nodes of that prefix. A node remembers the columns whose path ends at it.
	/// </summary>
	public class AlfaPropTreeNode
	{
		private readonly AlfaClass cls;
		private readonly string propName;
		private readonly List<int> colIndexes = new List<int>();
		private readonly List<AlfaPropTreeNode> children = new List<AlfaPropTreeNode>();
		private AlfaModelSource ms;

		/// <summary>The root node of the tree for instances of aClass.</summary>
		public AlfaPropTreeNode(AlfaClass aClass)
		{
			this.cls = aClass;
		}

		private AlfaPropTreeNode(string aPropName)
		{
			this.propName = aPropName;
		}

		/// <summary>
		/// Adds the path props[aLevel..] below this node, reusing children that already stand for
		/// the same property name. The node reached by the last name records aColIndex.
		/// </summary>
		public void CreateChildNodes(AlfaModelSource aMs, AlfaStrArray props, int aLevel, int aColIndex)
		{
			this.ms = aMs;
			if (aLevel >= props.Count)
			{
				this.colIndexes.Add(aColIndex);
				return;
			}
			string name = props[aLevel];
			AlfaPropTreeNode child = this.children.Find(n => n.propName == name);
			if (child == null)
			{
				child = new AlfaPropTreeNode(name);
				this.children.Add(child);
			}
			child.CreateChildNodes(aMs, props, aLevel + 1, aColIndex);
		}

		/// <summary>
		/// Fills the cells of aRow from anInst, following the tree. A single reference continues in
		/// the same row; every object of a reference array gets a child row of aRow, so the
		/// data set shows them as a tree. Cells whose instance is missing get an empty value of the
		/// column type.
		/// </summary>
		public void GetValues(AlfaDataSet aDs, AlfaDataSetRow aRow, AlfaInstance anInst)
		{
			for (int c = 0; c < this.children.Count; c++)
			{
				AlfaPropTreeNode child = this.children[c];
				AlfaValue val = (anInst == null) ? null : child.GetOwnValue(anInst);
				for (int i = 0; i < child.colIndexes.Count; i++)
				{
					int col = child.colIndexes[i];
					aRow[col] = (val != null) ? val.GetCopy() : EmptyValue(aDs, col);
				}
				if (child.children.Count == 0)
					continue;

				if (val is AlfaRefValue && val.Defined())
				{
					child.GetValues(aDs, aRow, GetInstance(((AlfaRefValue)val).Datum));
				}
				else if (val is AlfaRefCValue && val.Defined())
				{
					AlfaRefArray refs = ((AlfaRefCValue)val).Datum;
					for (int r = 0; r < refs.Count; r++)
					{
						AlfaDataSetRow subRow = aRow.CreateSubRow();
						subRow.Reference = refs[r];
						child.GetValues(aDs, subRow, GetInstance(refs[r]));
					}
				}
				else
				{
					child.GetValues(aDs, aRow, null);
				}
			}
		}

		/// <summary>The value of this node's property on anInst; the angle-bracket columns are computed.</summary>
		private AlfaValue GetOwnValue(AlfaInstance anInst)
		{
			switch (this.propName)
			{
				case "<ClassName>":
					return new AlfaStrValue(anInst.Class.Name);
				case "<ClassCaption>":
					return new AlfaStrValue(anInst.Class.Caption);
				case "<MANDATEMASK>":
					return new AlfaIntValue(anInst.Mandates);
				default:
					return anInst.GetValue(this.propName);
			}
		}

		private AlfaInstance GetInstance(AlfaReference aRef)
		{
			if (this.ms == null || aRef == null)
				return null;
			return this.ms.GetInstance(aRef);
		}

		private static AlfaValue EmptyValue(AlfaDataSet aDs, int aCol)
		{
			AlfaValueType[] types = aDs.ValueTypes;
			if (types != null && aCol < types.Length)
				return AlfaValue.MakeValue(types[aCol]);
			return AlfaValue.MakeValue(AlfaValueType.Unknown);
		}
	}
}
