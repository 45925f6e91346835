/*
 * ItemOperationsWrapper unpacks eleven DiagramItemOperations flags into booleans that can be
 * edited and packed back through ItemOperations. DiagramMaster and DiagramStencil are small
 * records that read and write XML attributes. Each compares on a single string: className for
 * masters, name for stencils. Their typed ArrayList containers copy deeply in Set and look entries
 * up by that identifying string.
 */
using MibeNor;

using Newtonsoft.Json;


namespace QuanoLix
{
	/// <summary>
	/// This structure is used for unpacking of DiagramItemOperations value stored in
	/// the definition.
	/// Instance of this structure is built after constructing an object definition.
	/// It is very intensively used when displaying item popup menu,
	/// when testing necessity of user's confirmation durring item deletion,
	/// when initialisation command renewal.
	/// </summary>
	public struct ItemOperationsWrapper
	{

		/// <summary>
		/// Only these eleven flags are read, so any other bits are lost when the value is packed
		/// back through ItemOperations.
		/// </summary>
		public ItemOperationsWrapper(DiagramItemOperations anOper)
		{
			bShow = false;
			bNavigate = false;
			bMove = false;
			bDelete = false;
			bDetach = false;
			bEdit = false;
			bResize = false;
			bConfirmDelete = false;
			bSetRights = false;
			bCannotComeInGroup = false;
			bCannotLeaveGroup = false;
			
			if( anOper.HasFlag(DiagramItemOperations.Show) ) bShow = true;
			if( anOper.HasFlag(DiagramItemOperations.Navigate)  ) bNavigate = true;
			if( anOper.HasFlag(DiagramItemOperations.Move)  ) bMove = true;
			if( anOper.HasFlag(DiagramItemOperations.Delete) ) bDelete = true;
			if( anOper.HasFlag(DiagramItemOperations.Detach)  ) bDetach = true;
			if( anOper.HasFlag(DiagramItemOperations.Edit)  ) bEdit = true;
			if( anOper.HasFlag(DiagramItemOperations.Resize) ) bResize = true;
			if( anOper.HasFlag(DiagramItemOperations.ConfirmDelete) ) bConfirmDelete = true;
			if( anOper.HasFlag(DiagramItemOperations.SetRights) ) bSetRights = true;
			if( anOper.HasFlag(DiagramItemOperations.CannotComeInGroup) ) bCannotComeInGroup = true;
			if( anOper.HasFlag(DiagramItemOperations.CannotLeaveGroup) ) bCannotLeaveGroup = true;
		}
		
		/// <summary>
		/// The labels for the last two flags differ from the property names: CannotComeInGroup
		/// prints as "CannotAddToNodeGroup" and CannotLeaveGroup as "CannotRemoveFromNodeGroup".
		/// Every label is followed by a space.
		/// </summary>
		public override string ToString()
		{
			string result = "";
			if( bShow ) result = result + "Show ";
			if( bNavigate ) result = result + "Navigate ";
			if( bMove ) result = result + "Move ";
			if( bDelete ) result = result + "Delete ";
			if( bDetach ) result = result + "Detach ";
			if( bEdit ) result = result + "Edit ";
			if( bResize ) result = result + "Resize ";
			if( bConfirmDelete ) result = result + "ConfirmDelete ";
			if( bSetRights ) result = result + "SetRights ";
			if( bCannotComeInGroup ) result = result + "CannotAddToNodeGroup ";
			if( bCannotLeaveGroup ) result = result + "CannotRemoveFromNodeGroup ";
			return result;
		}
		
