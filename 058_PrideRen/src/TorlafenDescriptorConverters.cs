/*
 * Type converters that a property grid uses for descriptor-backed members.
 * AlfaDCollectionConverter passes each question to the owning object descriptor through the
 * AlfaMemberDescriptor in the context. AlfaDObjectConverter lets nested object descriptors expand
 * and shows their base object's text, and AlfaDStrConverter shortens multi-line strings and joins
 * arrays for display. AlfaDNullableBoolConverter maps bool? to and from True, False and an empty
 * string. Each converter returns a plain result when the context is null.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// Every context-based override casts the context's PropertyDescriptor to AlfaMemberDescriptor,
	/// so this converter only works on members described that way.
	/// </summary>
	public class AlfaDCollectionConverter : StringConverter
	{
		public AlfaDCollectionConverter()
			: base()
		{
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext cntx)
		{
			if (cntx == null)
			{
				return false;
			}

			AlfaMemberDescriptor mp = (AlfaMemberDescriptor)cntx.PropertyDescriptor;
			return mp.Owner.HasMemberCollection(mp);
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext cntx)
		{
			if (cntx == null)
			{
				return false;
			}

			AlfaMemberDescriptor mp = (AlfaMemberDescriptor)cntx.PropertyDescriptor;
			return mp.Owner.IsMemberCollectionExclusive(mp);
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext cntx)
		{
			if (cntx == null)
			{
				// With no context there is no owner to ask, so an empty list of standard values is
				// returned.
				return new StandardValuesCollection(null);
			}

			AlfaMemberDescriptor mp = (AlfaMemberDescriptor)cntx.PropertyDescriptor;
			return mp.Owner.GetMemberCollection(mp);
		}

		public override object ConvertFrom(ITypeDescriptorContext cntx, CultureInfo ci, object val)
		{
			if (cntx == null)
			{
				return val;
			}

			AlfaMemberDescriptor mp = (AlfaMemberDescriptor)cntx.PropertyDescriptor;
			return mp.Owner.ConvertMemberFrom(mp, ci, val);
		}

		public override object ConvertTo(ITypeDescriptorContext cntx, CultureInfo ci, object val, Type aType)
		{
			if (cntx == null)
			{
				return val;
			}

			AlfaMemberDescriptor mp = (AlfaMemberDescriptor)cntx.PropertyDescriptor;
			return mp.Owner.ConvertMemberTo(mp, ci, val, aType);
		}

		/// <summary>
		/// Reports every value as valid, so nothing is rejected at this stage.
		/// </summary>
		public override bool IsValid(ITypeDescriptorContext context, object aVal)
		{
			return true;
		}
	}

	public class AlfaDObjectConverter : ExpandableObjectConverter
	{
		public AlfaDObjectConverter()
			: base()
		{
		}

		/// <summary>
		/// Always true, so the grid can expand the nested object's properties.
		/// </summary>
		public override bool GetPropertiesSupported(ITypeDescriptorContext cntx)
		{
			return true;
		}

		public override object ConvertFrom(ITypeDescriptorContext cntx, CultureInfo info, object val)
		{
			return val;
		}

		public override object ConvertTo(ITypeDescriptorContext cntx, CultureInfo info, object val, Type destType)
		{
			if (cntx == null)
			{
				return "";
			}

			AlfaObjPropDescriptor mp = (AlfaObjPropDescriptor)cntx.PropertyDescriptor;

			if (destType == typeof(string))
			{
				// The displayed text is the ToString of the descriptor's base object, not of val.
				return ((AlfaObjDescriptor)mp.Data).BaseObject.ToString();
			}
			else
			{
				return base.ConvertTo(cntx, info, val, destType);
			}
		}
	}

	internal class AlfaDStrConverter : StringConverter
	{
		public AlfaDStrConverter()
			: base()
		{
		}

		/// <summary>
		/// Returns val unchanged on every path, so strings are kept as entered.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext cntx, CultureInfo info, object val)
		{
			if (cntx == null || !(val is string))
			{
				return val;
			}

			AlfaObjPropDescriptor mp = (AlfaObjPropDescriptor)cntx.PropertyDescriptor;
			if (mp.PropertyType == typeof(string))
			{
				return val;
			}

			return val;
		}

		public override object ConvertTo(ITypeDescriptorContext cntx, CultureInfo info, object val, Type destType)
		{
			if (cntx == null)
			{
				return "";
			}

			if (destType == typeof(string))
			{
				if (val is string)
				{
					string sval = ((string)val);

					// Cuts at the first carriage return, or at the first line feed only if there
					// is no carriage return, and appends an ellipsis: "ab\r\ncd" becomes "ab...".
					int i = sval.IndexOf('\r');
					if (i < 0)
					{
						i = sval.IndexOf('\n');
					}

					if (i < 0)
					{
						return val;
					}
					else
					{
						return sval.Substring(0, i) + "...";
					}
				}
				else if (val == null)
				{
					return "";
				}
				else
				{
					// Any other non-null value is cast to IAlfaArray and shown as its
					// comma-separated text.
					return ((IAlfaArray)val).ToCommaString();
				}
			}
			else
			{
				return base.ConvertTo(cntx, info, val, destType);
			}
		}
	}

	internal class AlfaDNullableBoolConverter : StringConverter
	{
		public AlfaDNullableBoolConverter()
			: base()
		{
		}

		public override object ConvertFrom(ITypeDescriptorContext cntx, CultureInfo info, object val)
		{
			if (cntx == null || !(val is string))
			{
				return val;
			}

			AlfaObjPropDescriptor mp = (AlfaObjPropDescriptor)cntx.PropertyDescriptor;

			if (mp.MemberType != typeof(bool?))
			{
				return val;
			}

			// bool.TryParse ignores case and surrounding spaces, so "true" gives true, while "yes"
			// or "" gives null.
			return bool.TryParse((string)val, out bool value) ? value : null;
		}

		public override object ConvertTo(ITypeDescriptorContext cntx, CultureInfo info, object val, Type destType)
		{
			if (cntx == null)
			{
				return "";
			}

			AlfaObjPropDescriptor mp = (AlfaObjPropDescriptor)cntx.PropertyDescriptor;

			// Members not declared as bool? are displayed as an empty string.
			if (mp.MemberType != typeof(bool?))
			{
				return "";
			}

			var typedVal = val as bool?;
			if (typedVal.HasValue)
			{
				// A value is shown as "True" or "False" and null as an empty string, which
				// ConvertFrom turns back into null.
				return typedVal.Value ? bool.TrueString : bool.FalseString;
			}
			else
			{
				return "";
			}
		}
	}
}
