using System;
using System.Xml;
using System.Drawing;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// A release status with its display properties.
	/// </summary>
	public class AlfaReleaseStatus
	{
		public static string XMLTAG = "Status";

		private string name = "";
		private string hint = "";
		private Color fgColor = Color.Transparent;
		private Color bgColor = Color.Transparent;
		private Color brColor = Color.White;

		public static Color DefaultFgColor = Color.White;
		public static Color DefaultBgColor = Color.Transparent;

		private string uiStyle;

		public AlfaReleaseStatus()
		{
		}

		public AlfaReleaseStatus(string aName)
		{
			name = aName;
		}

		public AlfaReleaseStatus(AlfaReleaseStatus aStatus)
		{
			Set (aStatus);
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Hint
		{
			get { return hint; }
			set { hint = value; }
		}

		public Color FgColor
		{
			get { return fgColor; }
			set { fgColor = value; }
		}

		public Color BgColor
		{
			get { return bgColor; }
			set { bgColor = value; }
		}

		public Color BorderColor
		{
			get { return brColor; }
			set { brColor = value; }
		}

		public string UIStyle
		{
			get { return uiStyle; }
			set { uiStyle = value; }
		}

		/// <summary>
		/// Copies all data members from aStatus to the current object.
		/// </summary>
		/// <param name="aStatus">The status to copy from</param>
		public void Set(AlfaReleaseStatus aStatus)
		{
			name = aStatus.name;
			hint = aStatus.hint;
			fgColor = aStatus.fgColor;
			bgColor = aStatus.bgColor;
			brColor = aStatus.brColor;
			uiStyle = aStatus.uiStyle;
		}
	
		/// <summary>
		/// Deserializes a XML element and sets the appropriate datamembers
		/// </summary>
		/// <param name="reader">XmlTextReader positioned in a ReleaseStatus element</param>
		public void ReadXml(XmlTextReader reader)
		{
			// Unknown attributes are ignored. Name, Hint and UIStyle are trimmed, but colour
			// values are passed to ColorTranslator as read.
			for (int i=0; i<reader.AttributeCount;i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "Name": name = reader.Value.Trim(); break;
					case "Hint": hint = reader.Value.Trim(); break;
					case "BackColor": 
						// A colour value that cannot be parsed is only logged, and the colour
						// keeps its previous value.
						try
						{
							bgColor = ColorTranslator.FromHtml(reader.Value); 
						}
						catch (Exception ex)
						{							
							LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
						}
						break;

					case "ForeColor":
                        try
                        {
                            fgColor = ColorTranslator.FromHtml(reader.Value);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                        }
                        break;

					case "UIStyle": uiStyle = reader.Value.Trim(); break;
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			// Skips the element's content up to the first end tag, so the reader is left on an
			// EndElement.
			while (reader.Read())
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
		}
	}

	public class AlfaReleaseStatusArray : QuanoLix.AlfaObjectArray
	{
		public AlfaReleaseStatusArray() : base (2) {}
		public AlfaReleaseStatusArray(int aSize) : base (aSize) {}
		
		/// <summary>
		/// True for an empty array. A status whose ForeColor was never read keeps its initial
		/// Transparent foreground, which differs from DefaultFgColor, so it makes this return
		/// false.
		/// </summary>
		public bool OnlyDefaultColorsDefined()
		{
			for (int i=0;i<Count;i++)
				if ((this[i].BgColor != AlfaReleaseStatus.DefaultBgColor) ||
					(this[i].FgColor != AlfaReleaseStatus.DefaultFgColor))
						return false;
			return true;
		}

		public new AlfaReleaseStatus this[int index]
		{
			get
			{
				return (AlfaReleaseStatus)base[index];
			} 
			set
			{
				base[index] = value;
			} 
		}
		/// <summary>
		/// Finds aName in the array and returns the AlfaReleaseStatus associated with
		/// it. If no match is found, null is returned.
		/// </summary>
		/// <param name="aName">Name to match</param>
		/// <returns>AlfaReleaseStatus object associated with the correct name</returns>
		public AlfaReleaseStatus FindByName(string aName)
		{
			for (int i=0;i<Count;i++)
			{
				if (this[i].Name == aName)
					return this[i];
			}
			return null;
		}
	
		/// <summary>
		/// Adjoins the object aStatus as part of the array if not existing. 
		/// </summary>
		/// <param name="aStatus">The object to adjoin</param>
		public void Adjoin(AlfaReleaseStatus aStatus)
		{
			// Matching is by exact, case-sensitive name. If a name is listed twice, the first
			// entry wins.
			if (FindByName(aStatus.Name) == null )
				Add (aStatus); 
		}

		/// <summary>
		/// Returns a string array with the names of all statuses
		/// </summary>
		/// <returns>AlfaStrArray with names</returns>
		public AlfaStrArray GetNames()
		{
			AlfaStrArray ret = new AlfaStrArray();
			for (int i=0; i<this.Count;i++)
			{
				ret.Adjoin(this[i].Name);
			}
			return ret;
		}
	}

	/// <summary>
	/// Definition of legal status in a class and the relations between them
	/// </summary>
	public class AlfaReleaseStatusDef
	{
		public static string XMLTAG = "ReleaseStatusDef";
		AlfaStrArray classNames = new AlfaStrArray();
		AlfaReleaseStatusArray statuses= new AlfaReleaseStatusArray();
		string statusSet = "";
		string retiredStatusSet = "";
		string editableStatusSet = "";
		string defaultStatus = "";
		string redefinedStatus = "Redefined";
		string approvedStatus = "Approved";
		string privateStatus = "Private";
		string closedStatus = "Closed";
		AlfaStrArray disableAttributes = new AlfaStrArray();
		System.Collections.Hashtable statusTransHash = new System.Collections.Hashtable();

		public AlfaReleaseStatusDef()
		{
		}

		public AlfaStrArray ClassNames
		{
			get {return classNames;}
		}

		/// <summary>
		/// The status set as a comma seperated string
		/// </summary>
		public string StatusSet
		{
			get {return statusSet;}
		}

		public AlfaReleaseStatusArray Statuses
		{
			get {return statuses;}
		}
		
		/// <summary>
		/// Returns the name of the private status value
		/// </summary>
		public string PrivateStatus  
		{
			get {return privateStatus;}
		}

		public string RetiredStatusSet  
		{
			get {return retiredStatusSet;}
		}

		public string EditableStatusSet  
		{
			get {return editableStatusSet;}
		}

		public string RedefinedStatus  
		{
			get {return redefinedStatus;}
		}

		public System.Collections.Hashtable StatusTransitionsHash  
		{
			get {return statusTransHash;}
		}

		public string DefaultStatus  
		{
			get {return defaultStatus;}
		}

		/// <summary>
		/// The name of the approved status value
		/// </summary>
		public string ApprovedStatus
		{
			get {return approvedStatus;}
		}

        /// <summary>
        /// The name of the closed status value
        /// </summary>
        public string ClosedStatus
        {
            get { return closedStatus; }
        }

		public AlfaStrArray DisableAttributes  
		{
			get {return disableAttributes;}
		}
		
		/// <summary>
		/// Deserializes a XML StatusTransition element 
		/// </summary>
		/// <param name="reader">XmlTextReader positioned in a StatusTransition element</param>
		void ReadStatusTransition(XmlTextReader reader)
		{
			string to = "";
			string from = "";
			bool bFrom = false;

			for (int i=0; i<reader.AttributeCount;i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "ToStatus": to = reader.Value; break;
					case "FromStatuses": from = reader.Value; bFrom = true; break;
				}
			}
			// The transition is ignored when ToStatus is missing or empty, or when FromStatuses is
			// absent. "any" to "any" is ignored too.
			if (to != "" && bFrom)
			{
				// Check for any definitions
				if (!(from == "any" && to == "any"))
				{
					// "any" expands to statusSet as it stands while the element is read. That is
					// the StatusSet attribute only, because Status elements are merged into
					// statusSet in the finally block.
					if (from == "any")
						from = statusSet;
					if (to == "any")
						AdjoinToAnyStatusTransition(from);
					else
						AdjoinStatusTransition(to, from);
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
		}

		/// <summary>
		/// Adds an entry to the status transition table.
		/// </summary>
		/// <param name="toStatus">target status</param>
		/// <param name="fromStatuses"> comma-separated list of possible source status</param>
		void AdjoinStatusTransition(string toStatus, string fromStatuses)
		{
			// A later transition with the same target replaces the earlier one rather than merging
			// with it. For example, To="Approved" From="Private" followed by To="Approved"
			// From="Closed" leaves only Closed.
			if (statusTransHash.Contains(toStatus))
				statusTransHash[toStatus] = new AlfaStrArray (fromStatuses, ',');
			else
				statusTransHash.Add(toStatus, new AlfaStrArray(fromStatuses, ','));
		}

		/// <summary>
		/// Adjoins the fromStatuses to all existing toStatus
		/// </summary>
		/// <param name="fromStatuses">comma-separated list of possible source status</param>
		void AdjoinToAnyStatusTransition(string fromStatuses)
		{
			AlfaStrArray arr = new AlfaStrArray (statusSet, ',');
			for (int i=0;i<arr.Count;i++)
				AdjoinStatusTransition(arr[i], fromStatuses);
		}
		
		/// <summary>
		/// Deserializes a XML element and sets the appropriate datamembers
		/// </summary>
		/// <param name="reader">XmlTextReader positioned in a ReleaseStatus element</param>
		public void ReadXml(XmlTextReader reader)
		{
			// Only statuses and statusSet are reset here. The other sets and status names keep
			// their values from an earlier read when their attribute is absent.
			statuses.Clear();
			statusSet = "";
			try
			{
				for (int i=0; i<reader.AttributeCount;i++)
				{
					reader.MoveToAttribute(i);
					switch (reader.Name)
					{
						case "ClassNames": classNames = new AlfaStrArray (reader.Value, ','); break;
						
						case "StatusSet": 
							statusSet = reader.Value.Trim(); 
							// Adjoin any statuses to the statuses array
							if (statusSet == "") 
								break;
							AlfaStrArray sArr = new AlfaStrArray (statusSet, ',');
							for (int j=0; j < sArr.Count;j++)
							{
								AlfaReleaseStatus st = new AlfaReleaseStatus (sArr[j]);
								statuses.Adjoin (st);
							}
							break;
						case "PrivateStatus": privateStatus = reader.Value; break;
						case "RetiredStatusSet":  retiredStatusSet = reader.Value; break;
						case "EditableStatusSet": editableStatusSet = reader.Value; break;
						case "RedefinedStatus": redefinedStatus = reader.Value; break;
						case "DefaultStatus": defaultStatus = reader.Value; break;
						case "ApprovedStatus": approvedStatus = reader.Value; break;
						case "ClosedStatus": closedStatus = reader.Value; break;
						case "DisableAttributes":  disableAttributes = new AlfaStrArray (reader.Value, ','); break;
					}
					// Runs after every attribute, so these fall back to the StatusSet attribute
					// value only while they are still empty. An explicit attribute that comes
					// later overwrites the fallback.
					if (editableStatusSet == "")
						editableStatusSet = statusSet;
					if (retiredStatusSet == "")
						retiredStatusSet = statusSet;
				}
				reader.MoveToElement();
				if (reader.IsEmptyElement)
					return;
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						// AlfaReleaseStatus.ReadXml consumes the Status element up to its own end
						// tag. The next EndElement seen here therefore closes this element.
						case XmlNodeType.Element:
							if (reader.Name == "StatusTransition")
								ReadStatusTransition (reader);
							if (reader.Name == AlfaReleaseStatus.XMLTAG)
							{
								AlfaReleaseStatus st = new AlfaReleaseStatus();
								st.ReadXml (reader);
								AlfaReleaseStatus st2 = statuses.FindByName (st.Name);
								// A status already listed in StatusSet gets all its members
								// overwritten by the Status element. A status with a new name is
								// appended.
								if (st2 != null)
									st2.Set(st);
								else
									statuses.Add (st);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				// Set the statuses correctly according to the Status array.
				AlfaStrArray status = statuses.GetNames();
				statusSet = status.ToCommaString();
			}
		}

		/// <summary>
		/// Returns a list of statuses that are allowed to transform to aStatus
		/// </summary>
		/// <param name="aStatus">Target status</param>
		public AlfaStrArray GetFromStatuses(string aStatus)
		{
			// A status with no transition entry can be reached from every status in statusSet.
			if (statusTransHash.Contains(aStatus))
				return (AlfaStrArray) statusTransHash[aStatus];
			return new AlfaStrArray (statusSet, ',');
		}

		/// <summary>
		/// Returns an array of all non retired statuses
		/// </summary>
		public AlfaStrArray GetNonRetiredStatuses()
		{
			// When RetiredStatusSet was never given, it equals statusSet and the result is empty.
			AlfaStrArray reArr = new AlfaStrArray (retiredStatusSet, ',');

			return new AlfaStrArray (statusSet, ',').Difference (reArr);
		}


		/// <summary>
		/// Returns a list of statuses that can be reached by changing from a given status.
		/// Is used to assist UI applications that doesn't support a list of statuses to select
		/// after a status transition.
		/// </summary>
		/// <param name="aFromStatus">Status to transform from</param>
		/// <returns>AlfaStrArray with statusnames</returns>
		public AlfaStrArray GetChangeToStatusSet(string aFromStatus)
		{
			AlfaStrArray fromStat = new AlfaStrArray();
			fromStat.Add (aFromStatus);
			return GetChangeToStatusSet(fromStat);
		}


		/// <summary>
		/// Calculates all statuses that can be reached from the set fromStats
		/// of statuses.
		/// </summary>
		/// <param name="fromStats">AlfaStrArray of name of statuses that we change from</param>
		/// <returns>AlfaStrArray wiht name of statuses</returns>
		public AlfaStrArray GetChangeToStatusSet(AlfaStrArray fromStats)
		{
			// A target is kept only if every status in fromStats may change to it. An empty
			// fromStats therefore yields every status. For example, with statusSet
			// "Private,Approved,Closed" and the single transition To=Closed From=Approved,
			// {Private} yields Private and Approved.
			AlfaStrArray allStats = new AlfaStrArray (statusSet, ',');
			AlfaStrArray newStats = new AlfaStrArray();
			for (int i = 0; i < allStats.Count; i++)
			{
				string toStat = allStats[i];
				int j = 0;
				AlfaStrArray allFromStats = GetFromStatuses (toStat);
				for (j = 0; j < fromStats.Count; j++)
				{
					string fromStat = fromStats[j];
					if (allFromStats.IndexOf (fromStat) == -1)
						break;
				}
				if (j == fromStats.Count)
					newStats.Add(toStat);
			}
			return newStats;
		}
	}
}
