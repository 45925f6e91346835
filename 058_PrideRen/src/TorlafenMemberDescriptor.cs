/*
 * Describes one data member of a descriptor's base object for a property grid. The constructor
 * resolves the localized category, display name and description, binds the getter and setter by
 * reflection, and stores the current value in data. That stored value later decides PropertyType
 * and which converter is used. SetValue validates through the owner, skips unchanged values, then
 * asks the owner to change the member and raise its change event. Converter and GetEditor choose
 * grid helpers from the member's attribute.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;

using QuanoLix;

using AlfaCore;

namespace PrideRen
{
	public class AlfaMemberDescriptor : AlfaObjPropDescriptor
	{
		/// <summary>
		/// Metadata for the member; Converter reads it without a null check, while GetEditor checks
		/// it first.
		/// </summary>
		protected AlfaDMemberAttribute attribute;

		public AlfaMemberDescriptor(IAlfaObjDescriptor anOwner, string anId, string aGetter)
			: base(anOwner, anId, aGetter)
		{
		}

		public AlfaMemberDescriptor(IAlfaObjDescriptor anOwner, string anId, string aCat,
													AlfaDMemberAttribute anAttr, Type memberType, object aData, string templateClassName, string fieldName)
			: base(anOwner, anId, anAttr.Getter, memberType)
		{
			id = anId;

			var clsName = templateClassName;
			var fldName = fieldName;

			// Translation keys have the form class___field___Group, ___DisplayName and
			// ___Description, for example Order___Total___DisplayName, with the attribute text
			// passed as the fallback.
			string resString = clsName + "___" + fldName + "___Group";

			category = Tr.TranslateDescriptorAttribute(resString, aCat, false);
			// The same group key translated with the last argument true is kept separately in
			// CategoryNative.
			CategoryNative = Tr.TranslateDescriptorAttribute(resString, aCat, true);

			attribute = anAttr;

			resString = clsName + "___" + fldName + "___DisplayName";
			displayName = Tr.TranslateDescriptorAttribute(resString, anAttr.DisplayName, false);

			resString = clsName + "___" + fldName + "___Description";
			comments = Tr.TranslateDescriptorAttribute(resString, anAttr.Description, false);

			// The getter name is looked up as a public property on the base object's runtime type;
			// if there is none, getter and setter stay null.
			PropertyInfo prop = Owner.BaseObject.GetType().GetProperty(attribute.Getter);

			if (prop != null)
			{
				getter = prop.GetGetMethod();
				setter = prop.GetSetMethod();
			}

			if (aData != null)
			{
				data = aData;
			}
			else
			{
				// When no data is supplied, the current value is read, so the getter must already
				// be bound at this point; GetValue throws if it is missing.
				data = GetValue(null);
			}

			this.IsEnabled = !anAttr.IsReadOnly;
			this.IsEditable = anAttr.IsEditable;
			this.charCasing = anAttr.CharCasing;
			this.bPassword = anAttr.IsPassword;
			this.masterProp = anAttr.MasterProperty;

			// In design mode, members named AssemblyName or AssemblyClass (the attribute's getter
			// name) are editable regardless of the attribute.
			if (anOwner.IsDesign)
			{
				if (name == "AssemblyName" || name == "AssemblyClass")
				{
					IsEditable = true;
				}
			}
		}

		public AlfaDMemberAttribute MemberAttribute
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

		public override Type PropertyType
		{
			get
			{
				// bool? is returned explicitly because its stored value may be null, which has no
				// runtime type to ask.
				if (MemberType == typeof(bool?))
				{
					return typeof(bool?);
				}

				return data.GetType();
			}
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override void ResetValue(object component)
		{
		}

		/// <summary>
		/// Works like SetValue without the equality checks, so the owner is asked to change the
		/// member even when the value is unchanged.
		/// </summary>
		public void SetValue_WithoutEqualCheck(object component, object aVal)
		{
			this.owner.ValidateMember(this, aVal);
			object oldVal = GetValue(component);

			if (this.owner.ChangeMember(this, aVal))
			{
				this.owner.CallOnMemberChangeEvent(this, oldVal, aVal);
				return;
			}
			else
			{
				throw new PrideRenException(Tr.Translate("Invalid value"));
			}
		}

		public override void SetValue(object component, object aVal)
		{
			this.owner.ValidateMember(this, aVal);
			object oldVal = this.GetValue(component);
			try
			{
				// Lists of equal length are compared element by element using reference equality,
				// and if every element matches nothing changes. If the old value is not a list,
				// reading its Count throws; the exception is logged and the normal path continues.
				if (aVal is IList)
				{
					IList list1 = aVal as IList;
					IList list2 = oldVal as IList;

					if (list1.Count == list2.Count)
					{
						bool isEq = true;
						for (int i = 0; i < list1.Count; i++)
						{
							if (list1[i] != list2[i])
							{
								isEq = false;
								break;
							}
						}

						if (isEq)
						{
							return;
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
			}

			if (MemberType == typeof(bool?))
			{
				// For bool?, the new value is parsed from text, and non-text or unparsable input
				// becomes null. For example, old true with "True" means no change, and old null
				// with "" also means no change.
				bool? curVal = oldVal as bool?;
				bool? newVal = null;
				if (bool.TryParse(aVal as string, out bool val))
				{
					newVal = val;
				}

				if (curVal.Equals(newVal))
				{
					return;
				}
			}
			else if (object.Equals(oldVal, aVal))
			{
				return;
			}

			// The owner performs the change; if it returns false, an Invalid value exception is
			// thrown and no change event is raised.
			if (this.owner.ChangeMember(this, aVal))
			{
				this.owner.CallOnMemberChangeEvent(this, oldVal, aVal);
				return;
			}
			else
			{
				throw new PrideRenException(Tr.Translate("Invalid value"));
			}
		}

		public override TypeConverter Converter
		{
			get
			{
				// Order of precedence: an explicit converter type, then a design converter (color
				// or font name), then the collection converter for AssemblyName/AssemblyClass or
				// for HasConverter. After that a converter is chosen from the type of data or from
				// MemberType, and null means no custom converter.
				if (attribute.ConverterType != null)
				{
					return (TypeConverter)attribute.ConverterType.GetConstructor(Type.EmptyTypes)!.Invoke(null);
				}
				else if (attribute.DesignConverterType != AlfaPropGridConverterTypes.None)
				{
					Type convType = null;

					switch (attribute.DesignConverterType)
					{
						case AlfaPropGridConverterTypes.ColorConverter:
						convType = typeof(ColorConverter);
						break;
						case AlfaPropGridConverterTypes.FontNameConverter:
						convType = typeof(FontConverter.FontNameConverter);
						break;
					}

					if (convType != null)
					{
						return (TypeConverter)convType.GetConstructor(Type.EmptyTypes)!.Invoke(null);
					}
				}

				if (name == "AssemblyName" || name == "AssemblyClass")
				{
					return new AlfaDCollectionConverter();
				}
				else if (attribute.HasConverter)
				{
					return new AlfaDCollectionConverter();
				}
				else if (data is AlfaObjDescriptor)
				{
					return new AlfaDObjectConverter();
				}
				else if (data is string || data is IAlfaArray)
				{
					return new AlfaDStrConverter();
				}
				else if (MemberType == typeof(bool?))
				{
					return new AlfaDNullableBoolConverter();
				}
				else
				{
					return null;
				}
			}
		}

		public override object GetEditor(Type editorBaseType)
		{
			if (attribute == null || (attribute.EditorType == null && attribute.DesignEditorType == AlfaPropGridEditorTypes.None))
			{
				return base.GetEditor(editorBaseType);
			}

			// A Custom editor is requested from the grid only when EditorWin names a type that
			// Type.GetType can load; any other configured editor is requested directly. If the
			// grid returns null, the base editor is used.
			if (attribute.DesignEditorType == AlfaPropGridEditorTypes.Custom && !string.IsNullOrEmpty(attribute.EditorWin))
			{
				if (Type.GetType(attribute.EditorWin!) != null)
				{
					object editor = owner.Grid.GetMemberEditor(editorBaseType, this);
					if (editor != null)
					{
						return editor;
					}
				}
			}
			else
			{
				object editor = owner.Grid.GetMemberEditor(editorBaseType, this);
				if (editor != null)
				{
					return editor;
				}
			}

			return base.GetEditor(editorBaseType);
		}
	}
}
