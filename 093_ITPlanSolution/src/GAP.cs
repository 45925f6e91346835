/*
 * Describes a gap entry: an operation of some item type on an item relative to a base, with names,
 * comments and a date, all unset by default (Unknown, empty references, empty strings,
 * DateTime.MinValue). GAPArray stores these entries and searches them linearly.
 */
using System;
using QuanoLix;

namespace ITPlanSolution
{
	public class GAP
	{
		public GAP()
		{
		}

		public GAP(AlfaReference aBaseRef)
		{
			baseRef				= aBaseRef;
		}

		public GAP(AlfaReference aBaseRef,AlfaReference anItemRef)
		{
			baseRef				= aBaseRef;
			itemRef				= anItemRef;
		}

		public AlfaReference	BaseRef
		{
			get
			{
				return baseRef;
			}
			set
			{
				baseRef			= value;
			}
		}

		public AlfaReference	ItemRef
		{
			get
			{
				return itemRef;
			}
			set
			{
				itemRef			= value;
			}
		}

		public GAPOperation	Operation
		{
			get
			{
				return operation;
			}
			set
			{
				operation		= value;
			}
		}

		public DateTime Date
		{
			get
			{
				return date;
			}
			set
			{
				date			= value;
			}
		}

		/// <summary>
		/// Maps the operation to its text; a value outside the four listed cases gives an empty
		/// string. FindByItemInfo matches on this text.
		/// </summary>
		public string OperationString
		{
			get
			{
				switch(operation)
				{
					case GAPOperation.Unknown:	return "Unknown";
					case GAPOperation.Add:		return "Add";
					case GAPOperation.Remove:	return "Remove";
					case GAPOperation.Modify:	return "Modify";
				}
				return "";
			}
		}

		public GAPItemType ItemType
		{
			get
			{
				return itemType;
			}
			set
			{
				itemType		= value;
			}
		}

		public string	BaseName
		{
			get
			{
				return baseName;
			}
			set
			{
				baseName		= value;
			}
		}

		public string	ItemName
		{
			get
			{
				return itemName;
			}
			set
			{
				itemName		= value;
			}
		}

		public string	Name
		{
			get
			{
				return name;
			}
			set
			{
				name			= value;
			}
		}

		public string	Comments
		{
			get
			{
				return comments;
			}
			set
			{
				comments		= value;
			}
		}

		private GAPOperation		 operation			= GAPOperation.Unknown;
		private GAPItemType			 itemType			= GAPItemType.Unknown;
		private AlfaReference		 baseRef			= AlfaReference.Empty;
		private AlfaReference		 itemRef			= AlfaReference.Empty;
		private string				 baseName			= "";
		private string				 itemName			= "";
		private string				 name				= "";
		private string				 comments			= "";
		private DateTime			 date				= DateTime.MinValue;
	}

	/// <summary>
	/// Typed wrapper over an object array, starting with capacity 4 when no size is given.
	/// </summary>
	public class GAPArray : AlfaObjectArray
	{
		public GAPArray() : base(4)
		{
		}

		public GAPArray(int aSize) : base(aSize)
		{
		}
	
		/// <summary>
		/// Casts the stored object to GAP, so any other type stored through the base array fails on
		/// read.
		/// </summary>
		public new GAP this[int index]
		{
			get
			{
				return (GAP) base[index];
			}
			set 
			{
				base[index]		= value;
			}
		}

		/// <summary>
		/// First entry whose base reference equals aRef, or null; later duplicates are never
		/// returned.
		/// </summary>
		public GAP FindByBaseRef(AlfaReference aRef)
		{
			for(int i=0;i<Count;i++)
			{
				if(this[i].BaseRef.Equals(aRef))
					return this[i];
			}
			return null;
		}

		/// <summary>
		/// First entry whose item reference equals aRef, or null.
		/// </summary>
		public GAP FindByItemRef(AlfaReference aRef)
		{
			for(int i=0;i<Count;i++)
			{
				if(this[i].ItemRef.Equals(aRef))
					return this[i];
			}
			return null;
		}

		/// <summary>
		/// Needs both the item reference and the operation text to match, e.g. "Add" or "Remove"
		/// exactly as OperationString produces it.
		/// </summary>
		public GAP FindByItemInfo(AlfaReference itemRef, String operation)
		{
			for(int i = 0; i < Count; i++)
			{
				if((this[i].ItemRef.Equals(itemRef)) && this[i].OperationString == operation)
					return this[i];
			}
			return null;
		}
	}
}