		public bool Show
		{
			get	{ return bShow; }
			set { bShow = value; }
		}
		public bool Navigate
		{
			get	{ return bNavigate; }
			set { bNavigate = value; }
		}
		public bool Move
		{
			get	{ return bMove; }
			set { bMove = value; }
		}
		public bool Delete
		{
			get	{ return bDelete; }
			set { bDelete = value; }
		}
		public bool Detach
		{
			get	{ return bDetach; }
			set { bDetach = value; }
		}
		public bool Edit
		{
			get	{ return bEdit; }
			set { bEdit = value; }
		}
		public bool Resize
		{
			get	{ return bResize; }
			set { bResize = value; }
		}
		public bool ConfirmDelete
		{
			get	{ return bConfirmDelete; }
			set { bConfirmDelete = value; }
		}
		public bool SetRights
		{
			get	{ return bSetRights; }
			set { bSetRights = value; }
		}
		public bool CannotComeInGroup
		{
			get	{ return bCannotComeInGroup; }
			set { bCannotComeInGroup = value; }
		}
		public bool CannotLeaveGroup
		{
			get	{ return bCannotLeaveGroup; }
			set { bCannotLeaveGroup = value; }
		}
		/// <summary>
		/// Starts from None and ORs in each true property. For example, Show and Move give
		/// Show|Move.
		/// </summary>
		public DiagramItemOperations ItemOperations
		{
			get	
			{
				DiagramItemOperations Operations = DiagramItemOperations.None;
				
				if( Show ) Operations |= DiagramItemOperations.Show;
				if( Navigate ) Operations |= DiagramItemOperations.Navigate;
				if( Move ) Operations |= DiagramItemOperations.Move;
				if( Delete ) Operations |= DiagramItemOperations.Delete;
				if( Detach ) Operations |= DiagramItemOperations.Detach;
				if( Edit ) Operations |= DiagramItemOperations.Edit;
				if( Resize ) Operations |= DiagramItemOperations.Resize;
				if( ConfirmDelete ) Operations |= DiagramItemOperations.ConfirmDelete;
				if( SetRights ) Operations |= DiagramItemOperations.SetRights;
				if( CannotComeInGroup ) Operations |= DiagramItemOperations.CannotComeInGroup;
				if( CannotLeaveGroup ) Operations |= DiagramItemOperations.CannotLeaveGroup;
				return Operations;
			}
		}	

		
		private bool bShow;
		private bool bNavigate;
		private bool bMove;
		private bool bDelete;
		private bool bDetach;
		private bool bEdit;
		private bool bResize;
		private bool bConfirmDelete;
		private bool bSetRights;
		private bool bCannotComeInGroup;
		private bool bCannotLeaveGroup;
		
	}

	/// <summary>
	/// This object represents stencil part of diagram master.
	/// </summary>
	public class DiagramMaster
	{
		
		public DiagramMaster()
		{
		}
		public DiagramMaster(string aClassName, string aName)
		{
			className = aClassName;
			name = aName;
		}
		public DiagramMaster(DiagramMaster aMaster)
		{
			Set(aMaster);
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public string ClassName
		{
			get { return className; }
			set { className = value; }
		}

		public void Set(DiagramMaster aMaster)
		{
			className = aMaster.className;
			name = aMaster.name;
		}

		/// <summary>
		/// Reads only the Name and ClassName attributes, ignoring others, and then returns the
		/// reader to the element node.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			for( int i = 0; i < reader.AttributeCount; i++ )
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
				{
					name = reader.Value;
				}
				else if( reader.Name == "ClassName" )
				{
					className = reader.Value;
				}
          
			}
			reader.MoveToElement();    
		}

