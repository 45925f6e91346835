/*
 * Gives static access to this add-on's localized strings through one lazily created SR instance.
 * That instance inherits the lookup and custom-string logic from SRBase and points it at the
 * add-on's resource set. The SRName overloads turn the enum into its member name, so they reach
 * the same keys as the string overloads.
 */
namespace QuaneniaSoftware.Products.SyntaxEditor.Addons.Xml
{
	public sealed class SR : SRBase
	{
		private static volatile SR instance;
		private SR()
		{
		}
		private static SR Instance
		{
			get
			{
				// The instance is created on the first use of any static member and reused after
				// that.
				if (SR.instance == null)
				{
					SR.instance = new SR();
				}
				return SR.instance;
			}
		}
		public static void ClearCustomStrings()
		{
			SR.Instance.ClearCustomStringsCore();
		}
		public static bool ContainsCustomString(string name)
		{
			return SR.Instance.ContainsCustomStringCore(name);
		}
		public static string GetCustomString(string name)
		{
			return SR.Instance.GetCustomStringCore(name);
		}
		public static string GetString(string name)
		{
			// Null args is passed when the caller supplies no formatting arguments.
			return SR.Instance.GetStringCore(name, null);
		}
		public static string GetString(SRName name)
		{
			// Enum ToString yields the member name, so SRName.IntelliPromptPopupContentElement
			// looks up the key "IntelliPromptPopupContentElement".
			return SR.GetString(name.ToString());
		}
		public static string GetString(string name, params object[] args)
		{
			return SR.Instance.GetStringCore(name, args);
		}
		public static string GetString(SRName name, params object[] args)
		{
			return SR.GetString(name.ToString(), args);
		}
		public static void RemoveCustomString(string name)
		{
			SR.Instance.RemoveCustomStringCore(name);
		}
		public override System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// SRBase's lookups read from this manager.
				return Products.SyntaxEditor.Addons.Xml.Resources.ResourceManager;
			}
		}
		public static void SetCustomString(string name, string value)
		{
			SR.Instance.SetCustomStringCore(name, value);
		}
	}
}
