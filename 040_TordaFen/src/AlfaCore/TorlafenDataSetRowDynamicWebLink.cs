/*
 * Holds one web link for a data-set row: a link definition, an object reference, two captions and
 * a view name, which it writes to and reads from a buffer in that order. When writing, it
 * substitutes new default objects and empty strings for nulls, so the layout never changes. When
 * reading, it always creates new objects, so a loaded instance never holds null for these fields.
 */
using QuanoLix;

namespace AlfaCore
{
    public class AlfaDataSetRowDynamicWebLink
    {
        public WebLinkDef LinkDef { get; set; }
        public AlfaReference ObjRef { get; set; }
        public string ButtonCaption { get; set; }
        public string OperationCaption { get; set; }
        public string WebViewName { get; set; }

        internal void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            (LinkDef ?? new WebLinkDef()).PutIntoBuffer(aBuffer);
            (ObjRef ?? new AlfaReference()).PutIntoBuffer(aBuffer);
            aBuffer.Put(ButtonCaption??string.Empty);
            aBuffer.Put(OperationCaption ?? string.Empty);
            aBuffer.Put(WebViewName ?? string.Empty);
        }
        internal void GetFromBuffer(AlfaBuffer aBuffer)
        {
            LinkDef = new WebLinkDef();
            LinkDef.GetFromBuffer(aBuffer);
            ObjRef = new AlfaReference();
            ObjRef.GetFromBuffer(aBuffer);
            ButtonCaption = aBuffer.GetString();
            OperationCaption = aBuffer.GetString();
            WebViewName = aBuffer.GetString();
        }
    }
}
