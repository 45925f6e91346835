/*
 * Builds three lanes of diagram items around one model class. The central lane holds the class
 * itself; the right lane holds every table-backed class reached through the class's persistent,
 * non-static reference properties; the left lane holds the classes listed for it in the model's
 * FullRelationHash, together with their referring properties. Each lane keeps its items in a list
 * and in a hash keyed by class name, and every item holds its relation entries; both lists are
 * sorted by display Name. In table view the display names become database table and field names,
 * and the hints also show model names.
 */
using System;
using System.Collections;
using QuanoLix;
using System.Drawing;

namespace AlfaCore
{
	#region LaneInfo
	/// <summary>
	/// Summary description for LaneInfo.
	/// </summary>
	public class LaneInfo
	{
		/// <summary>
		/// Items holds the drawing order and Hash gives lookup by ClassName; Add writes to both, so
		/// a duplicate class name throws from Hashtable.Add before the list changes.
		/// </summary>
		public	ArrayList	Items;
		public	Hashtable	Hash;
		public	float	Height;

		public LaneInfo()
		{
			Items	=	new ArrayList();
			Hash	=	new Hashtable();
		}

		public void	Clear()
		{
			Items.Clear();
			Hash.Clear();
		}

		public ItemInfo	FindByClassName( string aClassName )
		{
			return (ItemInfo)Hash[ aClassName ];
		}

		public void	Add( ItemInfo anInfo )
		{
			Hash.Add( anInfo.ClassName, anInfo );
			Items.Add( anInfo );
		}

		/// <summary>
		/// Relations within each item are sorted before the items themselves; both sorts compare
		/// Name, which in table view is the table or field name.
		/// </summary>
		public void Sort()
		{
			for( int i=0; i<Items.Count; i++ )
			{
				((ItemInfo)Items[i]).Relations.Sort();
			}
			Items.Sort();
		}
	}

	/// <summary>
	/// Summary description for ItemInfo.
	/// </summary>
	public class ItemInfo : IMouseObject, IComparable
	{
		public	string	ClassName	=	"";
		public	string	Name		=	"";


		public	RelInfoArray	Relations		=	new RelInfoArray();

		public	RectangleF		Rectangle	=	RectangleF.Empty;

		private string hint = "";

		public ItemInfo()
		{
		}

		public ItemInfo( string aClassName )
		{
			this.ClassName	=	aClassName;
			Name	=	aClassName;
		}

		public override string ToString()
		{
			return Name.ToString();
		}

		/// <summary>
		/// Hash code and equality both use Name, and Equals compares it with the other object's
		/// ToString text, so an ItemInfo equals any object whose text is the same name.
		/// </summary>
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return Name.Equals( obj.ToString() );
		}

		public bool Contains( PointF aPoint )
		{
			return Rectangle.Contains( aPoint );
		}

		public bool Selectable
		{
			get	{ return true; }
		}

		public string Hint
		{
			get	{ return hint; }
			set { hint=value;}
		}

