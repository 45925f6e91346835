/*
 * Builds a table of one assignment's audit trail for a pageable presentation object. OnGetData
 * queries the audit records whose Assignment matches the object's base reference, ordered by
 * ChangeDate, and parses each record's stored InstanceContent XML back into a data set to recover
 * the name, target date, status and assignee at that point. User references are turned into
 * display names in two lookups: first the distinct change users, then any assignees not found
 * among them. Column captions and widths are set before the result is handed to the presentation
 * object, and an exception is recorded in its ErrorState instead of propagating. GetXmlInstance
 * separately reads such XML into a temporary Assignment instance.
 */
using System;
using System.Xml;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution 
{
	[AlfaClass("PresentationObjectHandler")]
	public class ASMT_AuditTrailDataSet : AlfaExecutable
	{
		public ASMT_AuditTrailDataSet()
		{
		}
	
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				//--- reads audit trail for this Assignment
				AlfaSql sql = new AlfaSql("AssignmentAuditTrail", "Assignment,ChangeDate,ChangeUser,InstanceContent", "ChangeDate");
				sql.Where = "Assignment CONTAINS '" + anObject.BaseReference.ToString() + "'";
				AlfaDataSet dsAuditTrail = this.Cntx.GetDataSet(sql);

				//--- reads names of users in audit trail 
				AlfaRefArray refArray = dsAuditTrail.GetColumnRefArray("ChangeUser");
				refArray.RemoveDuplications();
				AlfaDataSet dsUsers = Cntx.GetDataSet(refArray, "Name,FirstName", ""); 							
																					
				//--- creates data set for audit trail representation
				AlfaDataSet dsAuditInfo = Cntx.CreateDataSet("", "");
				// Column order fixes the indexes used for the captions below: Name 0, TargetDate
				// 1, Status 2, AssignedTo 3, AssignedToRef 4, ChangeDate 5, ChangeUser 6.
				dsAuditInfo.AddColumn("Name", AlfaValueType.String, true); //read from instance content
				dsAuditInfo.AddColumn("TargetDate", AlfaValueType.DateTime, true); //read from instance content
				dsAuditInfo.AddColumn("Status", AlfaValueType.String, true); //read from instance content		
				dsAuditInfo.AddColumn("AssignedTo", AlfaValueType.String, true); //read from instance content as "Name || FirstName"
				dsAuditInfo.AddColumn("AssignedToRef", AlfaValueType.Reference, false);
				dsAuditInfo.AddColumn("ChangeDate", AlfaValueType.DateTime, true);
				dsAuditInfo.AddColumn("ChangeUser", AlfaValueType.String, true);

				//--- adds data set rows from instance content
				AlfaRefArray refArrayForUsersToShow = new AlfaRefArray();
				for (int i = 0; i < dsAuditTrail.Count; i++)
				{
					// One output row is added per audit record even when its XML yields no rows;
					// such a row gets only ChangeDate and ChangeUser.
					AlfaDataSetRow dsRow = dsAuditInfo.AddEmptyRow(anObject.BaseReference);

					//--- read values from instance content
					string sInstContent = dsAuditTrail.GetString(i, "InstanceContent");
					AlfaDataSet dsAssignData = AlfaDataSet.CreateFromXml(Cntx.ModelSource, sInstContent);
					// Only the first row of the parsed content is read.
					if (dsAssignData.Count > 0)
					{
						dsAuditInfo.SetValue(dsRow, "Name", dsAssignData.GetValue(0, "Name"));
						dsAuditInfo.SetValue(dsRow, "TargetDate", dsAssignData.GetValue(0, "TargetDate"));
						dsAuditInfo.SetValue(dsRow, "Status", dsAssignData.GetValue(0, "Status"));	

						//--- translate AssignedTo from reference to user name   
						AlfaReference refUser = dsAssignData.GetReference(0, "AssignedTo");
						if (!refUser.IsEmpty)
						{
							int iUserRow = dsUsers.Rows.IndexOf(refUser);
							if (iUserRow != -1)
							{
								dsAuditInfo.SetValue(dsRow, "AssignedTo", dsUsers.GetRefImage(iUserRow, " "));
							}
							else
							{
								// An assignee missing from the change-user lookup is parked as a
								// reference in AssignedToRef and queued for the second lookup, so
								// AssignedTo stays empty until then.
								dsAuditInfo.SetValue(dsRow, "AssignedToRef", refUser);
								refArrayForUsersToShow.Adjoin(refUser);
							}
						}
					}

					//--- translate ChangeUser from reference to user name   
					AlfaReference refUserInfo = dsAuditTrail.GetReference(i, "ChangeUser");
					if (!refUserInfo.IsEmpty)
					{
						// A change user missing from dsUsers leaves ChangeUser empty for that row.
						int iUserRow = dsUsers.Rows.IndexOf(refUserInfo);
						if (iUserRow != -1)
						{
							dsAuditInfo.SetValue(dsRow, "ChangeUser", dsUsers.GetRefImage(iUserRow, " "));
						}
					}

					//--- read value from parent instance data set
					dsAuditInfo.SetValue(dsRow, "ChangeDate", dsAuditTrail.GetValue(i, "ChangeDate"));
				}

				//--- reads additional names of assigned users
				dsUsers = Cntx.GetDataSet(refArrayForUsersToShow, "Name,FirstName", "");
				//--- replaces references with user names in case of assigned user for the same entry in audit trail
				for (int j = 0; j < dsAuditInfo.Count; j++)
				{
					// Only rows whose assignee was parked in AssignedToRef are filled here, using
					// the second lookup that holds just those users.
					AlfaReference refUser = dsAuditInfo.GetReference(j, "AssignedToRef"); //gets assigned user's reference
					if (!refUser.IsEmpty)
					{
						int iUserRow = dsUsers.Rows.IndexOf(refUser);
						if (iUserRow != -1)
						{
							dsAuditInfo.SetValue(dsAuditInfo[j], "AssignedTo", dsUsers.GetRefImage(iUserRow, " "));
						}
					}
				}

				dsAuditInfo.TranslateEnumValues(AlfaValueType.DateTime);//here only DateTime

				//--- sets presentation related info: captions, col widths
				dsAuditInfo.Info = new AlfaDataSetInfo();
				dsAuditInfo.Info.CreateColInfo(SolTr.Translate("Caption"), 0, 30);
				dsAuditInfo.Info.CreateColInfo(SolTr.Translate("Target Date"), 1, 12);
				dsAuditInfo.Info.CreateColInfo(SolTr.Translate("Status"), 2, 15);
				dsAuditInfo.Info.CreateColInfo(SolTr.Translate("Assigned To"), 3, 20);
				// Index 4, AssignedToRef, is skipped and gets no caption or width.
				dsAuditInfo.Info.CreateColInfo(SolTr.Translate("Date of Change"), 5, 12);
				dsAuditInfo.Info.CreateColInfo(SolTr.Translate("Change User"), 6, 20);

				((PageableDataSetBasedPO)anObject).DataSet = dsAuditInfo;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

        private AlfaInstance GetXmlInstance(string instContent)
        {
            // Empty content returns null before any temporary instance is created.
            if (instContent == "")
            {
                return null;
            }

            AlfaInstance xmlInstance = this.Cntx.CreateTmpInstance("Assignment");
            if (xmlInstance != null)
            {
                XmlTextReader xmlreader = null;
                StringReader reader = null;
                try
                {
                    reader = new StringReader(instContent);
                    xmlreader = new XmlTextReader(reader);
                    // DTD processing is prohibited and the resolver cleared, so the reader fetches
                    // no DTDs or external entities while parsing the stored content.
                    xmlreader.DtdProcessing = DtdProcessing.Prohibit;
                    xmlreader.XmlResolver = null;

                    while (xmlreader.Read())
                    {
                        // ReadXml is called on the same instance for each AlfaInstance element
                        // met; other nodes are passed over.
                        if ((xmlreader.NodeType == XmlNodeType.Element) && (xmlreader.Name == "AlfaInstance"))
                        {
                            xmlInstance.ReadXml(xmlreader);
                        }
                    }
                }
                finally
                {
                    // Both readers are closed in the finally block even when ReadXml throws.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    if (xmlreader != null)
                    {
                        xmlreader.Close();
                    }
                }
            }

            // This is null when CreateTmpInstance returned null.
            return xmlInstance;
        }
    }
}
