/*
 * Holds an HTML page, a plain-text copy and a list of named picture blobs, and turns them into
 * stored or file form. WriteInstance stores the HTML under one property and the serialized picture
 * list under another. The GetHtmlText overloads rewrite each picture name found in the HTML,
 * either to a path-prefixed name or to a numbered file name. CreatePictureFiles writes the picture
 * bytes using the same numbering, so calling it and the numbered GetHtmlText with the same prefix
 * and start number makes the HTML point at the written files.
 */
namespace BellaTra
{
	using System.IO;

	using QuanoLix;
	using AlfaCore;

	public class HtmlPageImage
	{
		string planeText= "";
		string htmlText= "";
		NameBytesItemArray pictures= new NameBytesItemArray();

		public HtmlPageImage()
		{
		}

		public string HtmlText
		{
			get {return htmlText;}
			set {htmlText= value;}
		}

		public string PlaneText
		{
			get {return planeText;}
			set {planeText= value;}
		}

		public NameBytesItemArray Pictures
		{
			get {return pictures;}
		}

		public void WriteInstance(AlfaInstance anInst,string textProp,string picProp)
		{
			anInst.PutValue(textProp,htmlText);
			using (AlfaBuffer aBuffer= new AlfaBuffer())
         {
				// The picture list is written as a count followed by each item's name, length and
				// bytes.
				pictures.PutIntoBuffer(aBuffer);
				aBuffer.Reset();
				anInst.PutValue(picProp, aBuffer);
         }
		}

		public string GetHtmlText(string anImagePath)
		{
			string aHtmlText= htmlText;
			AlfaStrArray aNewNames= new AlfaStrArray();
			for (int aIndex= 0;aIndex < pictures.Count;aIndex++)
			{
				NameBytesItem aNBI= pictures[aIndex];
				aNewNames.Add(anImagePath + "/" + aNBI.Name);
			}

			// Names are built first and replaced in list order over the whole text with plain
			// substring replacement, so a later picture name that occurs inside an earlier
			// replacement, or anywhere else in the HTML, is rewritten too.
			for (int aIndex= 0;aIndex < pictures.Count;aIndex++)
			{
				NameBytesItem aNBI= pictures[aIndex];
				aHtmlText= aHtmlText.Replace(aNBI.Name, aNewNames[aIndex]);
			}

			return aHtmlText;
		}

		public string GetHtmlText(string anImagePrefix, int startNumber)
		{
			string aHtmlText= htmlText;
			// Example: prefix "img", startNumber 7 and picture "a.png" give "img_00007.png". D05
			// pads to five digits, and numbers above 99999 simply get more digits.
			string aFUBuf= anImagePrefix + "_{0:D05}";
			AlfaStrArray aNewNames= new AlfaStrArray();
			for (int aIndex= 0,aCount= startNumber;aIndex < pictures.Count;aIndex++,aCount++)
			{
				NameBytesItem aNBI= pictures[aIndex];
				string aFileName= string.Format(aFUBuf, aCount);
				aFileName += Path.GetExtension(aNBI.Name);
				aNewNames.Add(aFileName);
			}

			for (int aIndex= 0;aIndex < pictures.Count;aIndex++)
			{
				NameBytesItem aNBI= pictures[aIndex];
				aHtmlText= aHtmlText.Replace(aNBI.Name, aNewNames[aIndex]);
			}
			return aHtmlText;
		}

		public void CreatePictureFiles(string anImagePrefix, int startNumber)
		{
			string aFUBuf= anImagePrefix + "_{0:D05}";
			for (int aIndex= 0,aCount= startNumber;aIndex < pictures.Count;aIndex++,aCount++)
			{
				NameBytesItem aNBI= pictures[aIndex];
				string aFileName= string.Format(aFUBuf, aCount);
				aFileName += Path.GetExtension(aNBI.Name);
				FileStream aFileStream= null;
				try
				{
					// FileMode.Create overwrites an existing file, and a picture whose Bytes is
					// null still produces an empty file.
					aFileStream= new FileStream(aFileName,FileMode.Create, FileAccess.Write);
					if (aNBI.Bytes != null)
					{
						aFileStream.Write(aNBI.Bytes, 0, aNBI.Bytes.Length);
					}
				}
				finally
				{
					// Disposing in finally closes the file even when Write throws; the exception
					// still propagates and skips the remaining pictures.
					aFileStream?.Dispose();
				}
			}
		}
	}
}