		/// <summary>
		/// Null or a non-ItemInfo compares as equal (0); otherwise the result is the
		/// culture-sensitive comparison of the two Names.
		/// </summary>
		public int CompareTo(object obj)
		{
			if ( obj==null )
				return 0;
			if ( obj  is ItemInfo )
			{
				ItemInfo info	=	(ItemInfo)obj;
				return Name.CompareTo( info.Name );
			}
			else
				return 0;
		}
	}

	public class RelInfoArray : ArrayList
	{
		public RelInfoArray()
		{
		}

		public RelInfo this[int index]
		{
			get { return (RelInfo)base[index]; }
			set { base [index] = value; }
		}

		/// <summary>
		/// Linear search that returns the first entry with this property name, or null when there
		/// is none.
		/// </summary>
		public RelInfo	FindByPropName( string aPropName )
		{
			for( int i=0; i<Count; i++ )
			{
				if (this[i].PropName==aPropName )
					return this[i];
			}
			return null;
		}
	}

	/// <summary>
	/// Summary description for RelInfo.
	/// </summary>
	public class RelInfo : IMouseObject, IComparable
	{
		public	string	PropName	=	"";
		public	string	Name		=	"";

		public	bool	IsRefArray =	false;

		public	RectangleF		Rectangle	=	RectangleF.Empty;

		private string hint = "";

		public RelInfo( string aPropName )
		{
			PropName	=	aPropName;
			Name		=	aPropName;
		}

		public bool Contains( PointF aPoint )
		{
			return Rectangle.Contains( aPoint );
		}
		
		/// <summary>
		/// Relation entries are never selectable, whereas class items always are.
		/// </summary>
		public bool Selectable
		{
			get	{ return false; }
		}

		public string Hint
		{
			get	{ return hint; }
			set { hint=value;}
		}

		public int CompareTo(object obj)
		{
			if ( obj==null )
				return 0;
			if ( obj  is RelInfo )
			{
				RelInfo info	=	(RelInfo)obj;
				return Name.CompareTo( info.Name );
			}
			else
				return 0;
		}
	}

	#endregion

	/// <summary>
	/// Summary description for ClassNavigator.
	/// </summary>
	public class AlfaClassNavigator
	{
		/// <summary>
		/// Each Create*Lane method clears and refills the same instance, so a lane returned earlier
		/// changes when its builder runs again.
		/// </summary>
		private	LaneInfo	leftLane	=	new LaneInfo();
		private	LaneInfo	centralLane	=	new LaneInfo();
		private	LaneInfo	rightLane	=	new LaneInfo();

		AlfaModelSource ms;
		bool		bTableView;

		#region Init
		public AlfaClassNavigator(AlfaModelSource ms, bool bTableView)
		{
			this.ms = ms;
			this.bTableView = bTableView;
		}

		/// <summary>
		/// For each type name of each qualifying property, every class that GetAllChildren yields
		/// and that has a table gets one item, holding one RelInfo per property of aClass that
		/// points there; a property Owner whose type has table-backed children Employee and
		/// Customer adds both items, each listing Owner.
		/// </summary>
		public LaneInfo CreateRightLane( AlfaClass aClass ) 
		{
			rightLane.Clear();

			AlfaPropertyArray pList	=	aClass.GlobalProperties;
			for( int i=0; i<pList.Count; i++ )
			{
				AlfaProperty prop	= pList[i];
				if ( !prop.IsStatic && prop.IsPersistent && prop.IsReference() )
				{
					for( int j=0; j<prop.TypeInfo.Count; j++ )
					{
						string className = prop.TypeInfo[j];
						AlfaClass refClass = ms.FindClassByName( className );
						// Type names unknown to the model are skipped.
						if ( refClass == null )
							continue;
						AlfaClassArray sc = new AlfaClassArray();
						refClass.GetAllChildren(sc);
						for( int k=0; k<sc.Count; k++ )
						{
							AlfaClass subClass = sc[k];
							if ( subClass.HasTable )
							{
								ItemInfo	anInfo	=	rightLane.FindByClassName( subClass.Name );
								if ( anInfo==null )
								{
									anInfo		=	CreateClassItem( subClass );
									rightLane.Add( anInfo );
								}
								RelInfo aRelInfo	=	anInfo.Relations.FindByPropName( prop.Name );
								if ( aRelInfo==null )
								{
									// The relation entry is described from aClass and its
									// property, not from the target class.
									aRelInfo	=	CreateRelItem( aClass, prop );
									anInfo.Relations.Add( aRelInfo );
								}
							}
						}
					}
				}
			}
			rightLane.Sort();
			return rightLane;
		}

		public LaneInfo CreateCentralLane(AlfaClass aClass) 
		{
			centralLane.Clear();
			ItemInfo anInfo =	CreateClassItem( aClass );
			centralLane.Add( anInfo );
			return centralLane;
		}

		public LaneInfo CreateLeftLane( AlfaClass aClass ) 
		{
			leftLane.Clear();

			// A class with no entry gets an empty left lane; each entry names a referencing class
			// and property, unknown classes are skipped, and a missing property still leaves that
			// class's item in place.
			ClassRelationInfoArray relInfos = (ClassRelationInfoArray)ms.FullRelationHash[aClass.Name];
			if ( relInfos == null )
				return leftLane;
			
			for ( int k=0; k<relInfos.Count; k++)
			{
				ClassRelationInfo relInfo;
				relInfo = relInfos[k];
				AlfaClass referenced;
				referenced	= ms.FindClassByName( relInfo.ClassName );
				if ( referenced==null )
					continue;
				ItemInfo	anInfo	=	leftLane.FindByClassName( referenced.Name );
				if ( anInfo==null )
				{
					anInfo		=	CreateClassItem( referenced );
					leftLane.Add( anInfo );
				}
				AlfaProperty	refProp	=	referenced.GetProperty( relInfo.PropName );
				if ( refProp!=null )
				{
					RelInfo aRelInfo	=	anInfo.Relations.FindByPropName( refProp.Name );
					if ( aRelInfo==null )
					{
						aRelInfo	=	CreateRelItem( referenced, refProp );
						anInfo.Relations.Add( aRelInfo );
					}
				}
			}
			leftLane.Sort();
			return leftLane;
		}

		private ItemInfo	CreateClassItem( AlfaClass aClass )
		{
			// In table view the item keeps ClassName for lookup but displays DBTableName.
			ItemInfo	anInfo	=	new ItemInfo( (string)aClass.Name ); 
			if (bTableView)
			{
				anInfo.Name	=	aClass.DBTableName; 
			}
			anInfo.Hint	=	CreateClassHint( aClass );
			SetDefaultValues( anInfo );
			return anInfo;
		}

		private RelInfo	CreateRelItem( AlfaClass aClass, AlfaProperty aProp )
		{
			RelInfo	anInfo	=	new RelInfo( (string)aProp.Name ); 
			if (bTableView)
			{
				anInfo.Name	=	aClass.DBFieldName( (AlfaProperty)aProp );
			}
			anInfo.Hint	=	CreatePropertyHint( aClass, aProp );
			SetDefaultValues( anInfo );
			anInfo.IsRefArray	=	aProp.Type == AlfaValueType.ReferenceArray;
			return anInfo;
		}

		/// <summary>
		/// For caption text Person after TranslateMM, model name PERS in table view and comment
		/// Staff, the hint becomes "Person(PERS)  :\r\nStaff"; the comment part is added only when
		/// the comment is not empty.
		/// </summary>
		private string CreateClassHint( AlfaClass aClass )
		{
			string anInfo	=	"";
			anInfo	+=	Tr.TranslateMM( aClass.Caption );
			if ( bTableView )
			{
				anInfo	=	anInfo + "(" + aClass.Name + ") ";
			}
			if ( aClass.Comment!="" )
			{
				anInfo	=	anInfo + " :\r\n" + aClass.Comment;
			}
			return anInfo;
		}
		private string CreatePropertyHint( AlfaClass aClass, AlfaProperty aProp )
		{
			string anInfo	=	"";
			// Same layout as the class hint, using the context's property caption and property
			// hint in place of the class caption and comment.
			anInfo	+=	ms.Context.GetPropertyCaption( aClass, aProp, true );
			if ( bTableView )
			{
				anInfo	=	anInfo + "(" + aProp.Name + ") ";
			}
			string aHint	=	ms.Context.GetPropertyHint( aClass, aProp, false );
			if ( aHint!="" )
			{
					anInfo	=	anInfo + " :\r\n" + aHint;
			}
			return anInfo;
		}
		#endregion
		#region Defaults
		/// <summary>
		/// Empty hooks that are called for every new item and every new relation entry.
		/// </summary>
		private void SetDefaultValues( ItemInfo anInfo )
		{
		}

		private void SetDefaultValues( RelInfo anInfo )
		{
		}
		#endregion
	}
}
