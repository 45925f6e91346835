/*
 * Describes one method slot of a descriptor's base object for a property grid. The slot's value is
 * the name of the AlfaMethod, in the object's method array, whose type is the attribute's
 * MethodType. SetValue asks the owner to change it, and SetValueInternal rewrites the array by
 * replacing the entry of that type.
 */
using System;
using System.Reflection;
using System.ComponentModel;
namespace PrideRen
{
	using System;
	using System.Reflection;
	using System.ComponentModel;
	using QuanoLix;
	using AlfaCore;

	public class AlfaMethodDescriptor : AlfaObjPropDescriptor
	{
		private MethodInfo template;
		private AlfaDMethodAttribute attribute;

		public AlfaMethodDescriptor(AlfaObjDescriptor anOwner, string anId, string aCat, MethodInfo aMethodTemplate, string aMethodName)
			: base(anOwner, anId, aMethodTemplate.Name)
		{
			category = aCat;
			template = aMethodTemplate;

			// Setting ProgName overwrites name, so the name and the DisplayName fallback become
			// the method type rather than the template method's name.
			attribute = AlfaPropGridCodeManager.GetMethodAttribute(template);
			this.ProgName = attribute.MethodType;

			PropertyInfo prop = Owner.BaseObject.GetType().GetProperty(attribute.Getter);

			if (prop != null)
			{
				getter = prop.GetGetMethod();
				setter = prop.GetSetMethod();
			}

			// Stores a string, so PropertyType reports string.
			data = aMethodTemplate.Name;
		}

		public AlfaDMethodAttribute MethodAttribute
		{
			get
			{
				return attribute;
			}
			set
			{
				attribute = value;
			}
		}

		public MethodInfo MethodTemplate
		{
			get
			{
				return template;
			}
			set
			{
				template = value;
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
				// Read-only when the descriptor is disabled or when the attribute marks the method
				// read-only.
				if (!this.bEnabled)
				{
					return true;
				}

				return attribute.IsReadOnly;
			}
		}

		/// <summary>
		/// False when read-only; otherwise the attribute's IsEditable, or the base flag when no
		/// attribute is set.
		/// </summary>
		public bool IsNameChangeable
		{
			get
			{
				if (this.IsReadOnly)
				{
					return false;
				}

				if (this.attribute == null)
				{
					return base.IsEditable;
				}

				return attribute.IsEditable;
			}
		}

		public override Type PropertyType
		{
			get
			{
				return data.GetType();
			}
		}

		/// <summary>
		/// Returns the name of the method of this type from the array the getter returns. It
		/// returns an empty string when there is no getter, when the getter returns something other
		/// than an AlfaMethodArray, or when no method of that type exists.
		/// </summary>
		public override object GetValue(object anObj)
		{
			if (getter != null)
			{
				object methods = getter.Invoke(owner.BaseObject, null);

				if (!(methods is AlfaMethodArray))
				{
					return "";
				}

				AlfaMethodArray meths = (AlfaMethodArray)methods;
				AlfaMethod meth = meths.FindByType(attribute.MethodType);

				if (meth != null)
				{
					return meth.Name;
				}
			}

			return "";
		}

		public override bool CanResetValue(object anObj)
		{
			return false;
		}

		public override void ResetValue(object anObj)
		{
		}

		public override void SetValue(object anObj, object aVal)
		{
			// The grid is switched to read-only mode for this descriptor before the owner is asked
			// to change the method.
			owner.Grid.SetReadOnlyMode(this);
			if (owner.ChangeMethod(this, aVal))
			{
				owner.CallOnMethodChangeEvent(this);
				return;
			}
			else
			{
				throw new PrideRenException(Tr.Translate("Invalid value"));
			}
		}

		/// <summary>
		/// Replaces the method of this type by removing the existing entry and, unless the new name
		/// is empty, adding a new AlfaMethod, so an empty string clears the slot. If the getter
		/// returns null, a new array is first created and stored through the setter.
		/// </summary>
		public override void SetValueInternal(object aVal)
		{
			if (getter != null)
			{
				string methType = attribute.MethodType;

				AlfaMethodArray methods = null;

				object v = getter.Invoke(owner.BaseObject, null);

				if (v != null)
				{
					methods = (AlfaMethodArray)v;
				}
				else
				{
					if (setter != null)
					{
						methods = new AlfaMethodArray();

						object[] param = new object[1];
						param[0] = methods;
						setter.Invoke(owner.BaseObject, param);
					}
				}

				AlfaMethod oldMeth = methods.FindByType(methType);

				if (oldMeth != null)
				{
					methods.Remove(oldMeth);
				}

				String newName = (String)aVal;

				if (newName != "")
				{
					methods.Add(new AlfaMethod(newName, methType));
				}
			}
		}

		public override TypeConverter Converter
		{
			get
			{
				return null;
			}
		}

		public override object GetEditor(Type editorBaseType)
		{
			// A read-only slot gets no editor at all, not even the base editor.
			if (IsReadOnly)
			{
				return null;
			}

			object editor = owner.Grid.GetMethodEditor(editorBaseType, this);
			if (editor != null)
			{
				return editor;
			}

			return base.GetEditor(editorBaseType);
		}
	}
}