		/// <summary>
		/// Both attributes are always written; they default to empty strings.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("Master");
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("ClassName", className);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Two masters are equal when their className matches, whatever their Name. Any object that
		/// is not a DiagramMaster, null included, is unequal through the reference comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			if( obj is DiagramMaster )
			{
				DiagramMaster master = (DiagramMaster)obj;
				return className == master.className;
				
			}
			return obj == this;
		}
		public override string ToString()
		{
			return className;
		}
		/// <summary>
		/// The hash uses className so that it matches Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return className.GetHashCode();
		}

		private string name = "";
		/// <summary>
		/// Class name of non-standard object. Used as an identifier.
		/// </summary>
		private string className = "";
	}

	/// <summary>
	/// This object represents stencil part of diagram master.
	/// </summary>
	public class DiagramStencil
	{
		
		public DiagramStencil()
		{
		}
		public DiagramStencil(string aName)
		{
			name = aName;
		}
		public DiagramStencil(DiagramStencil aStencil)
		{
			Set(aStencil);
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public void Set(DiagramStencil aStencil)
		{
			name = aStencil.name;
		}
		
		/// <summary>
		/// Reads only the Name attribute, then returns the reader to the element node.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			for( int i = 0; i < reader.AttributeCount; i++ )
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
				{
					name = reader.Value;
				}
          
			}
			reader.MoveToElement();    
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("Stencil");
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Stencils are equal when their names match. Anything that is not a DiagramStencil
		/// compares by reference and so is unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if( obj is DiagramStencil )
			{
				DiagramStencil stencil = (DiagramStencil)obj;
				return name == stencil.name;
				
			}
			return obj == this;
		}
		public override string ToString()
		{
			return name;
		}
		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		/// <summary>
		/// Stencil name. Used as an identifier.
		/// </summary>
		private string name = "";
	}

	/// <summary>
	/// This object represents array of the DiagramMaster type objects.
	/// </summary>
	public class DiagramMasterArray : System.Collections.ArrayList
	{
		/// <summary>
		/// Starts with an initial capacity of 2.
		/// </summary>
		public DiagramMasterArray( ) : base (2) 
		{
		}
		public DiagramMasterArray(int aSize) : base ( aSize ) 
		{
		}
		public DiagramMaster this[int index]
		{
			get { return (DiagramMaster)(base[index]); }
			set { base[index] = value; }
		}

		/// <summary>
		/// Clears this list and then adds copies made with the copy constructor, so later edits to
		/// the source entries do not reach this list. Passing this list as its own source leaves it
		/// empty, because it is cleared first.
		/// </summary>
		public void Set(DiagramMasterArray anArray)
		{
			Clear();
			for( int i = 0; i < anArray.Count; i++ )
			{
				DiagramMaster master = new DiagramMaster(anArray[i]);
				Add(master);
			}
		}

		/// <summary>
		/// This method finds diagram master by class name, which is used as an identifier.
		/// </summary>
		/// <param name="aClassName"> Class name of object designed by diagram master.</param>
		/// <returns>Diagram master found or null</returns>
		public DiagramMaster FindByClass(string aClassName)
		{
			for( int i = 0; i < Count; i++ )
			{
				if( this[i].ClassName == aClassName ) return this[i];
			}
			return null;
		}
	}

	/// <summary>
	/// This object represents array of the DiagramStencil type objects.
	/// </summary>
	public class DiagramStencilArray : System.Collections.ArrayList
	{
		/// <summary>
		/// Starts with an initial capacity of 2.
		/// </summary>
		public DiagramStencilArray( ) : base (2) 
		{
		}
		public DiagramStencilArray(int aSize) : base ( aSize ) 
		{
		}
		public DiagramStencil this[int index]
		{
			get { return (DiagramStencil)(base[index]); }
			set { base[index] = value; }
		}

		/// <summary>
		/// Clears this list and adds copies, just like DiagramMasterArray.Set.
		/// </summary>
		public void Set(DiagramStencilArray anArray)
		{
			Clear();
			for( int i = 0; i < anArray.Count; i++ )
			{
				DiagramStencil stencil = new DiagramStencil(anArray[i]);
				Add(stencil);
			}
		}
		/// <summary>
		/// Returns the first stencil whose name matches exactly, or null.
		/// </summary>
		public DiagramStencil Find( string aName )
		{
			for( int i = 0; i < Count; i++ )
			{
				if( this[i].Name == aName ) return this[i];
			}
			return null;
		}
		/// <summary>
		/// Collects names in list order through AlfaStrArray.Adjoin.
		/// </summary>
		public AlfaStrArray GetAllStencilNames()
		{
			AlfaStrArray res = new AlfaStrArray();
			for( int i = 0; i < Count; i++ )
			{
				res.Adjoin(this[i].Name);
			}
			return res;
		}
	}
}
