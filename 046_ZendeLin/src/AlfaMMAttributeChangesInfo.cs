using System;
using System.IO;
using System.Reflection;

using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
	/// <summary>
	/// One designer-editable member of a compared meta-model object: its getter and setter, and the
	/// values the left and the right object hold.
	/// </summary>
	public class AlfaMMAttributeChangesInfo
	{
		public string Name { get; set; }
		public MethodInfo Getter { get; set; }
		public MethodInfo Setter { get; set; }
		public Type AttrType { get; set; }
		public object LeftValue { get; set; }
		public object RightValue { get; set; }

		/// <summary>Reads the member's value from both objects of the comparison.</summary>
		public void GetValues(AlfaMMObjectChangesInfo objInfo)
		{
			LeftValue = objInfo.LeftObject != null ? Getter.Invoke(objInfo.LeftObject, null) : null;
			RightValue = objInfo.RightObject != null ? Getter.Invoke(objInfo.RightObject, null) : null;
		}

		/// <summary>
		/// True when both values are the same: equal values, or for meta-model objects the same XML form.
		/// </summary>
		public bool AreValuesEqual(AlfaModelSource ms)
		{
			if (LeftValue == null || RightValue == null)
				return LeftValue == null && RightValue == null;
			if (LeftValue.Equals(RightValue))
				return true;
			if (LeftValue is IAlfaXmlSerializable && RightValue is IAlfaXmlSerializable)
				return string.Equals(XmlOf((IAlfaXmlSerializable)LeftValue), XmlOf((IAlfaXmlSerializable)RightValue), StringComparison.Ordinal);
			return false;
		}

		/// <summary>
		/// Writes the left value into the right object; false when the member has no setter or the
		/// object refuses the value.
		/// </summary>
		public bool CopyValue(AlfaMMObjectChangesInfo objInfo)
		{
			if (Setter == null || objInfo.RightObject == null)
				return false;
			try
			{
				Setter.Invoke(objInfo.RightObject, new object[] { LeftValue });
				RightValue = LeftValue;
				return true;
			}
			catch (Exception exc)
			{
				LogHelper.WriteDebug(LogSubjects.Model, exc.Message, exc);
				return false;
			}
		}

		private static string XmlOf(IAlfaXmlSerializable obj)
		{
			using (StringWriter sw = new StringWriter())
			{
				using (AlfaXmlWriter writer = new AlfaXmlWriter(sw))
					obj.WriteXml(writer);
				return sw.ToString();
			}
		}
	}
}
