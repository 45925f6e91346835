// Stand-in for the Quanenia framework's SRBase (not served by NuGet): display strings looked up in a
// ResourceManager, where a custom string set at run time takes the place of the resource.
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace QuaneniaSoftware.Products
{
    public abstract class SRBase
    {
        private readonly Dictionary<string, string> customStrings = new Dictionary<string, string>();

        public abstract ResourceManager ResourceManager { get; }

        protected void ClearCustomStringsCore()
        {
            lock (this.customStrings)
            {
                this.customStrings.Clear();
            }
        }

        protected bool ContainsCustomStringCore(string name)
        {
            lock (this.customStrings)
            {
                return name != null && this.customStrings.ContainsKey(name);
            }
        }

        protected string GetCustomStringCore(string name)
        {
            lock (this.customStrings)
            {
                string value;
                return name != null && this.customStrings.TryGetValue(name, out value) ? value : null;
            }
        }

        protected string GetStringCore(string name, object[] args)
        {
            string text = this.GetCustomStringCore(name);
            if (text == null && name != null && this.ResourceManager != null)
            {
                text = this.ResourceManager.GetString(name, CultureInfo.CurrentUICulture);
            }
            if (text != null && args != null && args.Length > 0)
            {
                text = string.Format(CultureInfo.CurrentCulture, text, args);
            }
            return text;
        }

        protected void RemoveCustomStringCore(string name)
        {
            lock (this.customStrings)
            {
                if (name != null)
                {
                    this.customStrings.Remove(name);
                }
            }
        }

        protected void SetCustomStringCore(string name, string value)
        {
            lock (this.customStrings)
            {
                this.customStrings[name] = value;
            }
        }
    }
}
