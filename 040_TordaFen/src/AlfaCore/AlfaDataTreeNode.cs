using System;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Узел дерева данных: значения отображаемых свойств экземпляра и дочерние узлы следующего уровня
	/// </summary>
	public class AlfaDataTreeNode : AlfaDataValueGetter
	{
		internal string className = "";
		internal string propertyName = "";
		internal AlfaReference reference = new AlfaReference();
		internal AlfaDataTree tree;
		internal AlfaDataTreeNode parent;
		internal AlfaDataTreeNodeArray nodes = new AlfaDataTreeNodeArray();
		internal object tag;
		internal int level;

		public AlfaDataTreeNode()
		{
		}

		public AlfaDataTreeNode( AlfaReference aRef )
		{
			reference = aRef;
		}

		/// <summary>
		/// Ссылка на экземпляр узла
		/// </summary>
		public AlfaReference Reference
		{
			get { return reference; }
		}

		public string ClassName
		{
			get { return className; }
			set { className = value; }
		}

		/// <summary>
		/// Имя свойства, по которому узел получен из родительского
		/// </summary>
		public string PropertyName
		{
			get { return propertyName; }
			set { propertyName = value; }
		}

		/// <summary>
		/// Уровень узла в дереве; корни имеют уровень 0
		/// </summary>
		public int Level
		{
			get { return level; }
			set { level = value; }
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public AlfaDataTree Tree
		{
			get { return tree; }
		}

		public AlfaDataTreeNode Parent
		{
			get { return parent; }
		}

		/// <summary>
		/// Дочерние узлы
		/// </summary>
		public AlfaDataTreeNodeArray Nodes
		{
			get { return nodes; }
		}

		/// <summary>
		/// Out-of-range indexes throw. An undefined value is returned as null.
		/// </summary>
		public AlfaValue this[ int index ]
		{
			get
			{
				if( values == null || index < 0 || index >= values.Count )
				{
					throw new IndexOutOfRangeException( Tr.Translate("The index out of range in AlfaDataTree") );
				}
				if( !values[index].Defined() )
				{
					return null;
				}
				return values[index];
			}
		}

		/// <summary>
		/// Value of the named column, or null when the node's class does not show it.
		/// </summary>
		public AlfaValue this[ string aName ]
		{
			get
			{
				int index = GetValueIndex( aName );
				if( index < 0 || index >= values.Count )
				{
					return null;
				}
				return values[index];
			}
		}

		public override int GetValueIndex( string aName )
		{
			if( tree == null )
			{
				return -1;
			}
			return tree.GetColIndex( this, aName );
		}

		/// <summary>
		/// Создает пустой дочерний узел
		/// </summary>
		public AlfaDataTreeNode CreateEmptyNode( AlfaReference aRef )
		{
			AlfaDataTreeNode node = new AlfaDataTreeNode( aRef );
			node.tree = tree;
			node.parent = this;
			node.level = level + 1;
			nodes.Add( node );
			return node;
		}

		/// <summary>
		/// True when the reference is this node's own or one of its ancestors', so following it
		/// would close a loop.
		/// </summary>
		public bool IsLoopReference( AlfaReference aRef )
		{
			for( AlfaDataTreeNode node = this; node != null; node = node.parent )
			{
				if( aRef.Equals( node.reference ) )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Формирует следующие уровни дерева по ссылочным свойствам aChildProps
		/// </summary>
		public void Execute( AlfaModelSource ms, AlfaInstance anInst, AlfaStrArray aChildProps )
		{
			for( int i = 0; i < aChildProps.Count; i++ )
			{
				AlfaValue aVal = ms.GetPathValue( anInst, aChildProps[i] );
				if( aVal == null || !aVal.Defined() )
				{
					continue;
				}
				AlfaInstRefArray refs = aVal.GetIReferences();
				ms.GetInstances( refs );
				for( int j = 0; j < refs.Count; j++ )
				{
					AlfaInstance inst = refs[j].Instance;
					// Instances already on the path to the root are skipped, so cyclic data ends.
					if( inst == null || IsLoopReference( inst.Reference ) )
					{
						continue;
					}
					AlfaDataTreeNode node = CreateEmptyNode( inst.Reference );
					node.className = inst.Class.Name;
					node.propertyName = aChildProps[i];
					AlfaDataNodeEntry e = tree == null ? null : tree.GetClassEntry( inst.Class.Name );
					if( e == null )
					{
						continue;
					}
					for( int k = 0; k < e.showProps.Count; k++ )
					{
						if( e.showProps[k] == "<ClassName>" )
						{
							node.Values.Add( new AlfaStrValue( inst.Class.Name ) );
						}
						else if( e.showProps[k] == "<ClassCaption>" )
						{
							node.Values.Add( new AlfaStrValue( inst.Class.Caption ) );
						}
						else
						{
							AlfaValue val = ms.GetPathValueEx( inst, e.showProps[k], e.valueTypes[k] );
							// An empty string keeps Values aligned with showProps.
							node.Values.Add( val != null ? val.GetCopy() : new AlfaStrValue() );
						}
					}
					node.Execute( ms, inst, e.childProps );
				}
			}
		}

		/// <summary>
		/// Добавляет в массив все узлы поддерева (без самого узла)
		/// </summary>
		public void GetAllChildren( AlfaDataTreeNodeArray anArray )
		{
			for( int i = 0; i < nodes.Count; i++ )
			{
				anArray.Add( nodes[i] );
				nodes[i].GetAllChildren( anArray );
			}
		}

		/// <summary>
		/// Добавляет в массив ссылки всех узлов поддерева (без самого узла)
		/// </summary>
		public void GetAllChildReferences( AlfaRefArray aRefs )
		{
			for( int i = 0; i < nodes.Count; i++ )
			{
				aRefs.Add( nodes[i].Reference );
				nodes[i].GetAllChildReferences( aRefs );
			}
		}

		/// <summary>
		/// Удаляет дочерние узлы заданного класса вместе с их поддеревьями
		/// </summary>
		public void RemoveNodeIfClass( int aClassId )
		{
			for( int i = nodes.Count-1; i >= 0; i-- )
			{
				if( nodes[i].Reference.ClassId == aClassId )
				{
					nodes.RemoveAt( i );
				}
				else
				{
					nodes[i].RemoveNodeIfClass( aClassId );
				}
			}
		}

		/// <summary>
		/// Удаляет дочерние узлы, класс которых не соответствует заданному, вместе с их поддеревьями
		/// </summary>
		public void RemoveNodeIfNotClass( int aClassId )
		{
			for( int i = nodes.Count-1; i >= 0; i-- )
			{
				if( nodes[i].Reference.ClassId != aClassId )
				{
					nodes.RemoveAt( i );
				}
				else
				{
					nodes[i].RemoveNodeIfNotClass( aClassId );
				}
			}
		}

		/// <summary>
		/// Добавляет в массив этот узел и узлы поддерева заданного класса
		/// </summary>
		public void GetAllNodesIfClassEqual( int aClassId, AlfaDataTreeNodeArray anArray )
		{
			if( reference.ClassId == aClassId )
			{
				anArray.Add( this );
			}
			for( int i = 0; i < nodes.Count; i++ )
			{
				nodes[i].GetAllNodesIfClassEqual( aClassId, anArray );
			}
		}

		/// <summary>
		/// Сортирует дочерние уровни по классам
		/// </summary>
		public void SortChildrenByClass()
		{
			nodes.SortByClass();
			for( int i = 0; i < nodes.Count; i++ )
			{
				nodes[i].SortChildrenByClass();
			}
		}

		/// <summary>
		/// Field order must match GetFromBuffer: class name, property name, level, reference,
		/// values, child count, children.
		/// </summary>
		internal void PutIntoBuffer( AlfaBuffer aBuffer )
		{
			aBuffer.Put( className );
			aBuffer.Put( propertyName );
			aBuffer.Put( level );
			reference.PutIntoBuffer( aBuffer );
			values.PutIntoBuffer( aBuffer );
			aBuffer.Put( nodes.Count );
			for( int i = 0; i < nodes.Count; i++ )
			{
				nodes[i].PutIntoBuffer( aBuffer );
			}
		}

		internal void GetFromBuffer( AlfaBuffer aBuffer )
		{
			className = aBuffer.GetString();
			propertyName = aBuffer.GetString();
			level = aBuffer.GetInt();
			reference.GetFromBuffer( aBuffer );
			values.GetFromBuffer( aBuffer );
			nodes.Clear();
			int count = aBuffer.GetInt();
			for( int i = 0; i < count; i++ )
			{
				AlfaDataTreeNode node = new AlfaDataTreeNode();
				node.tree = tree;
				node.parent = this;
				node.GetFromBuffer( aBuffer );
				nodes.Add( node );
			}
		}

		/// <summary>
		/// Defined values joined by spaces.
		/// </summary>
		public override string ToString()
		{
			string strImg = "";
			for( int i = 0; i < values.Count; i++ )
			{
				if( values[i].Defined() )
				{
					if( strImg.Length > 0 )
					{
						strImg += " ";
					}
					strImg += values[i].ToString();
				}
			}
			return strImg;
		}
		/// <summary>The node's defined values as text, joined by aSep (as AlfaDataNetNode.GetImage).</summary>
		public string GetImage(string aSep)
		{
			string strImg = "";
			int count = 0;
			for (int i = 0; i < values.Count; i++)
			{
				if (values[i] != null && values[i].Defined())
				{
					if (count > 0)
						strImg += aSep;
					strImg += values[i].ToString();
					count++;
				}
			}
			return strImg;
		}
	}
}
