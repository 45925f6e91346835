using QuanoLix;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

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
		/// rules of the instance AnonymizeValue: ToBeLeftUnchanged leaves the value unchanged,
		/// ToBeReplacedByKey gives the reference string cut to the property size, ToBeNullified an
		/// empty text and ToBeRandomized a random text of the same shape (letters, digits, the rest
		/// kept), cut to the property size. Without a property, random falls back to the reference
		/// string.
		/// </summary>
		public static object AnonymizeValue(string value, AlfaReference aRef, AlfaProperty aProperty, AnonymizationType anonymType, bool bNewRandomValue)
		{
			if (String.IsNullOrEmpty(value))
				return value;

			switch (anonymType)
			{
				case AnonymizationType.ToBeReplacedByKey:
					return CutToPropertySize(aRef.ToString(), aProperty);

				case AnonymizationType.ToBeNullified:
					return "";

				case AnonymizationType.ToBeRandomized:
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

		/// <summary>
		/// Whether the persons of a run appear in meta-model (designer) tables: NotChecked lets
		/// ExecuteAnonymization scan the tables itself; Found and NotFound are the answer a caller
		/// already has (e.g. a queued person job).
		/// </summary>
		public enum UserInMMClasses
		{
			NotChecked,
			NotFound,
			Found,
			/// New members: the selection of the data to anonymize (configuration data only / all instance
			/// data), kinds of their own that no existing member means.
			ConfigurationDataOnly = 3, AllInstancesData = 4,
		}

		// The random numbers of this run (e.g. the seed that picks rows of the random text tables).
		private readonly Random rand = new Random();

		/// <summary>
		/// Ends the run of this manager: if it is still the anonymization manager published in the
		/// "Anonymization" thread slot by Init, the slot is cleared, so tech info written later on
		/// this thread keeps its real user names.
		/// </summary>
		public void Dispose()
		{
			LocalDataStoreSlot slot = Thread.GetNamedDataSlot("Anonymization");
			if (ReferenceEquals(Thread.GetData(slot), this))
				Thread.SetData(slot, null);
		}

		/// <summary>
		/// The properties of aClass that can be anonymized: the persistent, not calculated global
		/// properties whose type offers an anonymization rule (see AnonymizationTypeDef.GetAnonRange):
		/// strings, texts, URLs and e-mails, and the picture of the Person class.
		/// </summary>
		public AlfaPropertyArray GetAnonProperties(AlfaClass aClass)
		{
			AlfaPropertyArray res = new AlfaPropertyArray();
			if (aClass == null)
				return res;
			foreach (AlfaProperty prop in aClass.GlobalProperties)
			{
				if (prop == null || !prop.IsPersistent || prop.IsCalculated)
					continue;
				switch (prop.Type)
				{
					case AlfaValueType.String:
					case AlfaValueType.Text:
					case AlfaValueType.Url:
					case AlfaValueType.Email:
						res.Add(prop);
						break;
					case AlfaValueType.Picture:
						if (aClass.Name == "Person" && prop.Name == "Picture")
							res.Add(prop);
						break;
				}
			}
			return res;
		}

		// TechAuthor="..." / TechCreator="..." attributes of a TechInfo element written as XML.
		private static readonly Regex xmlTechInfoNames = new Regex("\\b(TechAuthor|TechCreator)=\"([^\"]*)\"");
		// "TechAuthor": "..." / "TechCreator": "..." members of a TechInfo written as JSON.
		private static readonly Regex jsonTechInfoNames = new Regex("\"(TechAuthor|TechCreator)\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"", RegexOptions.IgnoreCase);

		/// <summary>
		/// The CONTENT of a design item (XML) with the user names of its TechInfo (TechAuthor and
		/// TechCreator attributes) replaced by their anonymized names; the rest is kept as it is.
		/// </summary>
		public string AnonymizeTechInfo(string content)
		{
			if (string.IsNullOrEmpty(content))
				return content;
			return xmlTechInfoNames.Replace(content, m =>
			{
				string userName = System.Net.WebUtility.HtmlDecode(m.Groups[2].Value);
				string anonName = AnonymizeTechInfoUserName(userName);
				return m.Groups[1].Value + "=\"" + System.Security.SecurityElement.Escape(anonName) + "\"";
			});
		}

		/// <summary>
		/// The CONTENT of a content-area usage row (JSON) with the user names of its tech info
		/// (TechAuthor and TechCreator members) replaced by their anonymized names; the rest is kept
		/// as it is.
		/// </summary>
		public string AnonymizeContentAreaTechInfo(string content)
		{
			if (string.IsNullOrEmpty(content))
				return content;
			return jsonTechInfoNames.Replace(content, m =>
			{
				string userName = Newtonsoft.Json.JsonConvert.DeserializeObject<string>("\"" + m.Groups[2].Value + "\"");
				string anonName = AnonymizeTechInfoUserName(userName);
				return "\"" + m.Groups[1].Value + "\": " + Newtonsoft.Json.JsonConvert.ToString(anonName);
			});
		}

		/// <summary>
		/// The anonymized form of a user name found in tech info: the user name or, when users are
		/// tracked by tech name, the tech name of the person, looked up as written and then in upper
		/// case (as AnonymizeUserNameValue does); a name of no person to anonymize is kept.
		/// </summary>
		private string AnonymizeTechInfoUserName(string userName)
		{
			if (string.IsNullOrEmpty(userName) || UsernameHandler == null)
				return userName;
			Func<string, string> lookup = AliasUserName
				? (Func<string, string>)UsernameHandler.GetAnonymizedUserName
				: UsernameHandler.GetAnonymizedTechName;
			string anonName = lookup(userName);
			if (anonName == userName)
			{
				string upperName = userName.ToUpper();
				string anonUpper = lookup(upperName);
				if (anonUpper != upperName)
					anonName = anonUpper;
			}
			return anonName;
		}
	}
}
