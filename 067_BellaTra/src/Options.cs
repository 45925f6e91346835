/*
 * Holds the settings for a profiling run (names, page, client count, sleep and restart times, a
 * logging switch, a database connection and a list of use cases) and loads them from an XML file
 * or reader. ReadXml(string) opens a file under the application base directory and hands the root
 * element to ReadXml(XmlReader), which takes its attributes and then builds PrfUseCase and
 * ConnectionString objects from child elements. The WriteXml overloads emit an Options element,
 * either as a standalone string or into a caller's writer, where the use cases are wrapped in an
 * XML comment. GetTimeString and GetTime turn a TimeSpan into text or seconds.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using QuanoLix;
using System.IO;


namespace BellaTra
{
  /// <summary>
  /// Class for profiler Options.	
  /// </summary>
  public class Options
  {
	  private string aspx = "" ;		
	  public string Name
	  {
		get	
		{
			return this._Name;		
		}
		set
		{
			this._Name = value;
		}
	  }	  
	  public string UserName
	  {
		get	
		{
			return this._UserName;		
		}
		set
		{
			this._UserName = value;
		}
	  }
	  public string Profile
	  {
		get	
		{
			return this._Profile;		
		}
		set
		{
			this._Profile = value;
		}
	  }		
	  public string Aspx
	  {
		get	
		{
			return this.aspx;		
		}
		set
		{
			this.aspx = value;
		}
	  }	
	  /// <summary>
	  /// The default of 4 clients holds when the XML has no ClientsCount attribute.
	  /// </summary>
	  private int clientsCount=4 ;		
	  public int ClientsCount
	  {
		get	
		{
			return this.clientsCount;		
		}
		set
		{
			this.clientsCount = value;
		}
	  }
	  public double SleepTime
	  {
		get	
		{
			return this._SleepTime;		
		}
		set
		{
			this._SleepTime = value;
		}
	  }
	  public int RestartTime
	  {
		get	
		{
			return this._RestartTime;		
		}
		set
		{
			this._RestartTime = value;
		}
	  }
	  
	 

	/// <summary>
	/// Holds PrfUseCase objects; ReadXml clears it before adding those found in the XML.
	/// </summary>
	private ArrayList useCases = new ArrayList();
	public ArrayList UseCases
	{
		get
		{
			return this.useCases;
		}
		set
		{
			this.useCases = value;
		}
	}  
	  
	private ConnectionString connection;
	public ConnectionString Connection
	{
		get
		{
			return this.connection;
		}
		set
		{
			this.connection = value;
		}
	}  
	  
      private bool _DoNotLog = false;
      
	  public bool DoNotLog
	  {
		get	
		{
			return this._DoNotLog;		
		}
		set
		{
			this._DoNotLog = value;
		}
	  }
	  
	
	/// <summary>
	/// Defaults that stay in place when the matching attribute is missing from the XML.
	/// </summary>
	private string _UserName = "BRIRITOR" ;
    private string _Profile = "";
    private string _Name = "";
	private double _SleepTime = 3;
	private int _RestartTime =0;
	    
		
	public void ReadXml(XmlReader reader)
	{

		// Each continue jumps to the next attribute, and names not listed are ignored. Numeric and
		// boolean values go through XmlConvert, so a malformed value such as ClientsCount="four"
		// throws a FormatException and stops the load.
		for (int i = 0; i < reader.AttributeCount; i ++)
		{
			reader.MoveToAttribute(i);
			switch(reader.Name)
			{
			case "Name": this._Name					 = reader.Value;continue;
			case "UserName": this._UserName					 = reader.Value;continue;
			case "Profile": this._Profile					 = reader.Value;continue;
			case "Aspx": this.aspx					 = reader.Value;continue;
			case "ClientsCount": this.clientsCount	 = XmlConvert.ToInt32(reader.Value);continue ;
			case "SleepTime": this._SleepTime	 = XmlConvert.ToDouble(reader.Value);continue ;
			case "RestartTime": this._RestartTime	 = XmlConvert.ToInt32(reader.Value);continue ;
			case "DoNotLog": this._DoNotLog	 = XmlConvert.ToBoolean(reader.Value);continue ;
			}
		}

	    reader.MoveToElement();

	    if( reader.IsEmptyElement )	return;
	    
	    // Clearing here means reading twice does not accumulate use cases; an empty Options
	    // element returns before this line and keeps the old list.
	    this.useCases.Clear(); 
		while( reader.Read() )
		{
			switch (reader.NodeType)
			{
				case XmlNodeType.Element:
					if (reader.Name=="UseCase") 
					{
						PrfUseCase useCase=new PrfUseCase();
						useCase.ReadXml(reader);
						useCases.Add(useCase);	   		    
					}
					if (reader.Name=="ConnectionString") 
					{
						// A second ConnectionString child replaces the object built from the
						// first.
						this.connection = new ConnectionString();
						this.connection.ReadXml(reader);
					}
					break;	   
				// The first end tag met ends the reading of the Options element.
				case XmlNodeType.EndElement:
					return ;
			}		
		}       
        
    }
    public void ReadXml(string aFileName)
    {
		        
	  XmlTextReader reader = null;
	  try{
		  
		// The name is joined to the base directory by plain string concatenation, so it is taken
		// as a relative path.
		aFileName = AppDomain.CurrentDomain.BaseDirectory + aFileName;
		reader = new XmlTextReader(aFileName);
		// With no resolver, external entities and DTD references are not fetched.
		reader.XmlResolver = null;
		// The first element met is the root, which ReadXml(XmlReader) handles together with its
		// children; the finally block closes the file even when parsing throws.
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
	  finally
	  {
		  if (reader != null) reader.Close();
	  }    
    }
	
	

	/// <summary>
	/// Hours and days are dropped and milliseconds may take three digits: 1 min 2 s 345 ms gives
	/// "01:02:345", while 1 min 2 s 7 ms gives "01:02:07".
	/// </summary>
	public static string GetTimeString(TimeSpan aSpan)
	{
		return aSpan.Minutes.ToString("D2")+":"+
			aSpan.Seconds.ToString("D2")+":"+
			aSpan.Milliseconds.ToString("D2");

	}

	/// <summary>
	/// Uses the same components as GetTimeString, expressed in seconds: 1 min 2 s 345 ms gives
	/// 62.345, and a span of 1 h 5 s gives 5.
	/// </summary>
	public static double GetTime(TimeSpan aSpan)
	{
		return aSpan.Minutes*60+aSpan.Seconds+aSpan.Milliseconds/1000.0;

    }

    private static bool ParseConfiguration()
    {
      return true; 
    }

    /// <summary>
    /// Profile, RestartTime and DoNotLog are not written, so reading this output back leaves them
    /// at their defaults. Connection must be set, or the call throws NullReferenceException.
    /// </summary>
    public string WriteXml()
    {
	    System.IO.MemoryStream ms = new System.IO.MemoryStream(1024);
        QuanoLix.AlfaXmlWriter xmlWriter = new QuanoLix.AlfaXmlWriter( ms, System.Text.Encoding.Unicode);
		if (Options.ParseConfiguration())
		{
			xmlWriter.WriteStartElement("Options");
			xmlWriter.WriteAttributeString("Name",this._Name);	
			xmlWriter.WriteAttributeString("Aspx",this.aspx);		
			xmlWriter.WriteAttributeString("UserName",this._UserName);		
			// XmlConvert writes the value independently of the current culture, matching how it is
			// read back.
			xmlWriter.WriteAttributeString("SleepTime",XmlConvert.ToString(this._SleepTime));		
			xmlWriter.WriteAttributeString("ClientsCount",this.clientsCount.ToString());		
			this.Connection.WriteXml(xmlWriter);
			foreach(PrfUseCase useCase in this.useCases)
			{
			  useCase.WriteXml(xmlWriter);
			}
		  
		  xmlWriter.WriteEndElement();	
		}
		else
		{
			xmlWriter.WriteStartElement("Profiler");
		    xmlWriter.WriteEndElement();
		}			
		xmlWriter.Flush();
        ms.Position = 0;
        System.IO.StreamReader st = new System.IO.StreamReader(ms, System.Text.Encoding.Unicode);
        string str = st.ReadToEnd();
        xmlWriter.Close();
        return str;
    }	
	
	internal void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
	{
		if (Options.ParseConfiguration())
		{
			xmlWriter.WriteStartElement("Options");
			xmlWriter.WriteAttributeString("Name",this._Name);	
			xmlWriter.WriteAttributeString("Aspx",this.aspx);		
			xmlWriter.WriteAttributeString("UserName",this._UserName);		
			xmlWriter.WriteAttributeString("SleepTime",XmlConvert.ToString(this._SleepTime));		
			xmlWriter.WriteAttributeString("ClientsCount",this.clientsCount.ToString());		
			this.Connection.WriteXml(xmlWriter);
			// Raw text wraps the use cases in an XML comment, so a later ReadXml of this output
			// sees no UseCase elements and ends with an empty list.
			xmlWriter.WriteRaw("\r\n<!--  Only for Information\r\n");
			foreach(PrfUseCase useCase in this.useCases)
			{
			  useCase.WriteXml(xmlWriter);
			}
			xmlWriter.WriteRaw("\r\n-->\r\n");
			xmlWriter.WriteEndElement();
		}
		else
		{
			xmlWriter.WriteStartElement("Options");
		    xmlWriter.WriteEndElement();
		}			
		// Flushes but does not close, since the caller owns the writer.
		xmlWriter.Flush();
    }	
	
	

    /// <summary>
    /// Builds a semicolon-separated connection string from the Connection parts, appended as they
    /// are without quoting: DataSource srv and InitialCatalog db give "Data Source=srv;Initial
    /// Catalog=db;Persist Security Info=...". Throws if Connection is null.
    /// </summary>
    public string ConnectionString
    {
      get
      {
        System.Text.StringBuilder sb = new System.Text.StringBuilder(512);
        sb.Append("Data Source=");
        sb.Append(this.connection.DataSource);
        sb.Append(";Initial Catalog=");
        sb.Append(this.connection.InitialCatalog);
        sb.Append(";Persist Security Info=");
        sb.Append(this.connection.PersistSecurityInfo);
        sb.Append(";User ID=");
        sb.Append(this.connection.UserID);
        sb.Append(";Password=");
        sb.Append(this.connection.Password);
        return sb.ToString();
      }
    }
  }
}
