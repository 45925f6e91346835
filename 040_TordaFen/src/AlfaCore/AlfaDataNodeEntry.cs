using System;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Format of one class in a data tree or data net: the reference properties that lead to the
	/// next level (childProps) and the properties whose values are shown in a node (showProps).
	/// </summary>
	public class AlfaDataNodeEntry
	{
		internal string className = "";
		internal AlfaStrArray childProps = new AlfaStrArray();
		internal AlfaStrArray showProps = new AlfaStrArray();
		/// <summary>
		/// One value type per entry of showProps, in the same order; filled by GetValueTypes.
		/// </summary>
		internal AlfaValueType[] valueTypes = new AlfaValueType[0];

		public AlfaDataNodeEntry()
		{
		}

		/// <param name="aClassName">class name</param>
		/// <param name="aChildProps">comma-separated reference properties to the next level</param>
		/// <param name="aShowProps">comma-separated properties to show</param>
		public AlfaDataNodeEntry( string aClassName, string aChildProps, string aShowProps )
		{
			className = aClassName;
			childProps.Set( aChildProps ?? "" );
			showProps.Set( aShowProps ?? "" );
		}

		/// <summary>
		/// Copies the class name and both property lists; the value types are copied as well.
		/// </summary>
		public AlfaDataNodeEntry( AlfaDataNodeEntry anEntry )
		{
			className = anEntry.className;
			childProps.Set( anEntry.childProps );
			showProps.Set( anEntry.showProps );
			valueTypes = (AlfaValueType[])anEntry.valueTypes.Clone();
		}

		public string ClassName
		{
			get { return className; }
		}

		public AlfaStrArray ChildProperties
		{
			get { return childProps; }
		}

		public AlfaStrArray ShowProperties
		{
			get { return showProps; }
		}

		/// <summary>
		/// Resolves the value type of each shown property path against the model.
		/// "&lt;ClassName&gt;" and "&lt;ClassCaption&gt;" are read as strings.
		/// </summary>
		internal void GetValueTypes( AlfaModelSource ms )
		{
			valueTypes = new AlfaValueType[showProps.Count];
			if( showProps.Count == 0 )
			{
				return;
			}
			AlfaClass entryClass = ms.FindClassByName( className );
			if( entryClass == null )
			{
				throw new AlfaCoreException( String.Format( Tr.Translate("AlfaDataTree: GetValueTypes Class {0} does not exist."), className ) );
			}
			AlfaStrArray temp = new AlfaStrArray();
			for( int i = 0; i < showProps.Count; i++ )
			{
				if( showProps[i] == "<ClassName>" || showProps[i] == "<ClassCaption>" )
				{
					valueTypes[i] = AlfaValueType.String;
					continue;
				}
				// A path "A.B.C": every segment but the last is a reference property whose first
				// type names the class of the next segment.
				temp.Set( showProps[i], '.' );
				AlfaClass cls = entryClass;
				for( int j = 0; j < temp.Count; j++ )
				{
					AlfaProperty prop = cls == null ? null : cls.GetProperty( temp[j] );
					if( prop == null )
					{
						throw new AlfaCoreException( Tr.Translate("Invalid property name") + " " + showProps[i] + ":" + temp[j] );
					}
					if( j == temp.Count - 1 )
					{
						valueTypes[i] = prop.Type;
						break;
					}
					if( prop.TypeInfo.Count == 0 )
					{
						throw new AlfaCoreException( Tr.Translate("Invalid property type") + " " + showProps[i] + ":" + temp[j] );
					}
					cls = ms.FindClassByName( prop.TypeInfo[0] );
				}
			}
		}

		/// <summary>
		/// Field order must match GetFromBuffer: class name, child properties, shown properties.
		/// </summary>
		internal void PutIntoBuffer( AlfaBuffer aBuffer )
		{
			aBuffer.Put( className );
			childProps.PutIntoBuffer( aBuffer );
			showProps.PutIntoBuffer( aBuffer );
		}

		internal void GetFromBuffer( AlfaBuffer aBuffer )
		{
			className = aBuffer.GetString();
			childProps.Clear();
			childProps.GetFromBuffer( aBuffer );
			showProps.Clear();
			showProps.GetFromBuffer( aBuffer );
		}
	}
}
