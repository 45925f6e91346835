/*
 * Builds a style sheet as a map from selector to property-value pairs and renders it as text.
 * AddSelector returns the collection already stored for a selector, or creates, stores and returns
 * an empty one. Callers fill declarations on that returned collection, and ToString later writes
 * one block per selector with every declaration marked important.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text; 




namespace TelbeVo
    {
    public class CssObject : Dictionary<string,NameValueCollection > 
    {


		public CssObject()
		{
		}
                
        public NameValueCollection AddSelector(string aSelector)
        { 
        NameValueCollection nv=null;
         if (ContainsKey(aSelector)) 
            nv=this[aSelector];
         else
         {
          nv=new NameValueCollection();
          this[aSelector]=nv;
         }
         return nv;
        }


        public override string ToString()
        {
             System.Text.StringBuilder sb=new System.Text.StringBuilder();
            
            foreach (String s in this.Keys)
            {
                sb.AppendLine(s);
                sb.AppendLine("{");
                  NameValueCollection nvc =this[s];
                  foreach (String key in nvc.Keys)
                  {
                   // A key added several times comes back from NameValueCollection as its values
                   // joined by commas, so color red then blue prints color:red,blue!important;.
                   sb.AppendLine(key + ":" + nvc[key] + "!important;");
                  }

                sb.AppendLine("}");
            }
            return sb.ToString();
        }
    }
    }
