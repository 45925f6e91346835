/*
 * Stores per-user assignment options as XML in the configuration database. AssignmentUserOptions
 * keeps three settings with defaults (reminders off, both periods 5) and parses them from, or
 * writes them to, the attributes of an AssignmentOptions element. AssignmentUserConfigManager
 * reads or writes that string for a user under object name AssignmentOptions and type Assignment,
 * and hands back defaults when nothing is stored.
 */
namespace ITPlanSolution
{
	/// <summary>
	/// User options for assignments
	/// </summary>
	public class AssignmentUserOptions
	{
		private bool bReminderNotifications = false;
		private int reminderPeriod = 5;
		private int sentHighlightingPeriod = 5;

		public AssignmentUserOptions()
		{}

		public bool ReminderNotifications
		{
			get { return this.bReminderNotifications; }
			set { this.bReminderNotifications = value; }
		}

		public int ReminderPeriod
		{
			get { return this.reminderPeriod; }
			set { this.reminderPeriod = value; }
		}
		
		public int SentHighlightingPeriod
		{
			get { return this.sentHighlightingPeriod; }
			set { this.sentHighlightingPeriod = value; }
		}

		/// <summary>
		/// An empty string keeps the defaults; otherwise every AssignmentOptions element found in
		/// the text is applied in order, so a later one overrides attributes set by an earlier one.
		/// </summary>
		public void ReadXml(string aXmlDef)
		{
			if( aXmlDef == "" )
				return;

			System.Xml.XmlTextReader reader = null;
			System.IO.StringReader sr = null;
			try
			{
				sr = new System.IO.StringReader(aXmlDef);
				reader = new System.Xml.XmlTextReader(sr);
				reader.XmlResolver = null;

				while (reader.Read())
				{
					if( reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "AssignmentOptions")
					{
						ReadXml(reader);
					}
				}
			}
			finally
			{
				if (sr != null) { sr.Close(); }
				if (reader != null) { reader.Close(); }
			}
		}

		/// <summary>
		/// Reads the attributes of the element the reader is on and ignores unknown names; a value
		/// XmlConvert cannot parse throws out of this method, leaving attributes already read
		/// applied. MoveToElement puts the reader back on the element so the caller's Read loop
		/// continues from there.
		/// </summary>
		public void ReadXml(System.Xml.XmlTextReader reader)
		{
			for(int i = 0; i < reader.AttributeCount; i++ ) 
			{
				reader.MoveToAttribute(i);
				if( reader.Name == "ReminderNotifications" )
				{
					this.bReminderNotifications = System.Xml.XmlConvert.ToBoolean(reader.Value);
				}
				else if( reader.Name == "ReminderPeriod" )
				{
					reminderPeriod = System.Xml.XmlConvert.ToInt32(reader.Value);
				}
				else if( reader.Name == "SentHighlightingPeriod" )
				{
					sentHighlightingPeriod = System.Xml.XmlConvert.ToInt32(reader.Value);
				}
			}

			reader.MoveToElement();
		}

		/// <summary>
		/// Uses the same three attribute names ReadXml looks for, so the output round-trips through
		/// ReadXml.
		/// </summary>
		public void WriteXml(QuanoLix.AlfaXmlWriter writer )
		{
			writer.WriteStartElement("AssignmentOptions");
			writer.WriteAttributeString("ReminderPeriod", System.Xml.XmlConvert.ToString(reminderPeriod) );
			writer.WriteAttributeString("SentHighlightingPeriod", System.Xml.XmlConvert.ToString(sentHighlightingPeriod) );
			writer.WriteAttributeString("ReminderNotifications", System.Xml.XmlConvert.ToString(this.bReminderNotifications) );
			writer.WriteEndElement();
		}

		public string GetXmlString()
		{	
			System.IO.MemoryStream stream = new System.IO.MemoryStream(1024);

			QuanoLix.AlfaXmlWriter writer = null;
			// Any failure while writing yields an empty string, which GetAssignmentOptions treats
			// as nothing stored.
			try
			{
				writer = new QuanoLix.AlfaXmlWriter(stream, System.Text.Encoding.UTF8);
				this.WriteXml(writer);
				writer.Flush();
			}
			catch
			{
				if (writer != null)
				{
					writer.Close();
				}
				return "";
			}

			// Writing left the stream positioned at its end; without rewinding, ReadToEnd would
			// return nothing.
			stream.Position = 0;
			System.IO.StreamReader reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8);

			string xmlDef;
			xmlDef = reader.ReadToEnd();
			reader.Close();

			return xmlDef;
		}
	}

	public class AssignmentUserConfigManager
	{
		protected AlfaCore.IAlfaContext cntx;
		protected string objTypeName = "";

		/// <summary>
		/// Constructor.
		/// </summary>
		public AssignmentUserConfigManager(AlfaCore.IAlfaContext aCntx)
		{
			cntx = aCntx;
      // Used as the object type key for every read and write through POConfigurationManager.
      objTypeName = "Assignment";
		}

		/// <summary>
		/// Gets the AssignmentOptions as an object
		/// </summary>
		public AssignmentUserOptions GetAssignmentOptions()
		{
			string xmlStr = this.ReadUserConfig(this.cntx.ModelSource.User.Reference, "AssignmentOptions" );
			AssignmentUserOptions options = new AssignmentUserOptions();
			if (xmlStr != "")
			{
				options.ReadXml(xmlStr);
			}
			return options;
		}

		/// <summary>
		/// Writes the AssignmentOptions to database
		/// </summary>
		public void WriteAssignmentOptions(AssignmentUserOptions anOptions)
		{
			string xmlStr = anOptions.GetXmlString();
			this.WriteUserConfig(this.cntx.ModelSource.User.Reference, "AssignmentOptions", xmlStr);
		}

		/// <summary>
		/// Gets the AssignmentOptions as an object
		/// </summary>
		public AssignmentUserOptions GetAssignmentOptions(QuanoLix.AlfaReference anUser)
		{
			string xmlStr = this.ReadUserConfig(anUser, "AssignmentOptions" );
			AssignmentUserOptions options = new AssignmentUserOptions();
			if (xmlStr != "")
			{
				options.ReadXml(xmlStr);
			}
			return options;
		}

		/// <summary>
		/// When ExpandManager is present, the empty reference is used as the user key instead of
		/// anUser, so every user reads the same record; WriteUserConfig picks the key the same way,
		/// keeping reads and writes paired.
		/// </summary>
		public virtual string ReadUserConfig(QuanoLix.AlfaReference anUser, string anObjName)
		{
			string theUser = "";
			if (this.cntx.ModelSource.ExpandManager != null)
				theUser = QuanoLix.AlfaReference.Empty.ToString(); 
			else
				theUser = anUser.ToString();
			return this.cntx.ModelSource.POConfigurationManager.ReadFromDB(theUser, anObjName, this.objTypeName);
		}

		public virtual void WriteUserConfig(QuanoLix.AlfaReference anUser, string anObjName, string anObjConf)
		{
			string theUser= "";
			if (this.cntx.ModelSource.ExpandManager != null)
				theUser = QuanoLix.AlfaReference.Empty.ToString(); 
			else
				theUser = anUser.ToString();
			this.cntx.ModelSource.POConfigurationManager.WriteToDB(theUser, anObjName, this.objTypeName, anObjConf);
		}
	}
}
