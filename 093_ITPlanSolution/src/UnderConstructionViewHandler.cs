/*
 * Produces a fixed HTML page with two centred images from the runtime image path. The page is
 * written into a memory stream through a UTF-8 writer and read back as text for the presentation
 * object. Errors go to the object's error state, and the stream is closed in every case.
 */
using System;
using System.IO;
using PrideRen;
using AlfaCore;
using System.Text;
using QuanoLix;

namespace ITPlanSolution
{
   /// <summary>
   /// AlfaScript-name: UnderConstructionViewHandler
   /// </summary>
   [AlfaClass("ViewHandler")]
   public class UnderConstructionViewHandler : AlfaExecutable
   {
      public UnderConstructionViewHandler() : base()
      {
      }

      [AlfaMethodAttribute("ViewHandler", "OnGetPresentationData")]
      public void OnGetData(AlfaPresentationHtml anObject)
      {
         MemoryStream lOutStream;

         // The 1024 is only the initial capacity; the stream grows as needed.
         lOutStream = new MemoryStream(1024);
         try
         {
            TextWriter lWriter;
            String lImagePath;
            lWriter = CreateHtmlWriter(lOutStream);
            lWriter.WriteLine("<html>");
            lWriter.WriteLine("<head>");
            lWriter.WriteLine("</head>");

            lWriter.WriteLine("<body leftmargin=0 topmargin=0 rightmargin=0 bottommargin=0 scroll=no " +
               "style=\"border:none;\">");
            lWriter.WriteLine("<div style=\"width:100%; height:100%; overflow:auto; border:Solid 0;\">");    
            lWriter.WriteLine("<p align='center'>");
            // AlfaRunTimeEnv.ImagePath is joined directly with the file name, so it must already
            // end with a path separator.
            lImagePath = AlfaRunTimeEnv.ImagePath + "Under_Construction_Bar.gif";
            lWriter.WriteLine("<img src=\"" + lImagePath + "\"></img>");
            lWriter.WriteLine("</p>");
            lWriter.WriteLine("<p align='center' valign='center'>");
            lImagePath = AlfaRunTimeEnv.ImagePath + "Under_Construction.gif";
            lWriter.WriteLine("<img src=\"" + lImagePath + "\"></img>");
            lWriter.WriteLine("</p>");
            lWriter.WriteLine("</div>");
            lWriter.WriteLine("</body>");

            lWriter.WriteLine("</html>");

            // The writer buffers its output, so without Flush the stream could be missing the end
            // of the page when it is read.
            lWriter.Flush();
            anObject.HtmlText = GetStreamText(lOutStream);
         }
         catch (Exception ex)
         {
            anObject.ErrorState.Set(ex, AppError.Error);
         }
         finally
         {
            lOutStream.Close();
         }

      }

      public TextWriter CreateHtmlWriter(MemoryStream aStream)
      {
         return new StreamWriter(aStream, Encoding.UTF8);
      }

      /// <summary>
      /// Rewinds to position 0 before reading; otherwise ReadToEnd would start at the end of the
      /// written data and return an empty string.
      /// </summary>
      protected string GetStreamText(MemoryStream aStream)
      {
         String lRes;
         StreamReader lReader;

         aStream.Position = 0;
         lReader = new StreamReader(aStream, Encoding.UTF8);
         lRes = lReader.ReadToEnd();

         return lRes;
      }
   }
}
