using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QuanoLix
{
	/// <summary>Описание коллекции контролов/типизированный список</summary>
	public class AlfaControlDefArray : List<AlfaControlDef>, IEnumerable<AlfaControlDef>, System.Collections.IEnumerable
	{
		#region CTORs

		/// <summary>Описание коллекции контролов/типизированный список</summary>
		public AlfaControlDefArray()
			: base(4) { }
		/// <summary>Описание коллекции контролов/типизированный список</summary>
		/// <param name="aSize">Емкость массива</param>
		public AlfaControlDefArray(int aSize)
			: base(aSize) { }

		#endregion //CTORs

		#region MEMBERS
		/// <summary>Установить содержимое этого массива идентичным содержимому другого массива</summary>
		/// <param name="anArray">Другой массив</param>
		public void Set(AlfaControlDefArray anArray)
		{
			// Each item is deep-copied through TorlafenControlDef.Set, so later edits to this
			// array never touch the source items.
			Clear();
			for (int i = 0; i < anArray.Count; i++)
			{
				AlfaControlDef newDef = new AlfaControlDef();
				newDef.Set(anArray[i]);
				Add(newDef);
			}
		}
		/// <summary>Найти дескриптор контрола со специфическим именем</summary>
		/// <param name="aName">Искомое имя контрола</param>
		/// <returns>Контрол с найденным именем</returns>
		public AlfaControlDef FindByName(string aName)
		{
			for (int i = 0; i < this.Count; i++)
			{
				// The name match ignores case, unlike Contains below, which compares names
				// exactly.
				if (this[i].Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
					return this[i];
			}
			return null;
		}
		/// <summary>Получить список имен всех контролов</summary>
		/// <returns>Список имен контролов</returns>
		public AlfaStrArray GetControlNames()
		{
			AlfaStrArray arr = new AlfaStrArray();
			for (int i = 0; i < this.Count; i++)
				arr.Add(this[i].Name);
			return arr;
		}
		/// <summary>Получить расположение самого левого верхнего контрола. Если нет контролов, то (-1,-1) </summary>
		/// <returns>Позиция самого левого верхнего контрола</returns>
		public Point GetMinPosition()
		{
			// -1 marks "not yet set"; with no controls the result stays (-1,-1). A control whose
			// Left or Top is itself -1 is read as unset, so the next one replaces it.
			int xmin = -1;
			int ymin = -1;
			for (int i = 0; i < this.Count; i++)
			{
				if (xmin == -1)
					xmin = this[i].Left;
				else
					xmin = Math.Min(xmin, this[i].Left);
				if (ymin == -1)
					ymin = this[i].Top;
				else
					ymin = Math.Min(ymin, this[i].Top);
			}
			return new Point(xmin, ymin);
		}
		/// <summary>Сместить все объекты в массиве на указанную величину</summary>
		/// <param name="x">Смещение по X</param>
		/// <param name="y">Смещение по Y</param>
		public void Offset(int x, int y)
		{
			for (int i = 0; i < this.Count; i++)
			{
				this[i].Left += x;
				this[i].Top += y;
			}
		}
		/// <summary>Присоединить контрол в этому, если его тут еще нет</summary>
		/// <param name="aCtrl">Контрол</param>
		public void Adjoin(AlfaControlDef aCtrl)
		{
			// The match goes through IndexOfObject, not Equals on the name, so two different defs
			// that share a name can both be added.
			if (this.IndexOfObject(aCtrl) == -1)
				this.Add(aCtrl);
		}
		/// <summary>Удалить все контролы кроме первого, если они существуют</summary>
		public void RemoveAllButFirst()
		{
			if (this.Count == 0)
				return;
			// The first item is kept before Clear so that the same instance, not a copy, stays in
			// the list.
			AlfaControlDef ctrl = this[0];
			this.Clear();
			this.Add(ctrl);
		}
		/// <summary>Сортировать контролы в данном массиве и все контролы, которые он содержит</summary>
		public void SortRecursive()
		{
			// Children are sorted first, then this level, using the default comparer of
			// TorlafenControlDef.
			for (int i = 0; i < this.Count; i++)
				this[i].SortChildControls();
			this.Sort();
		}

		public bool Contains(string aName)
		{
			return this.Where(c => c.Name == aName).Any();
		}

		public void SortByTablePosition()
		{
			// Orders by RowIndex, then ColIndex; List.Sort is not stable, so items in the same
			// cell may come out in any order.
			Sort((ctrl_1, ctrl_2) =>
			{
				if (ctrl_1.RowIndex < ctrl_2.RowIndex)
					return -1;
				else if (ctrl_1.RowIndex == ctrl_2.RowIndex)
				{
					if (ctrl_1.ColIndex < ctrl_2.ColIndex)
						return -1;
					else if (ctrl_1.ColIndex == ctrl_2.ColIndex)
						return 0;
					else
						return 1;
				}
				else
					return 1;
			});
		}

		/// <summary>
		/// The explicit interface enumerator yields the same items in the same order as the list's
		/// own enumerator.
		/// </summary>
		System.Collections.Generic.IEnumerator<AlfaControlDef> System.Collections.Generic.IEnumerable<AlfaControlDef>.GetEnumerator()
		{
			foreach (var control in this)
				yield return control;
		}

		public bool TryRemoveControlDef(AlfaControlDef ctrlDef)
		{
			bool ret = false;
			// Looks at this level first; only if the item is missing here does it search
			// depth-first through each child's Controls, stopping at the first removal.
			int index = this.IndexOf(ctrlDef);
			if (index >= 0)
			{
				this.RemoveAt(index);
				ret = true;
			}
			else
			{
				foreach (var control in this)
				{
					if (control.Controls.TryRemoveControlDef(ctrlDef))
					{
						ret = true;
						break;
					}
				}
			}
			return ret;
		}
		#endregion //MEMBERS
	}
}
