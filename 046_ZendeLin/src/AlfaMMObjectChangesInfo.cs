using System;
using System.Collections;
using System.IO;

using QuanoLix;

namespace ZendeLin
{
	/// <summary>
	/// The result of comparing one meta-model object (left) with its counterpart (right).
	/// The state says whether the object stands on one side only, is identical, differs, or
	/// could not be merged (Error, with the reason in Comment).
	/// </summary>
	public class AlfaMMObjectChangesInfo
	{
		public enum States
		{
			Identical,
			Different,
			LeftOnly,
			RightOnly,
			Error,
		}

		private ArrayList diffMembers = new ArrayList();

		public object LeftObject { get; set; }
		public object RightObject { get; set; }
		public States State { get; set; }
		public string Comment { get; set; }
		public string Caption { get; set; }

		public bool IsError
		{
			get { return State == States.Error; }
		}

		/// <summary>The type of the compared object: the one set by the comparison, else that of the left (else right) object.</summary>
		public Type ObjectType
		{
			get { object obj = LeftObject ?? RightObject; return objectType ?? (obj != null ? obj.GetType() : null); }
			set { objectType = value; }
		}

		private Type objectType;

		/// <summary>The changes of the object's members (items, locale texts...).</summary>
		public ArrayList DiffMembers
		{
			get { return diffMembers; }
		}

		public void AddDiffMember(AlfaMMObjectChangesInfo info)
		{
			diffMembers.Add(info);
			if (info.State == States.Error)
				State = States.Error;
			else if (info.State != States.Identical && State == States.Identical)
				State = States.Different;
		}

		/// <summary>An entry for an object that stands on the left side only.</summary>
		public static AlfaMMObjectChangesInfo CreateFromLeft(object left)
		{
			AlfaMMObjectChangesInfo info = new AlfaMMObjectChangesInfo();
			info.LeftObject = left;
			info.State = States.LeftOnly;
			info.Caption = CaptionOf(left);
			return info;
		}

		public static AlfaMMObjectChangesInfo Create(object left, object right)
		{
			return Create(left, right, true);
		}

		/// <summary>
		/// Compares left with right. With compareContent the XML forms of both objects are
		/// compared; without it two present objects count as identical.
		/// </summary>
		public static AlfaMMObjectChangesInfo Create(object left, object right, bool compareContent)
		{
			AlfaMMObjectChangesInfo info = new AlfaMMObjectChangesInfo();
			info.LeftObject = left;
			info.RightObject = right;
			info.Caption = CaptionOf(left ?? right);
			if (left == null && right == null)
				info.State = States.Identical;
			else if (right == null)
				info.State = States.LeftOnly;
			else if (left == null)
				info.State = States.RightOnly;
			else if (!compareContent || string.Equals(XmlOf(left), XmlOf(right), StringComparison.Ordinal))
				info.State = States.Identical;
			else
				info.State = States.Different;
			return info;
		}

		private static string CaptionOf(object obj)
		{
			if (obj == null)
				return string.Empty;
			System.Reflection.PropertyInfo pi = obj.GetType().GetProperty("Name", typeof(string));
			return pi != null ? (string)pi.GetValue(obj, null) : obj.ToString();
		}

		private static string XmlOf(object obj)
		{
			IAlfaXmlSerializable ser = obj as IAlfaXmlSerializable;
			if (ser == null)
				return obj.ToString();
			using (StringWriter sw = new StringWriter())
			{
				using (AlfaXmlWriter writer = new AlfaXmlWriter(sw))
					ser.WriteXml(writer);
				return sw.ToString();
			}
		}
	}
}
