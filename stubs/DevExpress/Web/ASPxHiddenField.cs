// Stand-in for DevExpress.Web.ASPxHiddenField (not served by NuGet): named string values that travel
// between server and client in one hidden input (URL-encoded name=value pairs), kept across postbacks.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace DevExpress.Web
{
    public class ASPxHiddenField : Control, IPostBackDataHandler
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);

        public string ClientInstanceName { get; set; }

        public object this[string name]
        {
            get => Get(name);
            set => _values[name] = value;
        }

        public object Get(string name)
        {
            return _values.TryGetValue(name, out object value) ? value : null;
        }

        public void Remove(string name)
        {
            _values.Remove(name);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page?.RegisterRequiresPostBack(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Page != null && Page.IsPostBack && _values.Count == 0)
            {
                Read(Page.Request.Form[UniqueID]);
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            Read(postCollection[postDataKey]);
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string data = string.Join("&", _values.Select(pair =>
                HttpUtility.UrlEncode(pair.Key) + "=" + HttpUtility.UrlEncode(Convert.ToString(pair.Value))));
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, data);
            if (!string.IsNullOrEmpty(ClientInstanceName))
            {
                // Only an attribute is written: no client object with Get and Set is made under
                // this name, unlike DevExpress, which creates one.
                writer.AddAttribute("data-client-instance-name", ClientInstanceName);
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }

        private void Read(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            NameValueCollection values = HttpUtility.ParseQueryString(data);
            foreach (string key in values.AllKeys.Where(k => k != null))
            {
                // Values come back from a postback as strings here, whatever type was stored;
                // DevExpress keeps simple types such as int and bool across postbacks.
                _values[key] = values[key];
            }
        }
    }
}
