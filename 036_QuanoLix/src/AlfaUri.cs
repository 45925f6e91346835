using System;
using System.IO;

namespace QuanoLix
{
    /// <summary>
    /// A link with a display name: the datum of a URL value (AlfaUrlValue). An empty Name means
    /// that the link itself is shown.
    /// </summary>
    [Serializable]
    public class AlfaUri
    {
        public AlfaUri()
        {
        }

        public AlfaUri(string aName, string aLink)
        {
            Name = aName ?? "";
            Link = aLink ?? "";
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public AlfaUri(AlfaUri anUri)
        {
            Name = anUri.Name;
            Link = anUri.Link;
        }

        public string Name { get; set; } = "";

        public string Link { get; set; } = "";

        /// <summary>
        /// Name and link on two lines (CR LF between them), the form that
        /// AlfaStrArray.SetFromText splits back into the two parts.
        /// </summary>
        public string ToText()
        {
            return Name + "\r\n" + Link;
        }

        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.Put(Name);
            aBuffer.Put(Link);
        }

        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            Name = aBuffer.GetString() ?? "";
            Link = aBuffer.GetString() ?? "";
        }

        public void PutIntoStream(BinaryWriter aWriter)
        {
            aWriter.Write(Name);
            aWriter.Write(Link);
        }

        public void GetFromStream(BinaryReader aReader)
        {
            Name = aReader.ReadString();
            Link = aReader.ReadString();
        }

        public override string ToString()
        {
            return ToText();
        }
    }
}
