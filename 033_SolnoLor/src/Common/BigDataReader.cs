/*
 * Answers a request for large data held by a presentation object, one chunk per call. GetBigData
 * reads the "sender" attribute from args, finds that object through App, and writes an XML
 * response whose html element holds, as CDATA, the chunk returned by the object's
 * WebBigData.GetNextChunk.
 */
using System;
using System.Xml;
using QuanoLix;
using AlfaCore;
using TelbeVo;
using PrideRen;

namespace SolnoLor.Common
{
  public class BigDataReader : ContentProvider
  {
    public BigDataReader(IAlfaRequestContext aContext, IAlfaSessionState aSessionState): base(aContext, aSessionState)
		{
		}

    public override void FlushContent(WebXmlObject aXml)
    {
    }


    public virtual void GetBigData()
    {
      string senderId = args.GetAttribute("sender");
      if (string.IsNullOrEmpty(senderId)) throw new Exception(Tr.Translate("No sender ID defined."));

      IPresentationObject sender = App.FindObjectById(senderId);
      if (sender == null) throw new Exception(Tr.Translate("No sender has been found."));
      if (sender is AlfaPresentationObject)
      {
        // 5 * 1048576 = 5,242,880, the most requested from GetNextChunk per call.
        int chunkSize = 5*1048576; //5 MB

        WebBigData webData = ((AlfaPresentationObject) sender).WebBigData;

        WebXmlObject xml = WebXmlObject.CreateResponseObject();
        // With null or empty data the response is still saved, but with no html element.
        if (!WebBigData.IsNullOrEmpty(webData))
        {
          string chunk = webData.GetNextChunk(chunkSize);

          System.Xml.XmlElement html = xml.CreateElement("html");
          xml.DocumentElement.AppendChild(html);
          xml.AppendCDataSections(html, chunk);
        }
        
        // A sender that is not an AlfaPresentationObject gets no response written.
        xml.Save(context.ResponseOutputStream);
      }
    }
  }
}
