using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Дерево данных модели. Используется для получения данных из нескольких классов, связанных отношениями 
	/// </summary>
	public class AlfaDataTree
	{
		/// <summary>
		/// Top-level nodes; each node holds its own children, so the whole tree hangs off this
		/// list.
		/// </summary>
		internal AlfaDataTreeNodeArray roots = new AlfaDataTreeNodeArray();
		/// <summary>
		/// Per-class display formats (AlfaDataNodeEntry). Searched in insertion order, so the first
		/// entry added for a class name wins.
		/// </summary>
		ArrayList entries = new ArrayList();
		internal AlfaModelSource ms;
		AlfaRefArray rootRefs = new AlfaRefArray();
		bool bIgnoreRights;

		/// <summary>
		/// конструктор
		/// </summary>
		public AlfaDataTree()
		{
		}

		public AlfaModelSource ModelSource
		{
			get { return ms; }
			set { ms = value; }
		}

		/// <summary>
		/// Устанавливает, будут ли учитываться права доступа к данным
		/// </summary>
		public bool IgnoreRights
		{
			get { return bIgnoreRights; }
			set { bIgnoreRights = value; }
		}

		public int Count
		{
			get { return roots.Count; }
		}

		/// <summary>
		/// Корневые элементы дерева
		/// </summary>
		public AlfaDataTreeNodeArray Roots
		{
			get { return roots; }
		}
		
		public AlfaRefArray RootReferences
		{
			get { return rootRefs; }
			set { rootRefs = value; }
		}

		/// <summary>
		/// Возвращает корневой элемент дерева по индексу
		/// </summary>
		public AlfaDataTreeNode this[ int index ]
		{
			get
			{
				if( index < 0 || index >= roots.Count )
				{
					throw new IndexOutOfRangeException( Tr.Translate("The index out of range in AlfaDataTree") );
				}
				return roots[index];
			}
		}

		/// <summary>
		/// Очищает дерево 
		/// </summary>
		public void Clear()
		{
			entries.Clear();
			roots.Clear();
		}

		/// <summary>
		/// Добавляет класс в формат дерева 
		/// </summary>
		/// <param name="aClassName">имя класса</param>
		/// <param name="aChildProps">свойства ссылки на связанный класс</param>
		/// <param name="aShowProps">свойства для отображения</param>
		public void AddClassEntry( string aClassName, string aChildProps, string aShowProps )
		{
			//любой класс может нести информацию о классе и списку его полей для отображения
			AlfaDataNodeEntry e = new AlfaDataNodeEntry( aClassName, aChildProps, aShowProps );
			entries.Add(e);
		}

		/// <summary>
		/// Возвращает формат дерева для класса 
		/// </summary>
		public AlfaDataNodeEntry GetClassEntry( string aClassName )
		{
			//ищем настройки класса
			for( int i = 0; i < entries.Count; i++ )
			{
				// Exact class-name match is checked before any parent lookup, so an explicit entry
				// for a subclass overrides its parent's.
				AlfaDataNodeEntry e = (AlfaDataNodeEntry)entries[i];
				if( e.className == aClassName )
				{
					return e;
				}
			}
			//настроек нет, значит ищем форматы отображения свойств для дочерних классов
			AlfaClass cls = ms.FindClassByName( aClassName );
			if( cls != null )
			{
				AlfaClassArray parents = new AlfaClassArray();
				cls.GetAllParents( parents );
				// Starts at 1 because GetAllParents puts the class itself first, and that case was
				// already checked against the entries above.
				for( int i = 1; i < parents.Count; i++  )//i = 1 чтобы не проверять сам класс
				{
					for( int j = 0; j < entries.Count; j++ )
					{
						AlfaDataNodeEntry e = (AlfaDataNodeEntry)entries[j];
						if( e.className == parents[i].Name )
						{
							// The parent's entry is copied and cached under this class, so the
							// next lookup for the same class is answered by the first loop. Each
							// distinct subclass adds one entry for good.
							AlfaDataNodeEntry e2 = new AlfaDataNodeEntry( e );
							e2.className = aClassName;
							entries.Add( e2 );
							return e2;
						}
					}
				}
			}
			// Null means the class has no format of its own or through a parent. Callers then
			// leave the node without values or children.
			return null;
		}

		/// <summary>
		/// Создает пустой корневой узел дерева 
		/// </summary>
		/// <param name="aRef">ссылка</param>
		public AlfaDataTreeNode CreateEmptyNode( AlfaReference aRef )
		{
			AlfaDataTreeNode node = new AlfaDataTreeNode( aRef );
			node.tree = this;
			roots.Add( node );
			return node;
		}

		/// <summary>
		/// Создает пустой корневой узел дерева 
		/// </summary>
		public AlfaDataTreeNode CreateEmptyNode()
		{
			AlfaDataTreeNode node = new AlfaDataTreeNode();
			node.tree = this;
			roots.Add( node );
			return node;
		}


		/// <summary>
		/// Создает, заполняя свойства согласно заданному формату, корневой узел на основе экземпляра с заданной ссылкой.
		/// Использовать эту функцию можно только при тех же самых значениях полей в ссылке!
		/// </summary>
		public AlfaDataTreeNode CreateNode( AlfaReference aRef )
		{
			// Value types are resolved against the current model before values are read, because
			// the showProps/valueTypes indexes are paired by position below.
			for( int i = 0; i < entries.Count; i++ )
			{
				((AlfaDataNodeEntry)entries[i]).GetValueTypes( ms );
			}
			AlfaInstance inst = ms.GetInstance( aRef );
			if( inst == null )
			{
				return null;
			}
			// The node is built from the instance's own reference rather than aRef, and it is
			// added to the roots even if no format is found.
			AlfaDataTreeNode node = new AlfaDataTreeNode( inst.Reference );
			node.tree = this;
			node.className = inst.Class.Name;
			roots.Add( node );
			//ищем класс
			AlfaDataNodeEntry e = GetClassEntry( inst.Class.Name );
			if( e != null )
			{
				//формируем отображаемые свойства
				for( int i = 0; i < e.showProps.Count; i++ )
				{
					// "<ClassName>" and "<ClassCaption>" are pseudo-properties taken from the
					// class, not property paths.
					if( e.showProps[i] == "<ClassName>" )
					{
						node.Values.Add( new AlfaStrValue( inst.Class.Name ) );
					}
					else if( e.showProps[i] == "<ClassCaption>" )
					{
						node.Values.Add( new AlfaStrValue( inst.Class.Caption ) );
					}
					else
					{
						AlfaValue val = ms.GetPathValueEx( inst, e.showProps[i], e.valueTypes[i] );
						if( val != null )
						{
							node.Values.Add( val.GetCopy() );
						}
						else
						{
							// An empty string value is added when the path yields nothing. This
							// keeps Values aligned with showProps, so column indexes stay valid.
							node.Values.Add( new AlfaStrValue() );
						}
					}
				}
			}
			return node;
		}

		/// <summary>
		/// Формирует дерево 
		/// </summary>
		public void Execute( AlfaModelSource aMS, AlfaRefArray refs )
		{
			// The model source passed in replaces any set earlier and is kept for later lookups by
			// class name.
			ms = aMS;
			for( int i = 0; i < entries.Count; i++ )
			{
				((AlfaDataNodeEntry)entries[i]).GetValueTypes( ms );
			}
			AlfaInstRefArray irefs = new AlfaInstRefArray(refs);
			// All instances are fetched in one batch. References that cannot be resolved leave
			// Instance null and are skipped.
			ms.GetInstances( irefs );
			for( int i = 0; i < irefs.Count; i++ )
			{
				AlfaInstance inst = irefs[i].Instance;
				//формируем корень дерева
				if( inst != null )
				{
					AlfaDataTreeNode node = new AlfaDataTreeNode( inst.Reference );
					node.tree = this;
					node.className = inst.Class.Name;
					roots.Add( node );
					//ищем класс
					AlfaDataNodeEntry e = GetClassEntry( inst.Class.Name );
					if( e != null )
					{
						//формируем отображаемые свойства
						for( int j = 0; j < e.showProps.Count; j++ )
						{
							if( e.showProps[j] == "<ClassName>" )
							{
								node.Values.Add( new AlfaStrValue( inst.Class.Name ) );
							}
							else if( e.showProps[j] == "<ClassCaption>" )
							{
								node.Values.Add( new AlfaStrValue( inst.Class.Caption ) );
							}
							else
							{
								AlfaValue val = ms.GetPathValueEx( inst, e.showProps[j], e.valueTypes[j] );
								if( val != null )
								{
									node.Values.Add( val.GetCopy() );
								}
								else
								{
									node.Values.Add( new AlfaStrValue() );
								}
							}
						}
						//получаем следующие уровни
						node.Execute( ms, inst, e.childProps );
					}
				}
			}
		}

		/// <summary>
		/// Возвращает все узлы дерева в виде массива 
		/// </summary>
		public AlfaDataTreeNodeArray GetAllNodes()
		{
			AlfaDataTreeNodeArray arr = new AlfaDataTreeNodeArray();
			for( int i = 0; i < roots.Count; i++ )
			{
				arr.Add( roots[i] );
				roots[i].GetAllChildren(arr);
			}
			return arr;
		}

		/// <summary>
		/// Удаляет все узлы как дочерние, так корневые, если их класс соответствует заданному 
		/// </summary>
		public void RemoveNodeIfClass( int aClassId )
		{
			// Iterates backwards so RemoveAt does not shift the indexes still to be visited. A
			// removed root takes its whole subtree with it.
			for( int i = roots.Count-1; i >= 0; i-- )
			{
				if( roots[i].Reference.ClassId == aClassId )
				{
					roots.RemoveAt(i);
				}
				else
				{
					roots[i].RemoveNodeIfClass( aClassId );
				}
			}
		}

		/// <summary>
		/// Удаляет все узлы как дочерние, так корневые, если их класс не соответствует заданному 
		/// </summary>
		public void RemoveNodeIfNotClass( int aClassId )
		{
			for( int i = roots.Count-1; i >= 0; i-- )
			{
				// Roots of other classes are dropped with all their descendants, even descendants
				// that match, so matches are found only along matching paths.
				if( roots[i].Reference.ClassId != aClassId )
				{
					roots.RemoveAt(i);
				}
				else
				{
					roots[i].RemoveNodeIfNotClass( aClassId );
				}
			}
		}

		/// <summary>
		/// Возвращает отдельный массив всех узлов дерева, класс которых соответствует заданному
		/// </summary>
		public AlfaDataTreeNodeArray GetAllNodesIfClassEqual( string aClassName )
		{
			// 0 is used when the name is unknown; the id overload returns an empty array for any
			// id <= 0.
			int classId = 0;
			AlfaClass cls = ms.FindClassByName( aClassName );
			if( cls != null )
			{
				classId = cls.Id;
			}
			return GetAllNodesIfClassEqual( classId );
		}

		/// <summary>
		/// Возвращает отдельный массив всех узлов дерева, класс которых соответствует заданному
		/// </summary>
		public AlfaDataTreeNodeArray GetAllNodesIfClassEqual( int aClassId )
		{
			AlfaDataTreeNodeArray nodes = new AlfaDataTreeNodeArray();
			if( aClassId <= 0 )
			{
				return nodes;
			}
			for( int i = 0; i < roots.Count; i++ )
			{
				roots[i].GetAllNodesIfClassEqual( aClassId, nodes );
			}
			return nodes;
		}

		/// <summary>
		/// Возвращает отдельный массив всех узлов дерева, класс которых НЕ соответствует заданному
		/// </summary>
		public AlfaDataTreeNodeArray GetAllNodesIfClassNotEqual( string aClassName )
		{
			int classId = 0;
			AlfaClass cls = ms.FindClassByName( aClassName );
			if( cls != null )
			{
				classId = cls.Id;
			}
			return GetAllNodesIfClassNotEqual( classId );
		}

		/// <summary>
		/// Возвращает отдельный массив всех узлов дерева, класс которых НЕ соответствует заданному
		/// </summary>
		public AlfaDataTreeNodeArray GetAllNodesIfClassNotEqual( int aClassId )
		{
			AlfaDataTreeNodeArray nodes = new AlfaDataTreeNodeArray();
			if( aClassId <= 0 )
			{
				return nodes;
			}
			AlfaDataTreeNodeArray all = GetAllNodes();
			for( int i = 0; i < all.Count; i++ )
			{
				if( all[i].Reference.ClassId != aClassId )
				{
					nodes.Add( all[i] );
				}
			}
			return nodes;
		}

		/// <summary>
		/// Запись в буфер 
		/// </summary>
		public void PutIntoBuffer( AlfaBuffer aBuffer )
		{
			// The field order here must match GetFromBuffer exactly: flag, entry count, entries,
			// root count, roots.
			aBuffer.Put( bIgnoreRights );
			int count = entries.Count;
			aBuffer.Put( count );
			for( int i = 0; i < count; i++ )
			{	
				((AlfaDataNodeEntry)entries[i]).PutIntoBuffer( aBuffer );
			}
			count = roots.Count;
			aBuffer.Put( count );
			for( int i = 0; i < count; i++ )
			{	
				roots[i].PutIntoBuffer( aBuffer );
			}
		}

		/// <summary>
		/// Чтение из буфера 
		/// </summary>
		public void GetFromBuffer( AlfaBuffer aBuffer )
		{
			bIgnoreRights = aBuffer.GetBoolean();
			// Clear is called after the flag is read, so the flag survives. Entries and roots are
			// then fully replaced. rootRefs is neither written nor read.
			Clear();
			int count = aBuffer.GetInt();
			for( int i = 0; i < count; i++ )
			{
				AlfaDataNodeEntry e = new AlfaDataNodeEntry();
				e.GetFromBuffer( aBuffer );
				// Needs ms to be set already, because value types are resolved against the model
				// when the entry is loaded.
				e.GetValueTypes( ms );
				entries.Add( e );
			}
			count = aBuffer.GetInt();
			for( int i = 0; i < count; i++ )
			{
				AlfaDataTreeNode n = new AlfaDataTreeNode();
				n.tree = this;
				n.GetFromBuffer( aBuffer );
				roots.Add( n );
			}
		}

		/// <summary>
		/// Сортировка корневых и зависимых уровней, по классам 
		/// </summary>
		public void SortByClass()
		{
			roots.SortByClass();
			for( int i = 0; i < roots.Count; i++ )
			{
				roots[i].SortChildrenByClass();
			}
		}

		/// <summary>
		/// Возвращает ссылки на инстанции корневых уровней
		/// </summary>
		public AlfaRefArray GetRootReferences()
		{
			AlfaRefArray arr = new AlfaRefArray();
			for( int i = 0; i < roots.Count; i++ )
			{
				arr.Add( roots[i].Reference );
			}
			return arr;
		}

		/// <summary>
		/// Возвращает индекс колонки 
		/// </summary>
		public int GetColIndex( AlfaDataTreeNode aNode, string aColName )
		{
			AlfaDataNodeEntry entry = GetClassEntry( aNode.className );
			if( entry != null )
			{
				// Returns -1 both when the class has no format and when the column is not among
				// its display properties.
				return entry.ShowProperties.IndexOf( aColName );
			}
			return -1;
		}

		/// <summary>
		/// Формирует список ссылок на все элементы дерева
		/// </summary>
		public AlfaRefArray GetNodeReferences()
		{
			AlfaDataTreeNodeArray nodes = this.GetAllNodes();
			AlfaRefArray arr = new AlfaRefArray();
			for( int i = 0; i < nodes.Count; i++ )
			{
				arr.Add( nodes[i].Reference );
			}
			return arr;
		}
	}
}
