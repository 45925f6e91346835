using QuanoLix;
using System;
using System.Collections.Generic;
using System.Text;

namespace AlfaCore
{
	public partial class AlfaAnonymizationManager
	{
		/// <summary>
		/// The user name cache of this run: the persons of personRefs (all persons when the list
		/// is empty or null), read from aMS.
		/// </summary>
		protected virtual AlfaAnonymizeUserName GetAnonUserHandler(AlfaModelSource aMS, AlfaRefArray personRefs)
		{
			return new AlfaAnonymizeUserName(aMS, personRefs);
		}

		// Random texts handed out by the static AnonymizeValue, per property key and original
		// text, so the same text of a property is replaced by the same text unless a new random
		// value is asked for.
		private static readonly Dictionary<string, string> staticRandomTexts = new Dictionary<string, string>();
		private static readonly Random staticRandom = new Random();

		/// <summary>
		/// Anonymizes a single text value (e.g. a translation read from the database) with the
		/// rules of the instance AnonymizeValue: none leaves the value unchanged, refs/UseId gives
		/// the reference string cut to the property size, empty/Delete gives an empty text and
		/// random/Anonymize a random text of the same shape (letters, digits, the rest kept), cut to
		/// the property size. Without a property, random falls back to the reference string.
		/// </summary>
		public static object AnonymizeValue(string value, AlfaReference aRef, AlfaProperty aProperty, AnonymizationType anonymType, bool bNewRandomValue)
		{
			if (String.IsNullOrEmpty(value))
				return value;

			switch (anonymType)
			{
				case AnonymizationType.refs:
				case AnonymizationType.UseId:
				case AnonymizationType.ToBeReplacedByKey:
					return CutToPropertySize(aRef.ToString(), aProperty);

				case AnonymizationType.empty:
				case AnonymizationType.Delete:
				case AnonymizationType.ToBeNullified:
					return "";

				case AnonymizationType.random:
				case AnonymizationType.Anonymize:
				case AnonymizationType.ToBeRandomized:
				case AnonymizationType.RandomChars:
					if (aProperty == null)
						return CutToPropertySize(aRef.ToString(), null);
					string key = aRef.ClassId.ToString() + aProperty.Name + "\u0001" + value;
					lock (staticRandomTexts)
					{
						string anonValStr;
						if (bNewRandomValue || !staticRandomTexts.TryGetValue(key, out anonValStr))
						{
							anonValStr = CutToPropertySize(CreateRandomText(value), aProperty);
							staticRandomTexts[key] = anonValStr;
						}
						return anonValStr;
					}

				default:
					return value;
			}
		}

		/// <summary>
		/// A random text of the same form as aValue (letters stay letters, digits stay digits), kept per
		/// key (class id and property name) and original text, so one original gets one replacement
		/// unless bNewRandomValue asks for a new one.
		/// </summary>
		protected string GetRandomTextForProperty(string aValue, AlfaValueType aType, bool bNewRandomValue, string aKey)
		{
			if (string.IsNullOrEmpty(aValue))
				return aValue;
			string key = aKey + "\u0001" + aValue;
			lock (staticRandomTexts)
			{
				string anonValStr;
				if (bNewRandomValue || !staticRandomTexts.TryGetValue(key, out anonValStr))
				{
					anonValStr = CreateRandomText(aValue);
					staticRandomTexts[key] = anonValStr;
				}
				return anonValStr;
			}
		}

		/// <summary>
		/// Cuts text to the size of aProperty when the property has a positive size.
		/// </summary>
		private static string CutToPropertySize(string text, AlfaProperty aProperty)
		{
			if (aProperty != null && aProperty.Size > 0 && text.Length > aProperty.Size)
				return text.Substring(0, aProperty.Size);
			return text;
		}

		/// <summary>
		/// A random text shaped like value: letters become random letters of the same case, digits
		/// random digits, and all other characters (spaces, '@', '.') stay, so e-mails and phone
		/// numbers keep their form. Call only under the staticRandomTexts lock.
		/// </summary>
		private static string CreateRandomText(string value)
		{
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				if (Char.IsDigit(c))
					sb.Append((char)('0' + staticRandom.Next(10)));
				else if (Char.IsUpper(c))
					sb.Append((char)('A' + staticRandom.Next(26)));
				else if (Char.IsLetter(c))
					sb.Append((char)('a' + staticRandom.Next(26)));
				else
					sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
