/*
 * Base class for property-grid descriptors that read and write a member of an owner's base object
 * through reflected getter and setter methods. It holds the state that subclasses fill in:
 * identity, localized texts, the stored value in data, enable, edit and visibility flags, and a
 * parent link for nested entries. GetValue reads through the getter and lets the owner substitute
 * a display value. The grid-facing SetValue does nothing here, and SetValueInternal is the direct
 * write path.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using QuanoLix;

using AlfaCore;

namespace PrideRen
{
	public abstract class AlfaObjPropDescriptor : PropertyDescriptor
	{
		protected AlfaObjPropDescriptor parent = null;
		/// <summary>
		/// Name of another member of the same owner, resolved by GetMasterProperty.
		/// </summary>
		protected string masterProp = null;
		protected IAlfaObjDescriptor owner;
		protected string id = "";
		protected string category = "";
		public string CategoryNative = "";
		protected string name = "";
		protected string displayName = "";
		protected string comments = "";
		/// <summary>
		/// Stored member value; PropertyType is taken from its runtime type, so it must be non-null
		/// whenever PropertyType is read.
		/// </summary>
		protected object data;
		protected MethodInfo getter;
		protected MethodInfo setter;
		protected bool bEnabled = true;
		protected bool bEditable = true;
		protected bool bVisible = true;
		public bool IsEditable_CanChange = true;
		protected AlfaCharacterCasing charCasing = AlfaCharacterCasing.Normal;
		protected bool bPassword = false;
		protected bool bExpanded;
		/// <summary>
		/// Declared member type; bool? gets special handling for null values.
		/// </summary>
		public Type MemberType = null;

		public AlfaObjPropDescriptor(IAlfaObjDescriptor anOwner, string anId, string aName, Type aMemberType = null)
			: base(aName, null)
		{
			Owner = anOwner;

			id = anId;
			name = aName;
			MemberType = aMemberType;
		}

		public AlfaObjPropDescriptor Parent
		{
			get
			{
				return this.parent;
			}

			set
			{
				this.parent = value;
			}
		}

		public string MasterProperty
		{
			get
			{
				return this.masterProp;
			}

			set
			{
				this.masterProp = value;
			}
		}

		/// <summary>
		/// Returns null when no master property name is set or the name is only whitespace;
		/// otherwise returns the owner's lookup result.
		/// </summary>
		public AlfaObjPropDescriptor GetMasterProperty()
		{
			if (!string.IsNullOrWhiteSpace(this.masterProp))
			{
				return this.owner.FindMember(this.masterProp);
			}

			return null;
		}

		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public string ProgName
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

		public MethodInfo Getter
		{
			get
			{
				return getter;
			}
		}

		public MethodInfo Setter
		{
			get
			{
				return setter;
			}
		}

		public bool Visible
		{
			get
			{
				return bVisible;
			}
			set
			{
				bVisible = value;
			}
		}

		public virtual object Data
		{
			get
			{
				return data;
			}
		}

		public override string Category
		{
			get
			{
				return category;
			}
		}

		public override string DisplayName
		{
			get
			{
				// An empty display name falls back to the programmatic name.
				if (displayName != "")
				{
					return displayName;
				}
				else
				{
					return name;
				}
			}
		}

		public override string Description
		{
			get
			{
				return comments;
			}
		}

		public void ChangeDescription(string aComment)
		{
			this.comments = aComment;
		}

		public IAlfaObjDescriptor Owner
		{
			get
			{
				return owner;
			}
			set
			{
				owner = value;
			}
		}

		public override Type PropertyType
		{
			get
			{
				return data.GetType();
			}
		}

		public bool IsExpanded
		{
			get
			{
				return bExpanded;
			}

			set
			{
				bExpanded = value;
			}
		}

		public override string ToString()
		{
			return name;
		}

		public override bool CanResetValue(object anObj)
		{
			return false;
		}

		public override object GetValue(object anObj)
		{
			// A nested object descriptor is returned as it is, without calling the getter.
			if (this.data is AlfaObjDescriptor)
			{
				return this.data;
			}

			if (getter != null)
			{
				object val = getter.Invoke(owner.BaseObject, null);

				if (val == null)
				{
					// A null from the getter is an error, except for bool? members, where null
					// means no value.
					if (this.MemberType != typeof(bool?))
					{
						throw new PrideRenException(Tr.Translate("Getter function returns <null> to grid item: ") + Name);
					}
				}

				object res;
				// The owner may replace the raw value with a display value; if it does not, the
				// raw value is returned.
				if (owner.GetDisplayMemberValue(this, val, out res))
				{
					return res;
				}

				return val;
			}
			else
			{
				throw new PrideRenException(Tr.Translate("Getter function <") + Name + Tr.Translate("> has not been found."));
			}
		}

		public override void ResetValue(object anObj)
		{
		}

		/// <summary>
		/// Does nothing in the base class; subclasses send grid edits through the owner.
		/// </summary>
		public override void SetValue(object anObj, object aVal)
		{
		}

		/// <summary>
		/// Writes the value straight through the reflected setter, with no validation or change
		/// event; throws when no setter was bound.
		/// </summary>
		public virtual void SetValueInternal(object aVal)
		{
			if (setter != null)
			{
				object[] param = new object[1];
				param[0] = aVal;
				setter.Invoke(owner.BaseObject, param);
				return;
			}
			else
			{
				throw new PrideRenException(Tr.Translate("Setter function <") + Name + Tr.Translate("> has not been found."));
			}
		}

		public override Type ComponentType
		{
			get
			{
				return owner.GetType();
			}
		}

		public override bool IsReadOnly
		{
			get
			{
				return !bEnabled;
			}
		}

		public bool IsEnabled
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

		public virtual bool IsEditable
		{
			get
			{
				return bEditable;
			}

			set
			{
				bEditable = value;
			}
		}

		public AlfaCharacterCasing CharCasing
		{
			get
			{
				return charCasing;
			}

			set
			{
				charCasing = value;
			}
		}

		public bool IsPassword
		{
			get
			{
				return bPassword;
			}

			set
			{
				bPassword = value;
			}
		}

		public override bool ShouldSerializeValue(object anObj)
		{
			// Always false, so values are never reported as needing serialization.
			return false;
		}

		/// <summary>
		/// Follows Parent links up to the top entry, and returns this when there is no parent.
		/// </summary>
		public AlfaObjPropDescriptor GetFirstParent()
		{
			AlfaObjPropDescriptor res = this;

			while (res.Parent != null)
			{
				res = res.Parent!;
			}

			return res;
		}
	}
}
