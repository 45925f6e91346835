/*
 * Typed ArrayList wrappers for diagram objects, user items and text boxes, plus a link enumerator.
 * The object and text-box arrays mostly forward one call (show/hide cascades, rectangle updates,
 * moves, link checks) to every element in list order. The Extract… methods take the key of element
 * 0, move every element sharing that key into a caller-supplied pool and return the key, so
 * repeated calls split the array into groups until it is empty. The enumerator records the list
 * count when it is built and refuses to work once that count changes.
 */
using System;
using System.Collections;

namespace QuanoLix
{
  	// <summary>Diagram strict strong typed array of objects</summary>
    public class AlfaDiagramObjectArray : ArrayList
    {
		public AlfaDiagramObjectArray() : base()
        {
     	}
		public AlfaDiagramObjectArray(int capacity) : base(capacity)
		{
		}

 		public AlfaDiagramObjectArray(AlfaDiagramObjectArray anArray) : base(anArray)
		{
		}
		
		/// <summary>
		/// Hides ArrayList's indexer with a typed one; reading an element that is not an
		/// AlfaDiagramObject throws InvalidCastException at the cast.
		/// </summary>
		public AlfaDiagramObject this[int index]
		{
			get
			{
				return (AlfaDiagramObject)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
		
		/// <summary>
		/// Appends every element in order and keeps duplicates; use Adjoin to skip elements already
		/// present.
		/// </summary>
		public void Add(AlfaDiagramObjectArray anArray)
		{
			for(int i=0; i<anArray.Count; i++)
			{
				AlfaDiagramObject obj = anArray[i];
				Add(obj);
			}
		}
		
		/// <summary>
		/// Adds the object only when IndexOfObject finds no match, so each call is a linear scan.
		/// </summary>
		public void Adjoin(AlfaDiagramObject anObj)
		{
			if( IndexOfObject(anObj) >= 0 )
				return;
			Add(anObj);
		}
		
		public void Adjoin(AlfaDiagramObjectArray anArray)
		{
			for(int i=0;i<anArray.Count;i++)
			{
				AlfaDiagramObject obj = anArray[i];
				Adjoin(obj);
			}
		}
		
		// Ищет индекс объема без приведения типов (по ссылке)
		public int IndexOfObject(AlfaDiagramObject anObj) 
		{
			for(int i=0; i < Count; i++)
			{
				if( this[i] == anObj )
					return i;
			}
			return -1;
		}
		
		/// <summary>
		/// Returns the first element whose ObjRef equals aRef, or null when none does.
		/// </summary>
		public AlfaDiagramObject FindByObjRef(AlfaReference aRef)
		{
			for(int i = 0;i < Count;i++)
			{
				if(this[i].ObjRef.Equals(aRef))
					return this[i];
			}
			return null;
		}
		
		/// <summary>
		/// Shallow copy: the new array holds the same element references, and its type is
		/// AlfaDiagramObjectArray rather than a plain ArrayList.
		/// </summary>
		public override object Clone()
		{
			AlfaDiagramObjectArray newArray = new AlfaDiagramObjectArray(this.Count);
			for(int i=0; i<Count; i++)
				newArray.Add(this[i]);

			return newArray;
		}
		
		public void Set(AlfaDiagramObjectArray anArray)
		{
			Clear();
			for(int i=0; i<anArray.Count; i++)
				Add(anArray[i]);
		}
		
		/// <summary>
		/// Returns the highest position in inArray of any element of this array, or -1 if none
		/// occurs there. Example: this {B, D} and inArray {A, B, C, D} give 3.
		/// </summary>
		public int FindMaxIndex(AlfaDiagramObjectArray inArray)
		{
			int maxInd = -1;
			for(int i=0;i<Count;i++)
			{
				int ind = inArray.IndexOf(this[i]);
				if(ind > maxInd) 
					maxInd = ind;
			}
			return maxInd;
		}
		
		/// <summary>
		/// Moves each element whose ObjectIndex is at or below index, in descending ObjectIndex
		/// order. Example: indices 5, 2, 8 with index 6 drop 8, then move 5, then 2.
		/// </summary>
		public void MoveToIndex(int index, bool bCreateCommand)
		{
			AlfaIntArray indexOnDiagramArray = new AlfaIntArray(Count);
			AlfaIntArray indexInArray        = new AlfaIntArray(Count);

			for(int i = 0; i < Count; i++)
			{
				indexOnDiagramArray.Add(this[i].ObjectIndex);
				indexInArray.Add(i);
			}
			// Nothing to move in an empty array.
			if(indexOnDiagramArray.Count == 0)
				return;
			
			// удаляем из списка объекты стоящие выше заданного			
			for(int i = indexOnDiagramArray.Count - 1; i >= 0; i--)
				if(indexOnDiagramArray[i] > index)
				{
					indexOnDiagramArray.RemoveAt(i);
					indexInArray.RemoveAt(i);
				}
			
			while(indexOnDiagramArray.Count > 0)
			{
				// Starts at -1, so entries with ObjectIndex of -1 or less are never picked; if
				// only those remain, the break ends the loop and they are not moved.
				int maxInd  = -1;
				int maxIndIndexOnDiagram = -1; // индекс объекта
				for(int i = 0; i < indexOnDiagramArray.Count; i++)
					if(indexOnDiagramArray[i] > maxInd)
					{
						maxInd = indexOnDiagramArray[i];
						maxIndIndexOnDiagram = i;
					}
				if(maxIndIndexOnDiagram == -1)
					break;

				// indexInArray maps the picked entry back to its position in this array. On equal
				// ObjectIndex values the strict > keeps the earlier entry.
				int theObj = indexInArray[maxIndIndexOnDiagram]; // исходный объект
				indexOnDiagramArray.RemoveAt(maxIndIndexOnDiagram);
				indexInArray.RemoveAt(maxIndIndexOnDiagram);
				
				this[theObj].MoveToIndex(index, bCreateCommand);
			}
		}
		
		public void ShowInternalCascade()
		{
			for(int i=0; i < Count; i++)
				this[i].ShowInternalCascade();
		}
		
		public void	HideInternalCascade()
		{
			for(int i=0; i < Count; i++)
				this[i].HideInternalCascade();
		}
		
		public void ShowByUserCascade()
		{
			for(int i=0; i < Count; i++)
				this[i].ShowByUserCascade();
		}
		
		public void HideByUserCascade()
		{
			for(int i=0; i < Count; i++)
				this[i].HideByUserCascade();
		}
		
		public void UpdateRectangles(AlfaDRectArray rects)
		{
			for(int i = 0;i < Count;i++)
			{
				this[i].UpdateRectangles(rects);
			}
		}

		/// <summary>
		/// Returns all group links of group objects belonging to group obj
		/// </summary>
		public void GetGroupLinks(AlfaDiagramObject groupObj, AlfaDiagramLinkArray links)
		{
			for(int i = 0;i < Count;i++)
			{
				this[i].GetGroupLinks(groupObj, links);
			}
		}

		/// <summary>
		/// Returns the ORed rectangle of all occupare rectangles
		/// </summary>
		public AlfaDRect OccupiedRectangle()
		{
			AlfaDRect occRect = AlfaDRect.Empty;
			for(int i = 0;i < Count;i++)
			{
				if(i == 0) 
				{
					occRect = this[i].OccupiedRectangle();
				}
				else 
				{
					occRect |= this[i].OccupiedRectangle();
				}
			}
			return occRect;
		}
		
		public void CheckLinks()
		{
			for(int i=0;i < Count;i++)
			{
				AlfaDiagramObject obj = this[i];
				// The group's links are checked before the object's own links, for each element.
				obj.Group.CheckLinks();
				obj.CheckLinks();
			}
		}
		
		public AlfaDiagramLinkArray GetLinks()
		{
			AlfaDiagramLinkArray links = new AlfaDiagramLinkArray(Count);
			for(int i = 0;i < Count;i++)
			{
				AlfaDiagramObject objBase = this[i];
				// Keeps only elements flagged IsLink, in array order.
				if(objBase.IsLink)
				{
					links.Add(objBase);
				}
			}
			return links;
		}
		
		public AlfaDiagramObjectArray GetNodes()
		{
			AlfaDiagramObjectArray nodes = new AlfaDiagramObjectArray(Count);
			for(int i = 0;i < Count;i++)
			{
				AlfaDiagramObject objBase = this[i];
				// The type test also accepts subclasses of AlfaDiagramNode.
				if(objBase is AlfaDiagramNode)
				{
					nodes.Add(objBase);
				}
			}
			return nodes;
		}

		/// <summary>
		/// Returns number of visible objects in array
		/// </summary>
		public int GetVisibleCount()
		{
			int count = 0;
			for(int i = 0;i < Count;i++)
			{
				if(this[i].Visible)
					count++;
			}
			return count;
		}

		/// <summary>
		///	Выбросить първый объект из массива. 
		///	Объекты с такиим же классом также заберутся в выделенный массив pool
		/// </summary>
		/// <returns>Class identifier</returns>
		public int ExtractObjectsByClass(AlfaDiagramObjectArray pool)
		{
			if(Count == 0)
				return 0;
			
			int classId = this[0].ObjRef.ClassId;
			
			pool.Clear();
			// Iterates backward so RemoveAt does not skip the element after each removed one.
			for(int i = Count-1;i >= 0;i--)
			{
				if(classId == this[i].ObjRef.ClassId)
				{
					pool.Add(this[i]);
					RemoveAt(i);
				}
			}
			return classId;
		}
		
		/// <summary>
		/// Returns string of object ids, delimetered by space
		/// </summary>
		public string GetUniqueIdOrder()
		{
			 System.Text.StringBuilder sb = new System.Text.StringBuilder();
			 for(int i = 0;i < Count;i++)
			 {
			 	AlfaDiagramObject obj = this[i];
			 	if(i > 0)
			 		sb.Append(" ");
			 	sb.Append(obj.UniqueIdStr);
			 }
			 return sb.ToString();
		}
    }
    
    
// <summary>Diagram strongly typed array of user items</summary>
	public class AlfaDiagramUserItemArray : ArrayList
    {
 		public AlfaDiagramUserItemArray() : base()
        {
     	}
		
   		public AlfaDiagramUserItemArray(int capacity) : base(capacity)
    	{
   		}

		 public AlfaDiagramUserItemArray(AlfaDiagramUserItemArray anArray) : base(anArray)
   		{

   		}
 		
        public AlfaDiagramUserItem this[int index]
		{
			get
			{
				return (AlfaDiagramUserItem)base[index];
			}
      		set
			{
				base[index] = value;
			}
		}
        
        public AlfaDiagramUserItem FindByObjRef(AlfaReference aRef)
        {
        	for(int i = 0;i < Count;i++)
        	{
        		if(this[i].ObjRef.Equals(aRef))
        			return this[i];
        	}
        	return null;
        }

		/// <returns>Class identifier</returns>
		public int ExtractObjectsByClass(AlfaDiagramUserItemArray pool)
		{
			if(Count == 0)
				return 0;
			
			int classId = this[0].ObjRef.ClassId;
			
			pool.Clear();
			for(int i = Count-1;i >= 0;i--)
			{
				if(classId == this[i].ObjRef.ClassId)
				{
					pool.Add(this[i]);
					RemoveAt(i);
				}
			}
			return classId;
		}

		/// <returns>Item source</returns>
		public string ExtractObjectsByItemSource(AlfaDiagramUserItemArray pool)
		{
			if(Count == 0)
				return "";
			
			string theSource = this[0].ItemSource;
			
			pool.Clear();
			for(int i = Count-1;i >= 0;i--)
			{
				if(theSource == this[i].ItemSource)
				{
					pool.Add(this[i]);
					RemoveAt(i);
				}
			}
			return theSource;
		}

		/// <returns>Item Stereotype</returns>
		public int ExtractObjectsByStereotype(AlfaDiagramUserItemArray pool)
		{
			if(Count == 0)
				return int.MinValue;
			
			int stereotype = this[0].Stereotype;
			
			pool.Clear();
			for(int i = Count-1;i >= 0;i--)
			{
				if(stereotype == this[i].Stereotype)
				{
					pool.Add(this[i]);
					RemoveAt(i);
				}
			}
			return stereotype;
		}
    }
    
 // <summary>Diagram strongly typed array of TorlafenDiagramTextBox objects</summary>
    public class AlfaDiagramTextBoxArray : ArrayList
    {
  		public AlfaDiagramTextBoxArray() : base()
        {
     	}

		public AlfaDiagramTextBoxArray(int capacity) : base(capacity)
		{
		}

        public AlfaDiagramTextBox this[int index]
		{
			get
			{
				return (AlfaDiagramTextBox)base[index];
			}
     		set
			{
				base[index] = value;
			}
		}
        
        /// <summary>
        /// Detaches each box from its owner before disposing it; the list is cleared only after the
        /// loop so the indexer stays valid during it.
        /// </summary>
        public void DisposeObjects()
        {
        	for(int i = 0;i < Count;i++)
        	{
        		AlfaDiagramTextBox obj = this[i];
        		obj.AttachedTo = null;
        		obj.Dispose();
        	}
        	// Отцепить все связанные с ним объекты
         	Clear();
        }
        
        /// <summary>
        /// Cascaded remove of all connected text boxes
        /// </summary>
        public void RemoveObjectsCascade()
        {
        	// Runs from last to first, and the array is cleared afterwards whatever RemoveCascade
        	// does.
        	for(int i = Count - 1;i >= 0;i--)
        	{
        		this[i].RemoveCascade();
        	}
        	Clear();
        }
        
		/// <summary>
		/// Unlike the object array, boxes are moved in list order with no sorting by ObjectIndex.
		/// </summary>
		public void MoveToIndex(int index, bool bCreateCommand)
		{
			for(int i = 0; i < Count; i++)
				this[i].MoveToIndex(index, bCreateCommand);
		}
        
        // Полный занимаемый прямоугольник
        public AlfaDRect FullOccupiedRectangle()
        {
        	AlfaDRect r = AlfaDRect.Empty;
        	for(int i = 0;i < Count;i++)
        	{
        		if(i == 0)
        			r = this[i].OccupiedRectangle();
        		else
        			r |= this[i].OccupiedRectangle();
        	}
        	return r;
       }
               
        public void UpdateRectangles(AlfaDRectArray rects)
        {
			for(int i = 0;i < Count;i++)
			{
				this[i].UpdateRectangles(rects);
			}
        }
        
        /// <summary>
        /// Every box gets the same variable by reference, so a change one box makes to offset is
        /// seen by the boxes after it.
        /// </summary>
        public void Shift(ref AlfaDSize offset)
        {
			for(int i = 0;i < Count;i++)
			{
				this[i].Shift(ref offset);
			}       	
        }

		/// <summary>
		/// Returns the first box with a matching Id, or null.
		/// </summary>
		public AlfaDiagramTextBox FindById(int id)
		{
			for(int i = 0;i < Count;i++)
			{
				AlfaDiagramTextBox s = this[i];
				if(s.Id == id)
					return s;
			}
			return null;
		}
        
        // С учетом всех зависимостей
		public void ShowInternalCascade()
		{
			for(int i=0; i < Count; i++)
				this[i].ShowInternalCascade();
		}
		
		public void HideInternalCascade()
		{
			for(int i=0; i < Count; i++)
				this[i].HideInternalCascade();
		}
		
		public void ShowByUserCascade()
		{
			for(int i=0; i < Count; i++)
				this[i].ShowByUserCascade();
		}
		
		public void HideByUserCascade()
		{
			for(int i = 0; i < Count; i++)
				this[i].HideByUserCascade();
		}
		
		public void Enable(bool bEnable)
		{
			for(int i = 0; i < Count; i++)
				this[i].Enabled = bEnable;
		}
    }
    
    /// <summary>
    /// Detects a change to the list only by its Count; replacing an element without changing the
    /// size goes unnoticed.
    /// </summary>
    public class AlfaDiagramLinkEnumeratorSimple : IAlfaDiagramLinkEnumerator, IEnumerator
    {
		AlfaDiagramLinkArray list;
		int listSize;
		int currentElement = -1;

		internal AlfaDiagramLinkEnumeratorSimple(AlfaDiagramLinkArray aList)
        {
            list	   = aList;
	        listSize   = list.Count;
		}

		/// <summary>
		/// Explicit IEnumerator.Current; it performs the same checks as the typed Current below.
		/// </summary>
		object IEnumerator.Current
        {
           	get
            {
            	if((listSize != list.Count))
	        		throw new InvalidOperationException();
	        	if(currentElement == -1)
	                throw new InvalidOperationException();
	            if(currentElement >= listSize)
	                throw new InvalidOperationException();
	            				
                return list[currentElement];
            }
        }

		public IAlfaDiagramLink Current
        {
           	get
            {
            	if((listSize != list.Count))
	        		throw new InvalidOperationException();
	            if(currentElement == -1)
	                throw new InvalidOperationException();
	            if(currentElement >= listSize)
	                throw new InvalidOperationException();

	        	return list[currentElement];
            }
        }
		
        /// <summary>
        /// Example with two links: -1→0 true, 0→1 true, 1→2 false; calling again after false throws
        /// instead of returning false.
        /// </summary>
        public bool MoveNext()
        {
            if((listSize != list.Count))
		        throw new InvalidOperationException();
			if(currentElement >= listSize)
            	throw new InvalidOperationException();

			currentElement++;
			return (currentElement < listSize);
       }

        public void Reset()
        {
            if((listSize != list.Count))
	        	throw new InvalidOperationException();
	        // Resets to the position before the first element, so MoveNext must be called before
	        // Current.
	        currentElement = -1;
        }
    }
}
