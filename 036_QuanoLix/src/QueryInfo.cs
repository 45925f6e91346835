/*
 * Describes one query found in an owner object (its text, kind, owner, error code and display
 * caption) and round-trips it as a single QueryInfo element whose fields are all attributes.
 * Equality, hashing and ordering are built around Caption, which falls back to the name.
 * QueryInfoArray collects these records. It reads a QueryInfoArray element by creating one
 * QueryInfo per child element and letting it read itself. It writes the records back in list order
 * and can sort itself along with any QueryInfoObject elements it holds.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Text.Json.Serialization;

namespace QuanoLix {
	public class QueryInfo : IAlfaXmlSerializable, IComparable
	{

		QueryInfo.OwnerTypes     ownerType = OwnerTypes.Unknown;
		/// <summary>
		/// Compared by reference in Equals when both sides have one; it is set only through Owner.
		/// </summary>
		object          owner;
		/// <summary>
		/// Set by the constructor or by Parent; neither XML method touches it.
		/// </summary>
		QueryInfoObject parent;

        public string XmlElementTag { get { return "QueryInfo"; } }
	    /// <summary>
	    /// All three enums are written to XML by member name and read back with Enum.Parse, so
	    /// renaming a member breaks existing files, while renumbering one does not.
	    /// </summary>
	    public enum ErrorCodes {
			None,
			NotApplicable,
			ClassNotFoud = 5,
			PropertyNotFound,
			ErrorInQuery,
			Ignored,
			OneForm = 9,
			Error = 10,
			/// New members: kinds of their own that the callers name and no existing member holds.
			NATIVE_SQL_FOUND = 11, scDeprecated = 12,
			}
		/// <summary>
		/// ReadXml never sets state. After a read it keeps its initial NotApplicable until
		/// SetStateFromErrorCode derives it from errCode.
		/// </summary>
		QueryInfo.ErrorCodes state = ErrorCodes.NotApplicable;
		QueryInfo.ErrorCodes errCode = ErrorCodes.NotApplicable;
		
		string complexInfo = "";
		string msg= "";
		string query = "";
		string caption = "";
		AlfaStrArray path = new AlfaStrArray();
		string name ="";

        /// <summary>
        /// Unknown is 1, so default(QueryType), which is 0, is no named member; the field below is
        /// initialized to Unknown explicitly.
        /// </summary>
        public enum QueryType {
            Unknown = 1,
            AQL,
            Native,
            SQLServer = 5,
            Oracle = 6,
        }
        QueryInfo.QueryType type = QueryType.Unknown;

		public enum OwnerTypes {
			Unknown,
			WorkflowObjectQuery = 10,
			WorkflowStepPre,
			WorkflowStepPost,
			}

        //--------------------------------------------------------

        public QueryInfo() { }
        //--------------------------------------------------------

        public QueryInfo(QueryInfoObject aParent) {
			parent = aParent;
			}
		//--------------------------------------------------------


        public QueryInfo.QueryType Type {
            get {
                return type;
            }
            set {
                type = value;
            }
        }
        public QueryInfoObject Parent {
			get {
				return parent;
				}
		set {
			parent = value;
			}
		}
		//--------------------------------------------------------

		public QueryInfo.ErrorCodes State {
			get {
				return state;
				}
		set {
			state = value;
			}
		}
		//--------------------------------------------------------

		public string ComplexInfo {
			get {
				return complexInfo;
				}
		set {
			complexInfo = value;
			}
		}
		//--------------------------------------------------------

		public string Name {
			get {
				return name;
				}
		set {
			name = value;
			}
		}
		//--------------------------------------------------------

		public Object Owner {
			get {
				return owner;
				}
		set {
			owner = value;
			}
		}
		//--------------------------------------------------------

		public QueryInfo.ErrorCodes      ErrCode {
			get {
				return errCode;
				}
		set {
			errCode = value;
			}
		}
		//--------------------------------------------------------

		public QueryInfo.OwnerTypes  OwnerType {
			get {
				return ownerType;
				}
		set {
			ownerType = value;
			}
		}
		//--------------------------------------------------------

		public string Message {
			get {
				return msg;
				}
		set {
			msg = value;
			}
		}
		//--------------------------------------------------------

		public string Caption {
			// Falls back to the name when no caption is set; ToString and sorting both
			// depend on this.
			get {
				if (caption == "")
					return name;
				else
					return caption;
			}
		set{
			caption = value;
			}
		}
		//--------------------------------------------------------

		public string Query {
			get {
				return query;
				}
		set {
			query = value;
			}
		}
        
        //--------------------------------------------------------

        public AlfaStrArray Path {
			get {
				return path;
				}
		set {
			path = value;
			}
		}
		//--------------------------------------------------------


		public void SetStateFromErrorCode() {
			switch (errCode) {
				case ErrorCodes.None:
					state = ErrorCodes.None; break;

				case ErrorCodes.NotApplicable:
					state = ErrorCodes.NotApplicable; break;
		
				default: 
					state = ErrorCodes.ErrorInQuery;
					break;
				}
			}
		//--------------------------------------------------------

		public override bool Equals(object obj) {
          if (obj is QueryInfo) {
                QueryInfo otherQueryInfo = (QueryInfo)obj;
			    if (otherQueryInfo.Owner != null && owner != null)
				    return owner == otherQueryInfo.Owner;
			    else if (name != "" && otherQueryInfo.name != "")
				    return name == otherQueryInfo.name;
			    // Captions fall back to names, so an unnamed item with caption "X" equals an item
			    // named "X" that has no caption.
			    string myVal = ToString();
			    string otherVal = otherQueryInfo.ToString();
                return myVal == otherVal;
                }
            else
                return Object.ReferenceEquals(obj, this);

            }
			
			
		/// <summary>
		/// The caption-or-name value returned here is what both Equals and CompareTo compare.
		/// </summary>
		public override string ToString() {
			return Caption;
			}

        //-------------------------------------------------------------------
        public override int GetHashCode() {
            // Equals may match by owner, name or caption, so no single field keeps hashes consistent.
            return 0;
        }

        //-------------------------------------------------------------------
        public int CompareTo(object obj) {
            if (obj is QueryInfo) {
                QueryInfo aQInfo = (QueryInfo)obj;
                string thisValue = this.ToString();
                string otherValue = aQInfo.ToString();
                return thisValue.CompareTo(otherValue);
            }
            return 0;
        }

        //-------------------------------------------------------------------
        public virtual  void  ReadXml(XmlReader reader) {
			 for (int i =0; i < reader.AttributeCount; i++) {
				reader.MoveToAttribute(i);
				if (reader.Name == "Name") 
					name = reader.Value;
				else if (reader.Name=="Message") 
					msg = reader.Value;
				else if (reader.Name == "Query") 
					query = reader.Value;
				else if (reader.Name == "OwnerType") 
					ownerType = (QueryInfo.OwnerTypes)System.Enum.Parse(typeof(QueryInfo.OwnerTypes), reader.Value);
				else if (reader.Name == "ErrorCodes") 
					errCode = (QueryInfo.ErrorCodes)System.Enum.Parse(typeof(QueryInfo.ErrorCodes), reader.Value);
				else if (reader.Name == "Type")
					type = (QueryInfo.QueryType)Enum.Parse(typeof(QueryInfo.QueryType), reader.Value);
				else {
					// On the first unrecognized attribute it returns to the element and, unless
					// that element is empty, reads forward to the next end tag and returns.
					// Attributes after that one are therefore not read.
					reader.MoveToElement();
			
					if (reader.IsEmptyElement)
						return;
					
					while (reader.Read()) {
						if (reader.NodeType == XmlNodeType.EndElement)
							return;
						}

					}
				}

			}

		//------------------------------------------------------------
		public virtual void  WriteXml(AlfaXmlWriter xmlWriter) {
			xmlWriter.WriteStartElement("QueryInfo");
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Message", msg);
			xmlWriter.WriteAttributeString("Query", query);
			xmlWriter.WriteAttributeString("OwnerType",  System.Enum.GetName(typeof(QueryInfo.OwnerTypes), ownerType));
			xmlWriter.WriteAttributeString("ErrorCodes", System.Enum.GetName(typeof(QueryInfo.ErrorCodes), errCode));
            xmlWriter.WriteAttributeString("Type", Enum.GetName(typeof(QueryInfo.QueryType), type));
            xmlWriter.WriteEndElement();

			}
		//-------------------------------------------------------------------
		}


    public class QueryInfoArray : AlfaObjectArray, IAlfaXmlSerializable {

        public string XmlElementTag { get { return "QueryInfoArray"; } }


        //---------------------------------------------------------------------

        new public QueryInfo this[int index] {

          get {
                return (QueryInfo)base[index];
                }
        set {
              base[index] = value;
              }
        }

        //---------------------------------------------------------------------

        new public Object Find(string aName) {
            int i = IndexOf(aName);
             if (i > -1)
              return (QueryInfo)base[i];
            else
                return null;
           }

        //---------------------------------------------------------------------
        new public void Add (QueryInfoArray anArray) {
            // Appends each element of anArray in order, going through the single-item Add.
            for (int i = 0; i < anArray.Count; ++i)
                Add(anArray[i]);
            }

		/// <summary>
		/// Sorts this level first, then recurses into each element that is a QueryInfoObject.
		/// </summary>
		public void SortRecursively() {
            this.Sort();
            for (int i = 0; i < Count; ++i) {
				if (this[i] is QueryInfoObject)
					((QueryInfoObject)this[i]).SortRecursively();
            }
		}
        //------------------------------------------------------------------

        public void ReadXml(XmlReader xmlReader) {
			// Clearing first means a read replaces the contents rather than merging into them.
			Clear();
			if(xmlReader.IsEmptyElement)
				return;
									
			while (xmlReader.Read()) {
				switch (xmlReader.NodeType) {

					case XmlNodeType.EndElement:
						return;

					case XmlNodeType.Element:
						// A new QueryInfo reads each QueryInfo child and is then appended; other
						// elements are skipped. Elements written by QueryInfo.WriteXml are empty
						// and produce no end tag, so the first EndElement seen here is this
						// array's own.
						if (xmlReader.Name == "QueryInfo") {
							QueryInfo aQueryInfo = new QueryInfo();
							
							aQueryInfo.ReadXml(xmlReader);
							Add(aQueryInfo);
							}
							break;

					}
				}
				
			}

		//-------------------------------------------------------------------

        public void WriteXml(AlfaXmlWriter xmlWriter) {
	        // Each element is written through its virtual WriteXml inside one QueryInfoArray
	        // element. The foreach cast throws if an element is not a QueryInfo.
	        xmlWriter.WriteStartElement("QueryInfoArray");
	        foreach (QueryInfo qInfo in this) {
		        qInfo.WriteXml(xmlWriter);
	        }
	        xmlWriter.WriteEndElement();
        }
        //-------------------------------------------------------------------
    }



}
