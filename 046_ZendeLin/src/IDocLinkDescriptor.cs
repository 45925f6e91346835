/*
 * Grid descriptor for a document link that, when DocumentPath changes, derives a document name
 * from the path. It stores that name on the node before the base change stores the path itself.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    public class IDocLinkDescriptor : DesignerNodeDescriptor
    {
        public IDocLinkDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
            base(aGrid, aNode, aDesigner, "Document Link", "ZendeLin.IDocLinkTemplate,ZendeLin")
        {}

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "DocumentPath")
            {
                string s = (string)aVal;
                // The name is the text after the last backslash, or after the first colon if there
                // is none, so "C:\docs\a.pdf" gives "a.pdf" and "abc" (poz -1) gives "abc".
                int poz = s.LastIndexOf("\\");
                if (poz < 0)
                {
                    poz = s.IndexOf(":");
                }
                string docName = "";
                // An empty path gives an empty document name.
                if (s != "")
                {
                    docName = s.Substring(poz + 1);
                }
                ((GPIDocLink)this.baseObject).DocumentName = docName;
            }
            return base.ChangeMember(md, aVal);
        }
    }
}
