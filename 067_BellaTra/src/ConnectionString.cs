/*
 * Holds the parts of a database connection (data source, catalog, security flag, user and
 * password) as strings and moves them to and from XML, where each part is an attribute of a
 * ConnectionString element. ReadXml copies attributes from the element the reader is on,
 * ReadXmlFull walks forward feeding each element to ReadXml until the first end tag, and the two
 * WriteXml overloads emit the same element either into a caller's writer or into a new string.
 */
using System.Xml;
using System.Xml.Serialization;
namespace BellaTra
{
  /// <summary>
  /// Class for profiler ConnectionString.	
  /// </summary>
  public class ConnectionString
  {
  		/// <summary>
  		/// Backing fields are set directly by ReadXml, bypassing the properties; any part absent
  		/// from the XML stays null.
  		/// </summary>
  		private string dataSourceField;
  		private string initialCatalogField;
  		private string passwordField;
  		private string persistSecurityInfoField;
  		private string userIDField;
  		public string DataSource
  		{
  			get
  			{
  				return dataSourceField;
  			}
  			set
  			{
  				dataSourceField = value;
  			}
  		}
  		public string InitialCatalog
  		{
  			get
  			{
  				return initialCatalogField;
  			}
  			set
  			{
  				initialCatalogField = value;
  			}
  		}
  		public string PersistSecurityInfo
  		{
  			get
  			{
  				return persistSecurityInfoField;
  			}
  			set
  			{
  				persistSecurityInfoField = value;
  			}
  		}
  		public string UserID
  		{
  			get
  			{
  				return userIDField;
  			}
  			set
  			{
  				userIDField = value;
  			}
  		}
  		public string Password
  		{
  			get
  			{
  				return passwordField;
  			}
  			set
  			{
  				passwordField = value;
  			}
  		}
    public void ReadXml(XmlReader reader )
    {
        // An element with no attributes leaves every field unchanged.
        if( !reader.HasAttributes )  return;

        for( int i = 0; i < reader.AttributeCount; i ++ )
        {
            reader.MoveToAttribute( i );

            // Matching is case-sensitive and attribute names not listed here are skipped.
            if( reader.Name == "DataSource" ) 	  	this.dataSourceField 	=reader.Value;
            if( reader.Name == "InitialCatalog" )	this.initialCatalogField=reader.Value; 
            if( reader.Name == "PersistSecurityInfo" )this.persistSecurityInfoField 	=reader.Value;
            if( reader.Name == "UserID" ) 	  		this.userIDField		=reader.Value;
            if( reader.Name == "Password" ) 	  	this.passwordField		=reader.Value;
        }

        // Moves the reader from the last attribute back to the element itself, so the caller's
        // next Read continues after this element.
        reader.MoveToElement();

        if( reader.IsEmptyElement )		  return;
	      
    }
  
	
	public void ReadXmlFull(XmlReader reader)
	{
	  // Each element met, nested or not, overwrites the matching fields, so later elements win;
	  // the first end tag of any element stops the walk and leaves the reader on it.
	  while( reader.Read() )
	  {
		switch (reader.NodeType)
		{
			case XmlNodeType.Element:
				this.ReadXml(reader);
				break;	   
			case XmlNodeType.EndElement:
				return ;
		}		
	  }     
    }
	
	  
	/// <summary>
	/// Leaves flushing and closing to the caller, which owns the writer; Options.WriteXml uses this
	/// overload to nest the element inside its own.
	/// </summary>
	internal void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
	{
		xmlWriter.WriteStartElement("ConnectionString");
		xmlWriter.WriteAttributeString("DataSource", this.dataSourceField);
		xmlWriter.WriteAttributeString("InitialCatalog", this.initialCatalogField);
		xmlWriter.WriteAttributeString("PersistSecurityInfo", this.persistSecurityInfoField);
		xmlWriter.WriteAttributeString("UserID", this.userIDField);
		xmlWriter.WriteAttributeString("Password", this.passwordField);
		xmlWriter.WriteEndElement();
    }

    public string WriteXml()
    {
	    // Builds the element in memory as UTF-16, then flushes, rewinds and reads the bytes back
	    // as text with the same encoding; the writer is closed only after the text has been read.
	    System.IO.MemoryStream ms = new System.IO.MemoryStream(1024);
        QuanoLix.AlfaXmlWriter xmlWriter = new QuanoLix.AlfaXmlWriter( ms, System.Text.Encoding.Unicode);
		
	    xmlWriter.WriteStartElement("ConnectionString");
    	xmlWriter.WriteAttributeString("DataSource", this.dataSourceField);
	    xmlWriter.WriteAttributeString("InitialCatalog", this.initialCatalogField);
	    xmlWriter.WriteAttributeString("PersistSecurityInfo", this.persistSecurityInfoField);
	    xmlWriter.WriteAttributeString("UserID", this.userIDField);
	    xmlWriter.WriteAttributeString("Password", this.passwordField);
	  xmlWriter.WriteEndElement();
			  
	    xmlWriter.Flush();
        ms.Position = 0;
        System.IO.StreamReader st = new System.IO.StreamReader(ms, System.Text.Encoding.Unicode);
        string str = st.ReadToEnd();
        xmlWriter.Close();
        return str;
    }	
	
  }//class ConnectionString
}//namespace BellaTra
