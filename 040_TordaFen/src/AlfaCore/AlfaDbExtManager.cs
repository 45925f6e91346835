/*
 * Keeps the list of database views defined for a model source, and a cached list of restricted
 * database users. Views are loaded from the ALFA_DB_EXT class in SEQ_ORDER order and can be merged
 * in from another manager. SaveIntoDatabase drops and recreates each view in the database, then
 * stores its definition. Views removed by MergeContent or RemoveConfiguration wait in
 * RemovedObjects until that save deletes them. Restricted users live in one static list, filled
 * through ReadXml from an XML object in ALFA_GUIDEF and refreshed at most every 300 seconds;
 * GetDbUser picks one of them for a user and request type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
	public class AlfaDbExtManager:IAlfaXmlSerializable
	{
		public const string CLASS_DBVIEW = "ALFA_DB_EXT";
		public const string XMLTAG = "DatabaseUsers";

		/// <summary>
		/// The index of each view in this list becomes its SEQ_ORDER when SaveIntoDatabase writes
		/// it.
		/// </summary>
		public AlfaDbViewArray Views { get; set; }=new AlfaDbViewArray();

        [Newtonsoft.Json.JsonIgnore]
        public AlfaDbViewArray RemovedObjects=new AlfaDbViewArray();

		protected AlfaModelSource ms;

        [Newtonsoft.Json.JsonIgnore]
        public string XmlElementTag { get { return XMLTAG; } }
		public const string XMLOBJECT_DBUSERS="DatabaseUsers";

        public AlfaDbExtManager(AlfaModelSource ms)
        {
            this.ms=ms;
        }

		public void Clear()
		{
			Views.Clear();
		}

		/// <summary>
		/// Copies views from srcManager into Views, matching them by name, and marks each copy
		/// Changed so the next save writes it. With bStandard set, any source view is added or
		/// overwrites the existing one. Without bStandard, only CUSTOM source views are added, and
		/// an existing view is overwritten only when both it and the source view are CUSTOM.
		/// </summary>
		public void MergeContent(AlfaDbExtManager srcManager,bool bReplace,bool bStandard)
		{
			AlfaDbViewArray views=srcManager.Views;

			for(int i=0;i<views.Count;i++)
			{
				AlfaDbView view=views[i];
				// The name indexer returns null when no view has that name, which sends the source
				// view to the add branch.
				AlfaDbView thisView=Views[view.Name];
				if(thisView==null)
				{
					if(bStandard || view.Accessibility==AlfaAccessibility.CUSTOM)
					{
						thisView=new AlfaDbView();
						XmlSerializableUtils.Copy(view,AlfaDbView.XMLTAG,thisView);
						thisView.Changed=true;

						Views.Add(thisView);
					}
				}
				else if (bStandard)
				{
					XmlSerializableUtils.Copy(view,AlfaDbView.XMLTAG,thisView);
					thisView.Changed=true;
				}
				else
				{
					AlfaAccessibility accessibility=thisView.Accessibility;
					if(accessibility!=AlfaAccessibility.Standard)
					{
						if(accessibility==AlfaAccessibility.CUSTOM && view.Accessibility==AlfaAccessibility.CUSTOM)
						{
							XmlSerializableUtils.Copy(view,AlfaDbView.XMLTAG,thisView);
							thisView.Changed=true;
						}
					}
				}


			}

			// With bReplace set, views that are missing from the source are removed: in standard
			// mode those that are not CUSTOM, otherwise those that are CUSTOM. The loop runs
			// backwards so that RemoveAt does not shift items it has not visited yet.
			if(bReplace)
			{
				for(int i=Views.Count-1;i>=0;i--)
				{
					AlfaDbView thisView=Views[i];
					AlfaDbView view=views[thisView.Name];
					if(view==null)
					{
						if((bStandard && thisView.Accessibility!=AlfaAccessibility.CUSTOM) || 
							(!bStandard && thisView.Accessibility==AlfaAccessibility.CUSTOM))
						{
							Views.RemoveAt(i);
							RemoveObject(thisView);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only queues the view for deletion at the next SaveIntoDatabase; it does not take the
		/// view out of Views.
		/// </summary>
		public void RemoveObject(AlfaDbView aView)
		{
			RemovedObjects.Add(aView);
		}

		/// <summary>
		/// Removes every CUSTOM view and queues each one for deletion, walking backwards for the
		/// same reason as in MergeContent.
		/// </summary>
		public void RemoveConfiguration()
		{
			for(int i=Views.Count-1;i>=0;i--)
			{
				AlfaDbView thisView=Views[i];
				if(thisView.Accessibility==AlfaAccessibility.CUSTOM)
				{
					Views.RemoveAt(i);
					RemoveObject(thisView);
				}
			}
		}

		/// <summary>
		/// Replaces Views with the stored definitions, sorted by SEQ_ORDER so that list positions
		/// match the order SaveIntoDatabase writes. RemovedObjects is left untouched.
		/// </summary>
		public void ReadFromDatabase()
		{
			Clear();


			AlfaSql sql=new AlfaSql(CLASS_DBVIEW,"XMLDEF,ISCREATED,SEQ_ORDER","SEQ_ORDER");
			AlfaDataSet ds=ms.GetDataSet(sql);
			
			
			Views=new AlfaDbViewArray(ds.Count);

			for(int i=0;i<ds.Count;i++)
			{
				AlfaDbView view=new AlfaDbView();
				view.ReadFromDatabase(ds,i);

				Views.Add(view);
			}

		}

		/// <summary>
		/// Runs inside an in-memory transaction. The value variable records whether any instance
		/// was written or deleted, and it is passed to EndInMemoryTransaction in the finally block,
		/// so that call also runs after an exception.
		/// </summary>
		public void SaveIntoDatabase()
		{
			ms.StartInMemoryTransaction(true);
            bool value = false;

			try
			{
				for(int i=0;i<Views.Count;i++)
				{

					AlfaDbView view=Views[i];

					// The view is dropped first so that CREATE VIEW can succeed for a view that
					// already exists; DeleteView ignores any error from the drop.
					DeleteView(view);
					bool bWasCreated=view.IsCreated;
					CreateView(view);

					// A view is written when it was edited, when it was never stored (its
					// Reference is empty), or when recreating it changed IsCreated. For example, a
					// query that now fails turns IsCreated from true to false, and that state is
					// saved.
					if(view.Changed || view.Reference.IsEmpty || view.IsCreated!=bWasCreated)
					{

						AlfaInstance anInst=null;

						if(!view.Reference.IsEmpty)
						{
							anInst=ms.GetInstanceForUpdate(view.Reference);
						}
						else
						{
							anInst= ms.Context.CreateInstance(CLASS_DBVIEW);
						}

						
						// The loop index is saved as SEQ_ORDER, so the stored order follows the
						// current list order.
						view.SaveIntoDatabase(anInst,i);

                        value = true;
					}
				}

				// Only removed views that were stored before have an instance to delete; views
				// that were never saved just leave the queue.
				for(int i=0;i<RemovedObjects.Count;i++)
				{
					AlfaDbView view=RemovedObjects[i];
					if(!view.Reference.IsEmpty)
					{
						ms.DeleteInstance(view.Reference);
						DeleteView(view);
                        value = true;

					}
				}

                RemovedObjects.Clear();
			}
			finally
			{
				ms.EndInMemoryTransaction(value, false);
			}
		}

		/// <summary>
		/// Runs CREATE VIEW under the view's TechName, using either its native SQL or the SQL
		/// generated from its AQL, as Type selects. It never throws. IsCreated ends true only when
		/// the execution returns; a failed check or an exception leaves it false and puts the
		/// reason in LastError.
		/// </summary>
		public void CreateView(AlfaDbView aView)
		{
            bool accesDenyPerAlfaSql400Exeption=false;

			try
			{
				// Both are reset first so that an early return or an exception cannot leave the
				// result of an earlier run showing.
				aView.IsCreated=false;
				aView.LastError="";
				if(string.IsNullOrWhiteSpace(aView.Query) && aView.Type == AlfaDbView.Types.NativeSql)
				{
					aView.LastError="Query not defined";

					return;
				}

				if(string.IsNullOrWhiteSpace(aView.AQLQuery) && aView.Type == AlfaDbView.Types.AQL)
				{
					aView.LastError="Query not defined";

					return;
				}

				if(string.IsNullOrWhiteSpace(aView.TechName))
				{
					aView.LastError="Technical name not defined";

					return;
				}

				StringBuilder sb=new StringBuilder();

				// The statement is the header line followed by the query text, for example "CREATE
				// VIEW V1 AS" and then the SELECT on the next line.
				sb.AppendLine("CREATE VIEW "+aView.TechName+" AS");


				if (!string.IsNullOrEmpty(aView.Query) && aView.Type == AlfaDbView.Types.NativeSql)
				{
					sb.AppendLine(aView.Query);

					string sqlText=sb.ToString();

					ms.DB.ExecuteSql(sqlText);
				}

				if (!string.IsNullOrEmpty(aView.AQLQuery) && aView.Type == AlfaDbView.Types.AQL)
				{
					var sqlTextFroeViewed = GetSqlTextForDbViewFromAQLQuery(aView);

                    // This check only sets LastError and the flag; the statement is still
                    // executed. If it then throws, the flag puts the translated text in front of
                    // the exception message.
                    if (aView.AQLQuery.Contains("BRIRITOR_QUERY_400"))
                    {
                        accesDenyPerAlfaSql400Exeption = true;
                        aView.LastError = Tr.Translate("BRIRITOR_QUERY_400 not allowed to create database views.");
                    }

					sb.AppendLine(sqlTextFroeViewed);

					string sqlText=sb.ToString();

					ms.DB.ExecuteSql(sqlText);
				}

				aView.IsCreated=true;

				
			}
			catch(Exception ex)
			{
                if (accesDenyPerAlfaSql400Exeption)
                {
                    aView.LastError = Tr.Translate("BRIRITOR_QUERY_400 not allowed to create database views.") + " " + ex.Message;
                }
                else
                {
                    aView.LastError = ex.Message;
                }
			}
		}

		/// <summary>
		/// Builds the AQL query with the parser chosen for that text and sets ForDbView before
		/// generating the SQL. The view's filter flag and five exclude flags are passed to the
		/// generator.
		/// </summary>
		public string GetSqlTextForDbViewFromAQLQuery(AlfaDbView aView)
		{
			AlfaSqlQuery query=AlfaSqlParser.GetParser(aView.AQLQuery,ms).CreateQuery(aView.AQLQuery);
			query.ForDbView=true;

			return query.GetSqlTextForDbView(aView.FilterShowProperties,aView.ExcludeReferenceProperties,aView.ExcludeBooleanProperties,aView.ExcludeColorProperties,aView.ExcludeIcons,aView.ExcludeLastUpdate);
		}

		/// <summary>
		/// IsCreated is cleared before the drop, so it reads false even when the drop fails; any
		/// exception from the drop is swallowed.
		/// </summary>
		public void DeleteView(AlfaDbView aView)
		{
			try
			{
				aView.IsCreated=false;
				ms.DB.DeleteView(aView.TechName);

			}
			catch(Exception)
			{
			}
		}

        /// <summary>
        /// This cache state for the static Users list is shared by all instances and guarded by
        /// _lockObject. MinValue means no load has been stamped yet.
        /// </summary>
        static DateTime lastUpdate = DateTime.MinValue;
        static int updatePeriod = 300; //5 min in seconds
        static readonly object _lockObject = new();


        static AlfaDbRestrictedUserArray Users = new AlfaDbRestrictedUserArray();

        /// <summary>
        /// Returns the shared static list, reloading it in place when it was never loaded or the
        /// last load is at least updatePeriod seconds old. A call 299 seconds after a load returns
        /// the cached list; a call at 300 seconds reloads it.
        /// </summary>
        public static AlfaDbRestrictedUserArray ReadDbUsersFromDatabase(AlfaModelSource ms)
        {
            lock (_lockObject)
            {

                if (lastUpdate != DateTime.MinValue)
                {
                    TimeSpan timeSpan = DateTime.Now.Subtract(lastUpdate);
                    if (timeSpan.TotalSeconds < updatePeriod)
                    {
                        return Users;
                    }
                }
                // The time is stamped before loading, so a missing object or empty XML also counts
                // as a load and is not retried for 300 seconds. Only an exception resets the
                // stamp, so that the next call retries.
                lastUpdate = DateTime.Now;

                try
                {
                Users.Clear();

                //Find in ALFA_GUIDEF
                AlfaSql sql = new AlfaSql("ALFA_GUIDEF", "CONTENT", "");
                sql.Where = "(AND TYPE = 'XmlObject'" + " NAME = '" + AlfaDbExtManager.XMLOBJECT_DBUSERS + "')";
                AlfaDataSet ds = ms.GetDataSet(sql);
                if (ds.Count == 0) return Users;



                //Get all the data and store it in local objects
                AlfaXmlObject xmlObj = new AlfaXmlObject();

                string xml = ds.GetString(0, "CONTENT");
                if (string.IsNullOrWhiteSpace(xml)) return Users;

                XmlSerializableUtils.ReadXml(xmlObj, "AlfaXmlObject", xml);

                string newXml = "";

                if (string.IsNullOrWhiteSpace(xmlObj.XmlDef)) return Users;

                List<string> arrUserNames = new List<string>();
                List<string> arrRealNames = new List<string>();

                AlfaDbExtManager alfaDbExtManager = new AlfaDbExtManager(ms);

                // Server variables are applied to the stored XML before it is parsed. The manager
                // created above is used only so that its ReadXml adds the users to the static
                // list.
                newXml = ms.ApplyServerVarsToXml(xmlObj.XmlDef, arrUserNames, arrRealNames, false);
                XmlSerializableUtils.ReadXml(alfaDbExtManager, AlfaDbExtManager.XMLTAG, newXml);

                return Users;
                }
                catch
                {
                    lastUpdate = DateTime.MinValue;
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns null for an Undefined type and for reports that are neither Query nor NativeSql.
        /// Otherwise the name comes from the user's permissions for that type, or failing that from
        /// the object's DbRestrictedUser. A name that is found is matched exactly and gives null if
        /// no user has it; only when there is no name at all does the default user for the type
        /// apply.
        /// </summary>
        public static AlfaDbRestrictedUser GetDbUser(AlfaModelSource ms, AlfaUser user, AlfaDbRestrictedUserType aType, IAlfaDbRestrictedObject obj = null)
        {
            if (aType == AlfaDbRestrictedUserType.Undefined) return null;

            if (obj is AlfaReport)
            {
                AlfaReport report = obj as AlfaReport;
                if (report.Type != AlfaReport.Types.Query && report.Type != AlfaReport.Types.NativeSql) return null;
            }

            // The lock is reentrant, so the nested lock in ReadDbUsersFromDatabase does not block
            // on this thread, and the list cannot be refilled between the refresh and the lookup.
            lock (_lockObject)
            {
            ReadDbUsersFromDatabase(ms);
            
            string dbUserName = user.UserPermissions.DbUsers.GetUser(aType);

            if (string.IsNullOrWhiteSpace(dbUserName))
            {
                if (obj != null)
                {
                    dbUserName = obj.DbRestrictedUser;
                }
            }
            if (!string.IsNullOrWhiteSpace(dbUserName))
            {
                return Users.Find(dbUserName);
            }
            else
            {
                return Users.FindDefault(aType);
            }
            }
        }

		#region XmlSerializable members

		
		/// <summary>
		/// Appends each DatabaseUser child element to the static Users list, not to this instance,
		/// and returns at the first end element it meets.
		/// </summary>
		public void ReadXml(XmlReader xmlReader)
		{
			if(xmlReader.IsEmptyElement)return;

			while(xmlReader.Read())
			{
				switch(xmlReader.NodeType)
				{
					case XmlNodeType.Element:
						switch(xmlReader.Name)
						{
							case AlfaDbRestrictedUser.XMLTAG:
								AlfaDbRestrictedUser user=new AlfaDbRestrictedUser();
								user.ReadXml(xmlReader);

                                Users.Add(user);

								break;
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Writes only the views, under an AlfaDbExtensionManager element; the users are not
		/// written.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement("AlfaDbExtensionManager");

			for(int i=0;i<Views.Count;i++)
			{
				Views[i].WriteXml(writer);
			}

			writer.WriteEndElement();
		}
		#endregion


		/// <summary>
		/// Writes a complete UTF-8 document to the file, and closes the writer even when writing
		/// fails.
		/// </summary>
		public void WriteXml(string aFileName)
		{
			AlfaXmlWriter xmlWriter=null;

			try
			{
				xmlWriter = new AlfaXmlWriter(aFileName,Encoding.UTF8);
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteBriritorComment();
				WriteXml(xmlWriter);
				xmlWriter.WriteEndDocument();
			}
			finally
			{
				if(xmlWriter!=null)xmlWriter.Close();
			}
		}

	}
}
