/*
 * Describes one entry of an application menu tree: an operation, a name and display text, plus an
 * optional message, view, reference, source and target class, selector, tag and two flags. Every
 * one of these can be set freely, with no validation. Child items are built only through
 * CreateSubItem, which appends each one to this item's own list. Items hands out that same list,
 * so a menu is assembled top-down by calling CreateSubItem on each parent in turn.
 */
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
	public class AlfaAppMenuItem
	{
		private InstOperations operation;
		private object tag;
		private string targetClass = "";
		private string sourceClass = "";
		private string selector = "";
		private string name = "";
		private string text = "";
		private string message = "";
		/// <summary>
		/// Both flags start true, so a new item is enabled and marked for editing after creation
		/// until a caller clears them.
		/// </summary>
		private bool bEnabled = true;
		private bool bEditAfterCreate = true;
		private string view = "";
		private AlfaReference reference = AlfaReference.Empty;
		/// <summary>
		/// Untyped list of child AlfaAppMenuItem objects, kept in the order CreateSubItem added
		/// them; Items returns this same instance.
		/// </summary>
		private ArrayList items = new ArrayList();

		public AlfaAppMenuItem(InstOperations anOperation, string aName, string aText)
		{
			operation = anOperation;
			name = aName;
			text = aText;
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}
		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}

		public string View
		{
			get
			{
				return view;
			}
			set
			{
				view = value;
			}
		}

		public AlfaReference Reference
		{
			get
			{
				return reference;
			}
			set
			{
				reference = value;
			}
		}

		/// <summary>
		/// Returns the new child so the caller can set its remaining properties, which otherwise
		/// keep their field defaults.
		/// </summary>
		public AlfaAppMenuItem CreateSubItem(InstOperations anOperation, string aName, string aText)
		{
			AlfaAppMenuItem oSubItem = new AlfaAppMenuItem(anOperation, aName, aText);
			items.Add(oSubItem);
			return oSubItem;
		}

		public object Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return bEnabled;
			}
			set
			{
				bEnabled = value;
			}
		}

		public InstOperations Operation
		{
			get
			{
				return operation;
			}
			set
			{
				operation = value;
			}
		}

		public string SourceClass
		{
			get
			{
				return sourceClass;
			}
			set
			{
				sourceClass = value;
			}
		}

		public string TargetClass
		{
			get
			{
				return targetClass;
			}
			set
			{
				targetClass = value;
			}
		}

		public string Selector
		{
			get
			{
				return selector;
			}
			set
			{
				selector = value;
			}
		}

		public ArrayList Items
		{
			get
			{
				return items;
			}
		}
		public bool EditAfterCreate
		{
			get
			{
				return bEditAfterCreate;
			}
			set
			{
				bEditAfterCreate = value;
			}
		}
	}
}
