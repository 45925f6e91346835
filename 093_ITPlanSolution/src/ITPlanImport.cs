/*
 * Imports an XML file of entries into the model source and writes the result to the database in
 * one transaction. RunImport drives the phases in a fixed order. It resets all pending state,
 * loads role and indicator type lookups, parses ClassDef and ImportEntry elements into per-class
 * containers, and stops if parsing produced errors. Otherwise it collects deletions, creates or
 * updates the main instances, builds the nested roles, indicators, costs, milestones, skill
 * requests and relations, then saves. The phases share the pending lists (new, updated and deleted
 * instances and relations) and the id counters. ImportInstances must run before ImportRelations,
 * because it sets each entry's AlfaInstance and reserves the id blocks that the child imports then
 * hand out.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
	/// <summary>
	/// Interface for external data
	/// </summary>
	public class ITPlanImport : StdImport
	{
		/// <summary>
		/// Created in RunImport only after parsing finished without errors; the indicator imports
		/// ask it for IndicatorType objects that turn a numeric value into a semantic value.
		/// </summary>
		protected AlfaCore.EvaluationManager evMngr;

		// Fields to store reserved ids
		protected int iIndicator = 1;
		/// <summary>
		/// Each child counter starts at 1 and ImportInstances raises it once per child entry that
		/// may create a row; ReserveInstanceIds then replaces it with the value returned by
		/// ReserveInstanceId, and the Import methods hand ids out with postfix increment. Example:
		/// three non-deleted roles raise iRole to 4, so 5 is passed to ReserveInstanceId.
		/// </summary>
		protected int iPrjIndicator = 1;
		protected int iRole = 1;
		protected int iCost = 1;
		protected int iMilestone = 1;
		protected int iSkillRequest = 1;
		protected int iBDU = 1;

		/// <summary>
		/// Instances to insert in SaveImport: new main entries plus child rows such as roles,
		/// indicators, trace rows, costs, milestone history and skill requests.
		/// </summary>
		protected AlfaInstArray newInstances = new AlfaInstArray();
		/// <summary>
		/// Existing instances obtained with GetActualInstance and changed in memory; SaveImport
		/// writes them with UpdateInstancesDirect inside the transaction.
		/// </summary>
		protected AlfaInstArray instancesToUpdate = new AlfaInstArray();
		/// <summary>
		/// Relation records to insert, including the inverse record added when a property has a
		/// back reference; inserted after the new instances in the same transaction.
		/// </summary>
		protected AlfaSlimRelationArray newRelations = new AlfaSlimRelationArray();

		/// <summary>
		/// References of instances to remove, collected from deleted entries and deleted child
		/// rows; DeleteInstances removes them after the save transaction, and their count appears
		/// in the import info.
		/// </summary>
		protected AlfaRefArray instancesToDelete = new AlfaRefArray();
		/// <summary>
		/// Relation records to remove, forward and inverse; deleted inside the save transaction
		/// after updates.
		/// </summary>
		protected AlfaSlimRelationArray relationsToDelete = new AlfaSlimRelationArray();

		/// <summary>
		/// Maps "evaluation type name|indicator type name" to "evaluation type reference|indicator
		/// type reference"; filled by ReadBasicInformation, the first row wins for a duplicate key.
		/// </summary>
		private Hashtable indicatorTypes = new Hashtable();
		/// <summary>
		/// Maps a role type name to its reference; the first row wins when names repeat.
		/// </summary>
		private Hashtable roleTypes = new Hashtable();

		/// <summary>
		/// Set by CheckBeforeSave when a new business process has no LevelIDNum; SaveImport then
		/// recomputes level ids after the commit.
		/// </summary>
		protected bool bRescanProcess;

		protected AlfaStrArray costMonetaryTypes = new AlfaStrArray();

		/// <summary>
		/// Delete commands run inside the save transaction before any insert; CheckBeforeSave adds
		/// one per new BusinessDataUsage so the new row replaces older rows with the same object
		/// and data.
		/// </summary>
		protected AlfaObjectArray beforeSqlCommands = new AlfaObjectArray();
		/// <summary>
		/// Commands run inside the save transaction after the relation deletions and before the
		/// commit.
		/// </summary>
		protected AlfaObjectArray afterSqlCommands = new AlfaObjectArray();

		/// <summary>
		/// Keeps only the base construction; every pending list and counter gets its value from the
		/// field initializers and is reset again by RunImport.
		/// </summary>
		public ITPlanImport(StdImportDef anImportDef, AlfaModelSource aMS)
		:
			base(anImportDef, aMS)
		{
		}

		/// <summary>
		/// Returns AlfaReference.Empty for a name absent from the table, so callers test IsEmpty
		/// instead of null.
		/// </summary>
		public AlfaReference GetRoleType(string aName)
		{
			AlfaReference rt = (AlfaReference) roleTypes[aName];
			if (rt == null)
				return AlfaReference.Empty;
			else
				return rt;
		}

		/// <summary>
		/// Builds the key with the same "|" separator that ReadBasicInformation used when combining
		/// EvaluationType.Name and IndicatorType.Name. For example, ("Risk", "Impact") looks up
		/// "Risk|Impact". Returns "" when the pair is unknown.
		/// </summary>
		public string GetIndicatorType(string anEvType, string anIndType)
		{
			string key = anEvType + "|" + anIndType;
			string rt = (string) indicatorTypes[key];
			if (rt == null)
				return "";
			else
				return rt;
		}

		/// <summary>
		/// Sets the import classes.
		/// </summary>
		public void SetImportClasses()
		{
			// Cleared first so a repeated run does not keep classes from an earlier configuration.
			importClasses.Clear();
			importClasses.Add("BusinessProcessModel");
			importClasses.Add("BusinessProcess");
			importClasses.Add("BusinessObject");
			importClasses.Add("BusinessData");
			importClasses.Add("OrgaUnit");
			importClasses.Add("Person");
			importClasses.Add("ICTObject");
			importClasses.Add("Application");
			importClasses.Add("ApplicationGroup");
			importClasses.Add("ComponentGroup");
			importClasses.Add("Component");
			importClasses.Add("Technology");
			importClasses.Add("Peripheral");
			importClasses.Add("InformationFlow");
			importClasses.Add("MarketProduct");
			importClasses.Add("Vendor");
			importClasses.Add("VendorProduct");
			importClasses.Add("UserGroup");
			importClasses.Add("Project");
			importClasses.Add("ConnectionType");
			importClasses.Add("ConnectionMethod");
			importClasses.Add("ConnectionFrequency");
			importClasses.Add("ConnectionDataFormat");
			importClasses.Add("CostType");
			importClasses.Add("BusinessDataUsage");

			// Besides the fixed list, every public class of the model that has a table is
			// admitted, so entries of such classes pass the class check in ReadImportData.
			for (int i = 0; i < ms.Classes.Count; i++)
			{
				AlfaClass acl = ms.Classes[i];
				if (acl.IsPublic() && acl.HasTable)
				{
					importClasses.Adjoin(acl.Name);
				}
			}
		}

		/// <summary>
		/// Runs the import.
		/// </summary>
		/// <param name="aFileName">Import file name.</param>
		public override void RunImport(string aFileName)
		{
			// Any exception from the phases is recorded as an error rather than rethrown, and the
			// log writer is closed in every case.
			try
			{
				// Resets all pending lists, counters and messages so the same object can run
				// several imports without leftover state.
				classDefs.Clear();
				newInstances = new AlfaInstArray();
				instancesToUpdate = new AlfaInstArray();
				newRelations = new AlfaSlimRelationArray();
				instancesToDelete = new AlfaRefArray();
				relationsToDelete = new AlfaSlimRelationArray();
				beforeSqlCommands = new AlfaObjectArray();
				afterSqlCommands = new AlfaObjectArray();
				iIndicator = 1;
				iPrjIndicator = 1;
				iRole = 1;
				iCost = 1;
				iMilestone = 1;
				iSkillRequest = 1;
				iBDU = 1;
				bRescanProcess = false;
				warnings.Clear();
				errors.Clear();
				infos.Clear();
				impContainers.Clear();

				this.SetImportClasses();
				this.CreateLogWriter();

				WriteLog(String.Format(SolTr.Translate("Import file name: {0}."), aFileName));
				// Role and indicator type lookups are loaded before any entry is processed,
				// because the child imports resolve names through them.
				this.ReadBasicInformation();
				this.ReadImportFile(aFileName);
				this.InitContainers();
				this.WriteClassDefInfo();

				// Parse errors (disallowed class, missing class definition, key violation) end the
				// run before anything touches the database; the finally block still closes the
				// log.
				if (errors.Count > 0)
				{
					return;
				}

				// Built from the model context only at this point, after parsing succeeded.
				this.evMngr = new EvaluationManager(ms.Context);

				// Deletions are gathered first, then instances, which reserve the child id blocks,
				// then relations and child rows that use those ids, then the transactional save,
				// then the summary.
				this.ImportDelete();
				this.ImportInstances();
				this.ImportRelations();
				this.SaveImport();
				this.CreateImportInfo();
			}
			catch (Exception exc)
			{
				this.AddExeptionToErrors(exc);
			}
			finally
			{
				this.CloseLogWriter();
			}
		}

		/// <summary>
		/// Read the XML import file.
		/// </summary>
		private void ReadImportFile(string aFileName)
		{
			// Opened for reading only; the finally block closes the stream whether reading
			// succeeds or throws.
			FileInfo fileInfo = new FileInfo(aFileName);
			FileStream fileStream = fileInfo.OpenRead();
			try
			{
				XmlTextReader reader = new XmlTextReader(fileStream);
				// With no resolver set, the reader does not fetch external resources named in the
				// document.
				reader.XmlResolver = null;
				// Only an element named ITPlanImportData is processed; other start tags are passed
				// over, and the first end tag met at this level stops reading.
				while(reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == "ITPlanImportData")
							{
								ReadImportData(reader);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Close();
				}
			}
		}

		/// <summary>
		/// Read the class definitions and import entries.
		/// </summary>
		private void ReadImportData(XmlTextReader reader)
		{
			//Read attributes
			for (int i = 0; i < reader.AttributeCount;i++)
			{
				reader.MoveToAttribute(i);
			}

			//Read elements
			reader.MoveToElement(); //Moves the reader back to the element node.
			// A self-closing ITPlanImportData has no children and no end tag, so it returns at
			// once instead of reading into content that belongs to something else.
			if (reader.IsEmptyElement)
			{
				return;
			}
			// Child elements are handled as they arrive; an end tag reaching this switch closes
			// the section.
			while (reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "ClassDef")
						{
							StdImportClassDef AClassDef = new StdImportClassDef();
							AClassDef.ReadXml(reader);
							// The definition is checked before it is stored; when a class name
							// appears in several ClassDef elements, only the first is kept and
							// later ones are dropped without a message.
							this.CheckClassDefinition(AClassDef);

							if (!classDefs.ContainsKey(AClassDef.ClassName))
							{
								classDefs.Add(AClassDef.ClassName, (object) AClassDef);
							}
						}
						else if (reader.Name == "ImportEntry")
						{
							ITPlanInstance impInstance = new ITPlanInstance();
							impInstance.ReadXml(reader);
							// Only classes collected by SetImportClasses are accepted; a rejected
							// entry is reported with its line number and not stored.
							if (!importClasses.Contains(impInstance.ClassName))
							{
								this.AddError(String.Format(SolTr.Translate("Instances of the class {0} are not allowed here."), impInstance.ClassName), impInstance.LineNumber);
							}
							else
							{
								// An entry whose class has no definition in classDefs is reported
								// and skipped, so it never reaches a container.
								StdImportClassDef classDef = this.GetClassDef(impInstance.ClassName);
								if (classDef == null)
								{
									this.AddError(String.Format(SolTr.Translate("Cannot find the class definition for {0}."), impInstance.ClassName), impInstance.LineNumber);
								}
								else
								{
									//Add the instance to it's container.
									StdImportContainer impContainer = (StdImportContainer) impContainers[impInstance.ClassName];
									// Containers are created on demand and keyed by class name, so
									// all entries of one class share one container.
									if (impContainer == null)
									{
										impContainer = new StdImportContainer(impInstance.ClassName);
										impContainers.Add(impContainer.ClassName, impContainer);
									}
									// A false result from AddInstance is reported as a missing
									// unique key value or a unique key violation for the
									// definition's key.
									if (!impContainer.AddInstance(impInstance, classDef.Key))
									{
										this.AddError(String.Format(SolTr.Translate("Either a value for a unique key is not defined, or a unique key violation has occurred for {0}:{1}."), impInstance.ClassName, classDef.Key), impInstance.LineNumber);
									}
								}
							}
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Read information about roles and indicators.
		/// </summary>
		private void ReadBasicInformation()
		{
			// Loads every role type name with its reference for GetRoleType.
			AlfaSql asql = new AlfaSql("RoleType", "Name");
			AlfaDataSet ds = ms.GetDataSet(asql);
			roleTypes.Clear();
			for (int i = 0; i < ds.Count; i++)
			{
				string key = ds.GetString(i, "Name");
				// Duplicate names keep their first reference.
				if (!roleTypes.ContainsKey(key))
					roleTypes.Add(key, ds[i].Reference);
			}

			// The join supplies the evaluation type's reference and name for each indicator type.
			asql =new AlfaSql("IndicatorType", "EvaluationType.REFSTR,EvaluationType.Name,IndicatorType.Name");
			asql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
			ds = ms.GetDataSet(asql);
			indicatorTypes.Clear();
			for (int i = 0; i < ds.Count; i++)
			{
				// The stored value "evaluation reference|indicator reference" is split again by
				// the indicator imports.
				string key = ds.GetCombinedString(i, "EvaluationType.Name,IndicatorType.Name", "|", true);
				if (!indicatorTypes.ContainsKey(key))
					indicatorTypes.Add(key, ds.GetString(i, "EvaluationType.REFSTR") + "|" + ds[i].Reference.ToString());
			}
		}

		/// <summary>
		/// Resolves each entry marked for deletion to a database instance; entries with no matching
		/// instance are ignored without a message.
		/// </summary>
		protected virtual void ImportDelete()
		{
			IDictionaryEnumerator ide = base.ImportContainers.GetEnumerator();
			while (ide.MoveNext())
			{
				StdImportContainer impCont = (StdImportContainer) ide.Value;
				IDictionaryEnumerator dIde = impCont.InstancesToDelete.GetEnumerator();
				while (dIde.MoveNext())
				{
					StdImportInstance impInst = (StdImportInstance) dIde.Value;
					AlfaReference iRef = this.GetAlfaInstance(ms, impInst);
					if (!iRef.IsEmpty)
					{
						instancesToDelete.Add(iRef);
					}
				}
			}
		}

		/// <summary>
		/// Imports the objects.
		/// </summary>
		protected virtual void ImportInstances()
		{
			// Each entry is first counted for its child rows, then matched by key: no match
			// creates a new instance, a match loads the editable instance and updates it.
			IDictionaryEnumerator ide = base.ImportContainers.GetEnumerator();
			while (ide.MoveNext())
			{
				StdImportContainer impCont = (StdImportContainer) ide.Value;
				IDictionaryEnumerator dIde = impCont.Instances.GetEnumerator();
				while (dIde.MoveNext())
				{
					ITPlanInstance impInst = (ITPlanInstance) dIde.Value;
					// The counters only grow here; their totals decide how many ids
					// ReserveInstanceIds asks for.
					this.GetRolesCount(impInst);
					this.GetIndicatorsCount(impInst);
					this.GetPrjIndicatorsCount(impInst);
					this.GetCostCount(impInst);
					this.GetMilestoneCount(impInst);
					this.GetSkillRequestCount(impInst);

					// An empty reference means no existing instance matches the entry's key.
					AlfaReference rnd = GetAlfaInstance(ms, (StdImportInstance) impInst);
					if (rnd.IsEmpty)
					{
						// The new instance is attached to the entry so relations and child rows
						// can later point at it.
						AlfaInstance anInst = this.CreateAlfaInstance(ms, impInst);
						impInst.AlfaInstance = anInst;
						newInstances.Add(anInst);
						impCont.NewInstanceCount++;
					}
					else
					{
						// A match that cannot be loaded for editing is an error; the throw ends
						// the run, and RunImport records it.
						AlfaInstance anInst = ms.GetActualInstance(rnd);
						if (anInst == null)
						{
							this.AddError(SolTr.Translate("The object cannot be found."), impInst.LineNumber);
							throw new StdImportException(SolTr.Translate("Error"));
						}
						instancesToUpdate.Add(anInst);
						impInst.AlfaInstance = anInst;
						impInst.FillBriritorInstance(anInst);
						// Counts feed the per-class lines of CreateImportInfo.
						impCont.OldInstanceCount++;
					}
				}
			}
			// Reserved only after all entries are counted, and before ImportRelations hands ids
			// out.
			this.ReserveInstanceIds();
		}

		/// <summary>
		/// Entries without a reference or marked for deletion are skipped. For the rest, roles,
		/// indicators, project indicators, costs, milestones and skill requests are handled, then
		/// relations.
		/// </summary>
		protected virtual void ImportRelations()
		{
			IDictionaryEnumerator ide = base.ImportContainers.GetEnumerator();
			while (ide.MoveNext())
			{
				StdImportContainer impCont = (StdImportContainer) ide.Value;
				IDictionaryEnumerator dIde = impCont.Instances.GetEnumerator();
				while (dIde.MoveNext())
				{
					ITPlanInstance impInst = (ITPlanInstance) dIde.Value;
					if (!impInst.Reference.IsEmpty && !impInst.Delete)
					{
						for (int i = 0; i < impInst.Roles.Count; i++)
						{
							ImportRole(impInst, impInst.Roles[i]);
						}
						for (int i = 0; i < impInst.Indicators.Count; i++)
						{
							ImportIndicator(impInst, impInst.Indicators[i]);
						}
						for (int i = 0; i < impInst.ProjectIndicators.Count; i++)
						{
							ImportProjectIndicator(impInst, impInst.ProjectIndicators[i]);
						}
						for (int i = 0; i < impInst.Costs.Count; i++)
						{
							ImportCost(impInst, impInst.Costs[i]);
						}
						for (int i = 0; i < impInst.Milestones.Count; i++)
						{
							ImportMilestone(impInst, impInst.Milestones[i]);
						}
						for (int i = 0; i < impInst.SkillRequests.Count; i++)
						{
							ImportSkillRequest(impInst, impInst.SkillRequests[i]);
						}
						for (int i = 0; i < impInst.Relations.Count; i++)
						{
							StdImportRelation impRel = impInst.Relations[i];
							this.ImportRelation(impInst, impRel);
						}
					}
				}
			}
		}

		/// <summary>
		/// A counter still at 1 saw no child entries, so no block is reserved for that class.
		/// Otherwise counter+1 is passed and the returned value becomes the first id handed out.
		/// Example: two indicators raise iIndicator to 3, 4 is passed, and the two new indicators
		/// take the returned value and the one after it.
		/// </summary>
		private void ReserveInstanceIds()
		{
			if (iBDU > 1)
			{
				AlfaClass acl = ms.FindClassByName("BusinessDataUsage");
				iBDU = ms.ReserveInstanceId(acl, iBDU + 1);
			}
			if (iRole > 1)
			{
				AlfaClass acl = ms.FindClassByName("Role");
				iRole = ms.ReserveInstanceId(acl, iRole + 1);
			}
			if (iIndicator > 1)
			{
				AlfaClass acl = ms.FindClassByName("Indicator");
				iIndicator = ms.ReserveInstanceId(acl, iIndicator + 1);
			}
			if (iPrjIndicator > 1)
			{
				AlfaClass acl = ms.FindClassByName("ProjectIndicator");
				iPrjIndicator = ms.ReserveInstanceId(acl, iPrjIndicator + 1);
			}
			if (iCost > 1)
			{
				AlfaClass acl = ms.FindClassByName("BudgetValue");
				iCost = ms.ReserveInstanceId(acl, iCost + 1);
			}
			if (iMilestone > 1)
			{
				AlfaClass acl = ms.FindClassByName("MilestoneHistory");
				iMilestone = ms.ReserveInstanceId(acl, iMilestone + 1);
			}
			if (iSkillRequest > 1)
			{
				AlfaClass acl = ms.FindClassByName("SkillRequest");
				iSkillRequest = ms.ReserveInstanceId(acl, iSkillRequest + 1);
			}
		}

		/// <summary>
		/// Import the roles.
		/// </summary>
		protected virtual void ImportRole(AlfaCore.StdImportInstance impInst, ITPlanRole aRole)
		{
			// An unknown role type or responsible target only adds a warning and skips this role,
			// so the rest of the import goes on.
			AlfaReference roleType = this.GetRoleType(aRole.RoleType);
			if (roleType.IsEmpty)
			{
				this.AddWarning(SolTr.Translate("The role type has not been defined for the role."), aRole.LineNumber);
				return;
			}

			// The responsible target is looked up in the class named by ResponsibleType.
			AlfaReference responsible = this.GetRelationTarget(ms, aRole.ResponsibleType, aRole.Responsible);
			if (responsible.IsEmpty)
			{
				this.AddWarning(SolTr.Translate("The responsible person/organization has not been defined for the role."), aRole.LineNumber);
				return;
			}

			// A role is identified by role type, object and responsible together; all three must
			// match.
			AlfaSql asql = new AlfaSql("Role", "");
			asql.Where = "(AND RoleType CONTAINS '" + roleType.ToString() +
				"' Object CONTAINS '" + impInst.Reference.ToString() +
				"' Responsible CONTAINS '" + responsible.ToString() + "')";
			AlfaDataSet ds = ms.GetDataSet(asql);
			// A delete request queues every matching role; with no match nothing happens.
			if (aRole.Delete)
			{
				if (ds.Count > 0)
				{
					instancesToDelete.Add(ds.GetRowsReferences());
				}
				return;
			}
			// An existing role with the same three values is left as it is, so re-importing
			// creates no duplicate.
			if (ds.Count > 0)
			{
				return;
			}

			// Takes the next id from the block reserved for Role.
			AlfaInstance anInst = ms.FindClassByName("Role").CreateInstance(iRole++);
			this.CreateInstanceID(anInst);
			// The name joins role type and responsible with a space, e.g. "Owner IT".
			anInst.PutValue("Name", aRole.RoleType + " " + aRole.Responsible);
			anInst.PutValue("Object", impInst.Reference);
			anInst.PutValue("RoleType", roleType);
			anInst.PutValue("Responsible", responsible);
			newInstances.Add(anInst);
		}

		/// <summary>
		/// Import the data usage.
		/// </summary>
		protected virtual void ImportDataUsage(StdImportInstance impInst, StdImportRelation impRel)
		{
			// Resolves the target in BusinessData by the relation's ToObject; an unknown target
			// gives a warning and is skipped.
			AlfaReference bdRef = this.GetRelationTarget(ms, "BusinessData", impRel.ToObject);
			if (bdRef.IsEmpty)
			{
				this.AddWarning(string.Format(SolTr.Translate("The business data {0} has not been defined."), impRel.ToObject), impRel.LineNumber);
				return;
			}

			// Usage rows are matched by exact Object and Data values.
			AlfaSql asql = new AlfaSql("BusinessDataUsage", "");
			asql.Where = "(AND Object = '" + impInst.Reference.ToString() +
				"' Data = '" + bdRef.ToString() + "')";
			AlfaDataSet ds = ms.GetDataSet(asql);
			if (impRel.Delete)
			{
				if (ds.Count > 0)
				{
					instancesToDelete.Add(ds.GetRowsReferences());
				}
				return;
			}

			// An existing usage with the same object and data is kept unchanged.
			if (ds.Count > 0)
			{
				return;
			}

			// Uses the BusinessDataUsage id block and marks the new usage with Processing set to
			// true.
			AlfaInstance anInst = ms.FindClassByName("BusinessDataUsage").CreateInstance(iBDU++);
			this.CreateInstanceID(anInst);
			anInst.PutValue("Object", impInst.Reference);
			anInst.PutValue("Data", bdRef);
			anInst.PutValue("Processing", true);
			newInstances.Add(anInst);
		}

		/// <summary>
		/// Import an indicator.
		/// </summary>
		protected virtual void ImportIndicator(StdImportInstance impInst, ITPlanIndicator anInd)
		{
			// double.MinValue marks a value that could not be read; a delete request needs no
			// value and passes.
			if (anInd.Value == double.MinValue && !anInd.Delete)
			{
				this.AddWarning(SolTr.Translate("The indicator has an invalid value."), anInd.LineNumber);
				return;
			}

			string evalType = anInd.EvaluationType;
			string indType = anInd.IndicatorType;
			// Both names must appear in the lookup loaded by ReadBasicInformation.
			string indTypes = this.GetIndicatorType(evalType, indType);
			if (String.IsNullOrEmpty(indTypes))
			{
				this.AddWarning(SolTr.Translate("The indicator has an invalid evaluation type or indicator type."), anInd.LineNumber);
				return;
			}

			// Splits the stored "evaluation reference|indicator reference" pair into its two
			// references.
			List<string> sa = new AlfaStrArray(indTypes, "|");
			AlfaReference evalTypeRef = new AlfaReference(sa[0]);
			AlfaReference indTypeRef = new AlfaReference(sa[1]);

			// Without an IndicatorType object no semantic value can be computed, so the indicator
			// is skipped.
			AlfaCore.IndicatorType indTypeObj = evMngr.GetIndicatorType(indTypeRef);
			if (indTypeObj == null)
			{
				this.AddWarning(SolTr.Translate("The indicator has an invalid indicator type."), anInd.LineNumber);
				return;
			}

			// An indicator is identified by indicator type and object; the first match is updated.
			AlfaSql asql = new AlfaSql("Indicator", "");
			asql.Where = "(AND IndicatorType CONTAINS '" + indTypeRef.ToString() +
				"' Object CONTAINS '" +  impInst.Reference.ToString() + "')";
			AlfaDataSet ds = ms.GetDataSet(asql);
			if (anInd.Delete)
			{
				if (ds.Count > 0)
				{
					instancesToDelete.Add(ds.GetRowsReferences());
				}
				return;
			}

			AlfaInstance anInst;
			if (ds.Count > 0)
			{
				// The editable instance is loaded; failing to load it ends the import by
				// exception.
				anInst = ms.GetActualInstance(ds[0].Reference);
				if (anInst == null)
				{
					this.AddError(SolTr.Translate("The object cannot be found."), anInd.LineNumber);
					throw new StdImportException(SolTr.Translate("Error"));
				}
				instancesToUpdate.Add(anInst);
				anInst.PutValue("Value", anInd.Value);
				// The semantic value is derived from the numeric value by the indicator type.
				anInst.PutValue("SemanticValue", indTypeObj.GetSemanticValue(anInd.Value));
				anInst.PutValue("UpdateTime", anInd.DateTime);
				anInst.PutValue("Comments", anInd.Comments);
			}
			else
			{
				// Uses the Indicator id block; Object, EvaluationType, IndicatorType and Name are
				// set only on creation.
				anInst = ms.FindClassByName("Indicator").CreateInstance(iIndicator++);
				this.CreateInstanceID(anInst);
				anInst.PutValue("Object", impInst.Reference);
				anInst.PutValue("EvaluationType", evalTypeRef);
				anInst.PutValue("IndicatorType", indTypeRef);
				anInst.PutValue("Name", indTypeObj.Name);
				anInst.PutValue("Value", anInd.Value);
				anInst.PutValue("SemanticValue", indTypeObj.GetSemanticValue(anInd.Value));
				anInst.PutValue("UpdateTime", anInd.DateTime);
				anInst.PutValue("Comments", anInd.Comments);
				newInstances.Add(anInst);
			}
		}

		/// <summary>
		/// Import a project indicator.
		/// </summary>
		protected virtual void ImportProjectIndicator(StdImportInstance impInst, ITPlanIndicator anInd)
		{
			// Works like ImportIndicator, but also keeps current and target values, records who
			// changed the row, and copies the old state to a trace row before an update.
			if (anInd.Value == double.MinValue && !anInd.Delete)
			{
				this.AddWarning(SolTr.Translate("The indicator has an invalid value."), anInd.LineNumber);
				return;
			}

			string evalType = anInd.EvaluationType;
			string indType = anInd.IndicatorType;
			string indTypes = this.GetIndicatorType(evalType, indType);
			if (String.IsNullOrEmpty(indTypes))
			{
				this.AddWarning(SolTr.Translate("The indicator has an invalid evaluation type/indicator type."), anInd.LineNumber);
				return;
			}

			List<string> sa = new AlfaStrArray(indTypes, "|");
			AlfaReference evalTypeRef = new AlfaReference(sa[0]);
			AlfaReference indTypeRef = new AlfaReference(sa[1]);

			AlfaCore.IndicatorType indTypeObj = evMngr.GetIndicatorType(indTypeRef);
			if (indTypeObj == null)
			{
				this.AddWarning(SolTr.Translate("The indicator has an invalid indicator type."), anInd.LineNumber);
				return;
			}

			AlfaSql asql = new AlfaSql("ProjectIndicator", "");
			asql.Where = "(AND IndicatorType CONTAINS '" + indTypeRef.ToString() +
				"' Object CONTAINS '" +  impInst.Reference.ToString() + "')";
			AlfaDataSet ds = ms.GetDataSet(asql);
			// A delete request queues every matching project indicator and creates no trace row.
			if (anInd.Delete)
			{
				if (ds.Count > 0)
				{
					instancesToDelete.Add(ds.GetRowsReferences());
				}
				return;
			}

			AlfaClass prjIndTrCl = null;
			AlfaInstance anInst = null;
			//Keep track of changes
			(AlfaReference, string) user = ms.GetUserTrackingInfo();
			if (ds.Count > 0)
			{
				//Make a backup
				anInst = ms.GetInstance(ds[0].Reference);
				if (anInst != null)
				{
					prjIndTrCl = ms.FindClassByName("ProjectIndicatorTrace");
					// The trace row is made only when the ProjectIndicatorTrace class exists;
					// otherwise the update proceeds without history.
					if (prjIndTrCl != null)
					{
						// Trace rows do not use the reserved counters; each one reserves a single
						// id of its own.
						int iId = ms.ReserveInstanceId(prjIndTrCl, 1);
						AlfaInstance trInst = prjIndTrCl.CreateInstance(iId);
						this.CreateInstanceID(trInst);
						trInst.PutValue("Object", anInst.GetValue("Object"));
						trInst.PutValue("EvaluationType", anInst.GetValue("EvaluationType"));
						trInst.PutValue("IndicatorType", anInst.GetValue("IndicatorType"));
						trInst.PutValue("Name", anInst.GetValue("Name"));
						trInst.PutValue("Value", anInst.GetValue("Value"));
						trInst.PutValue("CurrentValue", anInst.GetValue("CurrentValue"));
						trInst.PutValue("TargetValue", anInst.GetValue("TargetValue"));
						trInst.PutValue("SemanticValue", anInst.GetValue("SemanticValue"));
						trInst.PutValue("UpdateTime", anInst.GetValue("UpdateTime"));
						trInst.PutValue("Comments", anInst.GetValue("Comments"));
						newInstances.Add(trInst);
					}
				}

				// A separate editable instance is loaded for the update itself.
				anInst = ms.GetActualInstance(ds[0].Reference);
				if (anInst == null)
				{
					this.AddError(SolTr.Translate("The object cannot be found."), anInd.LineNumber);
					throw new StdImportException(SolTr.Translate("Error"));
				}
				instancesToUpdate.Add(anInst);
				anInst.PutValue("Object", impInst.Reference);
				anInst.PutValue("EvaluationType", evalTypeRef);
				anInst.PutValue("IndicatorType", indTypeRef);
				anInst.PutValue("Name", indTypeObj.Name);
				anInst.PutValue("Value", anInd.Value);
				anInst.PutValue("CurrentValue", anInd.CurrentValue);
				anInst.PutValue("TargetValue", anInd.TargetValue);
				anInst.PutValue("SemanticValue", indTypeObj.GetSemanticValue(anInd.Value));
				anInst.PutValue("UpdateTime", anInd.DateTime);
				anInst.PutValue("Comments", anInd.Comments);
				// Stamps the update with the tracked user and the current time.
				anInst.CreateUpdateInfo(user.Item2, user.Item1, DateTime.Now, true);
			}
			else
			{
				// The variable is reused here for the ProjectIndicator class, and the new instance
				// takes an id from iPrjIndicator.
				prjIndTrCl = ms.FindClassByName("ProjectIndicator");
				anInst = prjIndTrCl.CreateInstance(iPrjIndicator++);
				this.CreateInstanceID(anInst);
				anInst.PutValue("Object", impInst.Reference);
				anInst.PutValue("EvaluationType", evalTypeRef);
				anInst.PutValue("IndicatorType", indTypeRef);
				anInst.PutValue("Name", indTypeObj.Name);
				anInst.PutValue("Value", anInd.Value);
				anInst.PutValue("CurrentValue", anInd.CurrentValue);
				anInst.PutValue("TargetValue", anInd.TargetValue);
				anInst.PutValue("SemanticValue", indTypeObj.GetSemanticValue(anInd.Value));
				anInst.PutValue("UpdateTime", anInd.DateTime);
				anInst.PutValue("Comments", anInd.Comments);
				anInst.CreateUpdateInfo(user.Item2, user.Item1, DateTime.Now, true);
				newInstances.Add(anInst);
			}
		}

		/// <summary>
		/// Import a project cost.
		/// </summary>
		protected virtual void ImportCost(ITPlanInstance impInst, ITPlanCost aCost)
		{
			// Checks run in order: value readable unless deleting, year set (-1 means missing),
			// cost type present, monetary code known, cost type found. The first failure adds a
			// warning and skips the cost.
			if (aCost.Value == double.MinValue && !aCost.Delete)
			{
				this.AddWarning(SolTr.Translate("Cost has invalid value."), aCost.LineNumber);
				return;
			}

			string CostType = aCost.CostType;
			string CostCode = aCost.Code;
			String CostUnit = aCost.Unit;
			if (aCost.Year == -1)
			{
				this.AddWarning(SolTr.Translate("Cost has invalid year."), aCost.LineNumber);
				return;
			}
			if (String.IsNullOrEmpty(CostType))
			{
				this.AddWarning(SolTr.Translate("Cost has an invalid cost type."), aCost.LineNumber);
				return;
			}

			// The code must be one of the names of MonetaryCodeId.
			if (!MonetaryCodeId.GetAllNames().Contains(CostCode))
			{
				this.AddWarning(String.Format(SolTr.Translate("Cost has invalid monetary code {0}."), CostCode), aCost.LineNumber);
				return;
			}

			// The cost type name is resolved as an object of the CostType class.
			AlfaReference monetaryType = this.GetRelationTarget(ms, "CostType", CostType);
			if (monetaryType.IsEmpty)
			{
				this.AddWarning(String.Format(SolTr.Translate("Cost has invalid cost type {0}."), CostType), aCost.LineNumber);
				return;
			}

			// A budget value is identified by monetary type, owner, year and monetary code; the
			// unit is not part of the match, so a changed unit updates the existing row.
			AlfaSql asql = new AlfaSql("BudgetValue", "");
			asql.Where = "(AND MonetaryType CONTAINS '" + monetaryType.ToString() +
				"' Owner CONTAINS '" + impInst.Reference.ToString() +
				"' Year = " + aCost.Year.ToString() +
				" MonetaryCodeId = '" + aCost.Code +
				"')";
			AlfaDataSet ds = ms.GetDataSet(asql);
			// A delete request queues every matching budget value.
			if (aCost.Delete)
			{
				if (ds.Count > 0)
				{
					instancesToDelete.Add(ds.GetRowsReferences());
				}
				return;
			}

			AlfaInstance anInst;
			if (ds.Count > 0)
			{
				// The first match is updated with all fields, including Owner and MonetaryType,
				// which already match.
				anInst = ms.GetActualInstance(ds[0].Reference);
				if (anInst == null)
				{
					this.AddError(SolTr.Translate("The object cannot be found."), aCost.LineNumber);
					throw new StdImportException(SolTr.Translate("Error"));
				}
				instancesToUpdate.Add(anInst);
				anInst.PutValue("Owner", impInst.Reference);
				anInst.PutValue("Value", aCost.Value);
				anInst.PutValue("MonetaryType", monetaryType);
				anInst.PutValue("Year", aCost.Year);
				anInst.PutValue("MonetaryUnit", CostUnit);
				anInst.PutValue("MonetaryCodeId", CostCode);
			}
			else
			{
				// Uses the BudgetValue id block.
				anInst = ms.FindClassByName("BudgetValue").CreateInstance(iCost++);
				this.CreateInstanceID(anInst);
				anInst.PutValue("Owner", impInst.Reference);
				anInst.PutValue("Value", aCost.Value);
				anInst.PutValue("MonetaryType", monetaryType);
				anInst.PutValue("Year", aCost.Year);
				anInst.PutValue("MonetaryUnit", CostUnit);
				anInst.PutValue("MonetaryCodeId", CostCode);
				newInstances.Add(anInst);
			}
		}

		/// <summary>
		/// Import a project milestone.
		/// </summary>
		protected virtual void ImportMilestone(AlfaCore.StdImportInstance impInst, ITPlanMilestone aMilestone)
		{
			// Milestones are never created here: the milestone must already exist in the project,
			// and only its plan date and completion change.
			if (aMilestone.Name.Trim() == "")
			{
				this.AddWarning(SolTr.Translate("The milestone has an undefined value."), aMilestone.LineNumber);
				return;
			}

			// DateTime.MinValue means the target date was not given.
			if (aMilestone.DateTime == DateTime.MinValue)
			{
				this.AddWarning(SolTr.Translate("The milestone's target date has not been defined."), aMilestone.LineNumber);
				return;
			}

			AlfaSql asql = new AlfaSql("Milestone", "PlanDate");
			// Single quotes in the name are doubled for the SQL string literal; the name must
			// match exactly.
			asql.Where = "(AND Name = '" + aMilestone.Name.Replace("'", "''") + "' Object CONTAINS '" +
				impInst.Reference.ToString() + "')";
			AlfaDataSet ds = ms.GetDataSet(asql);
			if (ds.Count == 0)
			{
				this.AddWarning(String.Format(SolTr.Translate("Milestone {0} does not exist in the project."), aMilestone.Name), aMilestone.LineNumber);
				return;
			}
			DateTime dt = ds.GetDate(0, "PlanDate");
			// An unchanged plan date ends here, so neither a history row is written nor Completed
			// updated.
			if (dt == aMilestone.DateTime)
			{
				return;
			}
			AlfaReference msRef = ds[0].Reference;

			// A missing MilestoneHistory class is a system error that ends the import.
			AlfaClass acl = ms.FindClassByName("MilestoneHistory");
			if (acl == null)
			{
				this.AddError("Class 'MilestoneHistory' does not exists.", aMilestone.LineNumber);
				throw new StdImportException(SolTr.Translate("System error"));
			}
			// The history row records old and new date; Timestamp holds the current moment and
			// ChangeDate only today's date.
			AlfaInstance thInst = acl.CreateInstance(iMilestone++);
			this.CreateInstanceID(thInst);
			newInstances.Add(thInst);
			thInst.PutValue("Milestone", msRef);
			thInst.PutValue("Timestamp", DateTime.Now);
			thInst.PutValue("NewDate", aMilestone.DateTime);
			thInst.PutValue("OldDate", dt);
			thInst.PutValue("ChangeDate", DateTime.Today);
			thInst.PutValue("Comment", aMilestone.Comment);

			// The milestone itself is then loaded for editing and given the new plan date and
			// completion flag.
			AlfaInstance anInst = ms.GetActualInstance(msRef);
			if (anInst == null)
			{
				this.AddError(SolTr.Translate("The object cannot be found."), aMilestone.LineNumber);
				throw new StdImportException(SolTr.Translate("Error"));
			}
			instancesToUpdate.Add(anInst);
			anInst.PutValue("PlanDate", aMilestone.DateTime);
			anInst.PutValue("Completed", aMilestone.Completed);
		}

		/// <summary>
		/// Import a project skill request.
		/// </summary>
		/// <param name="impInst"></param>
		/// <param name="aRequest"></param>
		protected virtual void ImportSkillRequest(AlfaCore.StdImportInstance impInst, ITPlanSkillRequest aRequest)
		{
			// Without an Id a new request is created for the named skill. With an Id the existing
			// request in the project is updated or deleted.
			if (aRequest.Skill.Trim() == "")
			{
				this.AddWarning(SolTr.Translate("Skill request has undefined skill."), aRequest.LineNumber);
				return;
			}

			// Both dates are required; DateTime.MinValue marks a missing one.
			if (aRequest.StartDate == DateTime.MinValue || aRequest.EndDate == DateTime.MinValue)
			{
				this.AddWarning(SolTr.Translate("The skill request has an undefined start date or end date."), aRequest.LineNumber);
				return;
			}

			if (String.IsNullOrEmpty(aRequest.Id))
			{
				AlfaSql asql = new AlfaSql("Skill", "");
				// The skill is found by exact name with quotes doubled; the first match is used.
				asql.Where = "Name = '" + aRequest.Skill.Replace("'", "''") + "'";
				AlfaDataSet ds = ms.GetDataSet(asql);
				if (ds.Count == 0)
				{
					this.AddWarning(String.Format(SolTr.Translate("Skill request has undefined skill {0}."), aRequest.Skill), aRequest.LineNumber);
					return;
				}

				// Uses the SkillRequest id block and links the request to the project and skill.
				AlfaInstance anInst = ms.FindClassByName("SkillRequest").CreateInstance(iSkillRequest++);
				this.CreateInstanceID(anInst);
				anInst.PutValue("Project", impInst.Reference);
				anInst.PutValue("Skill", ds[0].Reference);
				anInst.PutValue("StartDate", aRequest.StartDate);
				anInst.PutValue("EndDate", aRequest.EndDate);
				anInst.PutValue("Count", aRequest.Count);
				anInst.PutValue("Rate", aRequest.Rate);
				anInst.PutValue("Type", aRequest.Type);
				anInst.PutValue("Name", aRequest.Name);
				anInst.PutValue("Description", aRequest.Comment);
				newInstances.Add(anInst);
			}
			else
			{
				AlfaSql asql = new AlfaSql("SkillRequest", "");
				// The request must belong to this project; an Id found only in another project
				// gives a warning.
				asql.Where = "(AND ID = '" + aRequest.Id.Replace("'", "''") +
					"' Project CONTAINS '" + impInst.Reference.ToString() + "')";
				AlfaDataSet ds = ms.GetDataSet(asql);
				if (ds.Count == 0)
				{
					this.AddWarning(String.Format(SolTr.Translate("Skill request {0} does not exist in the project."), aRequest.Id), aRequest.LineNumber);
					return;
				}

				// The delete flag is looked at only on this Id path, where it queues every
				// matching request.
				if (aRequest.Delete)
				{
					instancesToDelete.Add(ds.GetRowsReferences());
					return;
				}

				// On update the project and skill links stay as they are; only dates, count, rate,
				// type, name and description change.
				AlfaInstance anInst = ms.GetActualInstance(ds[0].Reference);
				if (anInst == null)
				{
					this.AddError(SolTr.Translate("The object cannot be found."), aRequest.LineNumber);
					throw new StdImportException(SolTr.Translate("Error"));
				}
				anInst.PutValue("StartDate", aRequest.StartDate);
				anInst.PutValue("EndDate", aRequest.EndDate);
				anInst.PutValue("Count", aRequest.Count);
				anInst.PutValue("Rate", aRequest.Rate);
				anInst.PutValue("Type", aRequest.Type);
				anInst.PutValue("Name", aRequest.Name);
				anInst.PutValue("Description", aRequest.Comment);
				instancesToUpdate.Add(anInst);
			}
		}

		/// <summary>
		/// Must run after CreateInstance has assigned the numeric id. A class with a non-empty
		/// IDPrefix and a string ID property gets ID set to prefix, a dash and the id; e.g. prefix
		/// "RL" and id 57 give "RL-57".
		/// </summary>
		private void CreateInstanceID(AlfaInstance anInst)
		{
			if (anInst.Class.IDPrefix != "")
			{
				AlfaProperty prop = anInst.Class.GetProperty("ID");
				if (prop != null && prop.Type == AlfaValueType.String)
				{
					anInst.PutValue("ID", anInst.Class.IDPrefix + "-" + anInst.Id.ToString());
				}
			}
		}

		/// <summary>
		/// Imports a relation.
		/// </summary>
		/// <param name="fromImpInst">From instance.</param>
		/// <param name="impRel">Import relation.</param>
		protected virtual void ImportRelation(StdImportInstance fromImpInst, StdImportRelation impRel)
		{
			// These three relation names are handled generically for any class, before the
			// class-specific table below.
			if (impRel.Name == "ResponsibleUser" || impRel.Name == "ResponsibleUserGroups" ||
				impRel.Name == "Domain")
			{
				this.ImportStandardRelation(fromImpInst, impRel);
				return;
			}

			// The switch key is "ClassName.RelationName", e.g. "OrgaUnit.Parent".
			string indexStr = fromImpInst.ClassName + "." + impRel.Name;
			switch (indexStr)
			{
				// Parent is stored under the BelongsTo property; a copy is renamed so the entry's
				// own relation keeps its name.
				case "BusinessProcess.Parent":
				{
					StdImportRelation impRel1 = new StdImportRelation(impRel);
					impRel1.Name = "BelongsTo";
					this.ImportStandardRelation(fromImpInst, impRel1);
					break;
				}

				case "BusinessProcess.Model":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "BusinessProcess.Data":
				{
					// Data relations go to ImportBusinessDataUsage instead of a plain property
					// link.
					this.ImportBusinessDataUsage(fromImpInst, impRel);
					break;
				}

				case "BusinessProcess.ExecutingOrganizations":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "BusinessObject.ISA":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "BusinessData.Type":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "OrgaUnit.Parent":
				{
					StdImportRelation impRel1 = new StdImportRelation(impRel);
					impRel1.Name = "BelongsTo";
					this.ImportStandardRelation(fromImpInst, impRel1);
					break;
				}

				case "ICTObject.Owner":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "MarketProduct.Parent":
				{
					StdImportRelation impRel1 = new StdImportRelation(impRel);
					impRel1.Name = "BelongsTo";
					this.ImportStandardRelation(fromImpInst, impRel1);
					break;
				}

				case "Project.Parent":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "ApplicationGroup.Parent":
				{
					StdImportRelation impRel1 = new StdImportRelation(impRel);
					impRel1.Name = "BelongsTo";
					this.ImportStandardRelation(fromImpInst, impRel1);
					break;
				}

				case "Application.ICTObject":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "Application.Processes":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "Application.Data":
				{
					this.ImportBusinessDataUsage(fromImpInst, impRel);
					break;
				}

				case "Application.Products":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "Application.ApplicationGroups":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "ComponentGroup.Parent":
				{
					StdImportRelation impRel1 = new StdImportRelation(impRel);
					impRel1.Name = "BelongsTo";
					this.ImportStandardRelation(fromImpInst, impRel1);
					break;
				}

				case "Component.ICTObject":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "Component.Data":
				{
					this.ImportBusinessDataUsage(fromImpInst, impRel);
					break;
				}

				case "Component.Products":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "Component.Vendor":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "Component.VendorProduct":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "Component.Technologies":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "Component.ComponentGroups":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				// The From target is written twice: once to From and once to FromOwner, with the
				// same target object.
				case "InformationFlow.From":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					StdImportRelation impRel1 = new StdImportRelation(impRel);
					impRel1.Name = "FromOwner";
					this.ImportStandardRelation(fromImpInst, impRel1);
					break;
				}

				// Same as From: the target goes to To and to ToOwner.
				case "InformationFlow.To":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					StdImportRelation impRel1 = new StdImportRelation(impRel);
					impRel1.Name = "ToOwner";
					this.ImportStandardRelation(fromImpInst, impRel1);
					break;
				}

				case "InformationFlow.Data":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "InformationFlow.ConnectionType":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "InformationFlow.ConnectionMethod":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "InformationFlow.ConnectionFrequency":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "InformationFlow.ConnectionDataFormat":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "VendorProduct.Vendor":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "VendorProduct.Parent":
				{
					StdImportRelation impRel1 = new StdImportRelation(impRel);
					impRel1.Name = "BelongsTo";
					this.ImportStandardRelation(fromImpInst, impRel1);
					break;
				}

				case "VendorProduct.ICTObject":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "VendorProduct.Owner":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "VendorProduct.Technologies":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "UserGroup.Parent":
				{
					StdImportRelation impRel1 = new StdImportRelation(impRel);
					impRel1.Name = "BelongsTo";
					this.ImportStandardRelation(fromImpInst, impRel1);
					break;
				}

				case "Person.UserGroups":
				{
					this.ImportStandardRelation(fromImpInst, impRel);
					break;
				}

				case "CostType.Parent":
				{
					StdImportRelation impRel1 = new StdImportRelation(impRel);
					impRel1.Name = "BelongsTo";
					this.ImportStandardRelation(fromImpInst, impRel1);
					break;
				}

				// A copy is passed under the same name, so the entry's relation object is not the
				// one modified when the target class is filled in.
				case "BusinessDataUsage.Object":
				{
					StdImportRelation impRel1 = new StdImportRelation(impRel);
					this.ImportStandardRelation(fromImpInst, impRel1);
					break;
				}

				case "BusinessDataUsage.Data":
				{
					StdImportRelation impRel1 = new StdImportRelation(impRel);
					this.ImportStandardRelation(fromImpInst, impRel1);
					break;
				}

				// An unknown combination is only a warning, so the other relations of the entry
				// are still imported.
				default:
				{
					this.AddWarning(String.Format(SolTr.Translate("Unknown relation {0}."), indexStr), impRel.LineNumber);
					break;
				}
			}
		}

		/// <summary>
		/// Imports a standard relation.
		/// </summary>
		/// <param name="fromImpInst">From instance.</param>
		/// <param name="impRel">Import relation.</param>
		protected virtual void ImportStandardRelation(StdImportInstance fromImpInst, StdImportRelation impRel)
		{
			// An entry class unknown to the model is skipped without a message; a missing property
			// is an error that ends the import.
			AlfaClass acl = ms.FindClassByName(fromImpInst.ClassName);
			if (acl == null)
			{
				return;
			}
			AlfaProperty prop = acl.GetProperty(impRel.Name);
			if (prop == null)
			{
				this.AddError(String.Format(SolTr.Translate("Relation {0}.{1} does not exist."), fromImpInst.ClassName, impRel.Name), impRel.LineNumber);
				throw new StdImportException(SolTr.Translate("Import Error"));
			}
			// With no target class given, the first class in the property's type info is used and
			// written back into the relation.
			if (impRel.ToClassName == "")
			{
				if (prop.TypeInfo.Count == 0)
				{
					this.AddError(String.Format(SolTr.Translate("The relation {0}.{1} does not have a type info."), fromImpInst.ClassName, impRel.Name), impRel.LineNumber);
					throw new StdImportException(SolTr.Translate("Import Error"));
				}
				impRel.ToClassName = prop.TypeInfo[0];
			}
			// An unknown target adds an error but returns instead of throwing, so later relations
			// are still processed; SaveImport then fails on HasErrors.
			AlfaReference toRef = this.GetRelationTarget(ms, impRel.ToClassName, impRel.ToObject);
			if (toRef.IsEmpty)
			{
				this.AddError(String.Format(SolTr.Translate("The relation {0}.{1} references an unknown object '{2}' in the class {3}."), fromImpInst.ClassName, impRel.Name, impRel.ToObject, impRel.ToClassName), impRel.LineNumber);
				return;
			}

			// Validates property, persistence, type and back reference before any change is
			// queued; a failure throws.
			this.CheckRelation(fromImpInst.Reference, impRel.Name, toRef, impRel.LineNumber);

			AlfaSlimRelation sRel = null;
			sRel = new AlfaSlimRelation(fromImpInst.Reference, prop.Name, toRef);
			// On delete, CanDeleteRelation may throw; a single-reference property is also cleared
			// on the instance so the update writes the empty value.
			if (impRel.Delete)
			{
				this.CanDeleteRelation(fromImpInst, impRel);
				if (prop.Type == AlfaValueType.Reference)
				{
					fromImpInst.AlfaInstance.ClearValue(prop.Name, false);
				}
				relationsToDelete.Add(sRel);
			}
			else
			{
				// A single-reference property is set on the instance as well, so the update
				// carries the value alongside the inserted relation record.
				if (prop.Type == AlfaValueType.Reference)
				{
					fromImpInst.AlfaInstance.PutValue(prop.Name, toRef);
				}
				newRelations.Add(sRel);
			}

			//Inverse
			if (prop.BackReference != "")
			{
				this.CheckRelation(toRef, prop.BackReference, fromImpInst.Reference, impRel.LineNumber);
				sRel = new AlfaSlimRelation(toRef, prop.BackReference, fromImpInst.Reference);
				if (impRel.Delete)
				{
					relationsToDelete.Add(sRel);
				}
				else
				{
					newRelations.Add(sRel);
				}
			}
		}

		/// <summary>
		/// Resolves the target as a BusinessData object and records an error naming the relation
		/// when it is unknown.
		/// </summary>
		protected virtual void ImportBusinessDataUsage(StdImportInstance fromImpInst, StdImportRelation aRel)
		{
			AlfaReference toRef = this.GetRelationTarget(ms, "BusinessData", aRel.ToObject);
			if (toRef.IsEmpty)
			{
				this.AddError(String.Format(SolTr.Translate("The relation {0} references an unknown object"), aRel.Name), aRel.LineNumber);
				return;
			}
		}

		/// <summary>
		/// Deleting BusinessProcess.Model, InformationFlow.From or InformationFlow.To is refused
		/// with an error and an exception that ends the import.
		/// </summary>
		protected virtual void CanDeleteRelation(StdImportInstance fromImpInst, StdImportRelation aRel)
		{
			string indexStr = fromImpInst.ClassName + "." + aRel.Name;
			switch (indexStr)
			{
				case "BusinessProcess.Model":
				case "InformationFlow.From":
				case "InformationFlow.To":
					this.AddError(String.Format(SolTr.Translate("The relation {0} cannot be deleted."), indexStr), aRel.LineNumber);
					throw new StdImportException(SolTr.Translate("Import Error"));
			}
		}

		/// <summary>
		/// Check properties before start saving
		/// </summary>
		protected virtual void CheckBeforeSave()
		{
			// Only newly created instances are checked; errors go straight into the error list and
			// are acted on by SaveImport through HasErrors.
			for (int i = 0; i < newInstances.Count; i++)
			{
				AlfaInstance instance = newInstances[i];
				switch (instance.Class.Name)
				{
					case "BusinessProcess":
					{
						if (AlfaValue.IsNullOrEmpty(instance.GetValue("Model")))
						{
							errors.Add(SolTr.Translate("The business process does not reference the business process model."));
						}
						// A new process without LevelIDNum is not an error; it only triggers the
						// rescan after saving.
						if (AlfaValue.IsNullOrEmpty(instance.GetValue("LevelIDNum")))
						{
							this.bRescanProcess = true;
						}
						break;
					}

					case "BusinessData":
					{
						if (AlfaValue.IsNullOrEmpty(instance.GetValue("Type")))
						{
							errors.Add(SolTr.Translate("A business data does not have a reference to the business object."));
						}
						break;
					}

					case "Project":
					{
						// A missing stereotype stops the checks for this project. A non-string
						// value is reported but still looked up by its text among the Project
						// class stereotypes.
						AlfaValue av = instance.GetValue("Stereotype");
						if (AlfaValue.IsNullOrEmpty(av))
						{
							errors.Add(SolTr.Translate("The project stereotype has not been defined."));
							break;
						}
						if (av.Type != AlfaValueType.String)
						{
							errors.Add(SolTr.Translate("The project stereotype must be a string."));
						}
						AlfaStereotype ps = this.ms.FindClassByName("Project").Stereotypes.Find(av.ToString());
						if (ps == null)
						{
							errors.Add(String.Format(SolTr.Translate("The project stereotype {0} does not match any of the existing project stereotypes in the database."), av.ToString()));
						}
						// Type is forced to "Project" on every new project that reaches this step.
						instance.PutValue("Type", "Project");
						break;
					}

					case "InformationFlow":
					{
						if (AlfaValue.IsNullOrEmpty(instance.GetValue("From")))
						{
							errors.Add(SolTr.Translate("The From property for the information flow has not been defined."));
						}
						if (AlfaValue.IsNullOrEmpty(instance.GetValue("To")))
						{
							errors.Add(SolTr.Translate("The To property for the information flow has not been defined."));
						}
						break;
					}

					case "BusinessDataUsage":
					{
						// Both references must be set. The queued delete removes older usages with
						// the same object and data just before the inserts, inside the same
						// transaction.
						AlfaRefValue obj = instance.GetRefValue("Object");
						AlfaRefValue data = instance.GetRefValue("Data");
						if (AlfaValue.IsNullOrEmpty(obj) || AlfaValue.IsNullOrEmpty(data))
						{
							errors.Add(SolTr.Translate("The business data usage has an undefined business object or business data."));
							break;
						}
						AlfaDeleteSql delSql = new AlfaDeleteSql("BusinessDataUsage");
						delSql.Where = "(AND Object CONTAINS '" + obj.Datum?.ToString() +
							"' Data CONTAINS '" + data.Datum?.ToString() + "')";
						this.beforeSqlCommands.Add(delSql);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Save the import data.
		/// </summary>
		protected virtual void SaveImport()
		{
			// The transaction is opened only when there are instances to insert or update or
			// relations to insert; DeleteInstances runs afterwards in any case.
			if (newInstances.Count > 0 || instancesToUpdate.Count > 0 || newRelations.Count > 0)
			{
				this.CheckBeforeSave();
				// Any error from CheckBeforeSave or from earlier phases aborts before the
				// transaction starts.
				if (this.HasErrors)
				{
					throw new StdImportException(SolTr.Translate("An error has occurred. The import has failed."));
				}
				ms.DB.StartTransaction();
				// bOk becomes true only after the last step, so an exception in any step reaches
				// EndTransaction with false.
				bool bOk = false;
				try
				{
					// Order inside the transaction: before commands, new instances, new relations,
					// updates, relation deletions, after commands.
					for (int i = 0; i < beforeSqlCommands.Count; i++)
					{
						AlfaSql sql = (AlfaSql) beforeSqlCommands[i];
						ms.ExecuteCommandSqlDirect(sql, false);
					}
					if (newInstances.Count > 0)
					{
						ms.InsertInstancesIntoDatabase(newInstances, false);
					}
					if (newRelations.Count > 0)
					{
						ms.InsertRelationsIntoDatabase(newRelations, false);
					}
					if (instancesToUpdate.Count > 0)
					{
						ms.UpdateInstancesDirect(instancesToUpdate, false, false, null);
					}
					if (relationsToDelete.Count > 0)
					{
						ms.DeleteRelationsFromDatabase(relationsToDelete, false);
					}
					for (int i = 0; i < afterSqlCommands.Count; i++)
					{
						AlfaSql sql = (AlfaSql) afterSqlCommands[i];
						ms.ExecuteCommandSqlDirect(sql, false);
					}
					bOk = true;
				}
				finally
				{
					ms.DB.EndTransaction(bOk);
				}

				// Runs after the commit, because RescanBusinessProcesses queries the database for
				// processes whose LevelIDNum is still null.
				if (this.bRescanProcess)
				{
					this.RescanBusinessProcesses();
				}
			}
			// Instance deletions happen outside the save transaction, each in its own in-memory
			// transaction, so a failure stops at that instance while earlier ones stay done.
			this.DeleteInstances();
		}

		/// <summary>
		/// Delete the instances extracted earlier.
		/// </summary>
		protected void DeleteInstances()
		{
			for (int i = 0; i < instancesToDelete.Count; i++)
			{
				bool bOk = false;
				ms.StartInMemoryTransaction(true);
				try
				{
					ms.DeleteInstance(instancesToDelete[i]);
					bOk = true;
				}
				finally
				{
					ms.EndInMemoryTransaction(bOk, false);
				}
			}
		}

		/// <summary>
		/// Create the import info.
		/// </summary>
		protected virtual void CreateImportInfo()
		{
			// Adds one completion line, then per container the class name with new and updated
			// counts, then totals of deleted instances and relations.
			infos.Add(SolTr.Translate("The import has been completed."));
			IDictionaryEnumerator ide = base.ImportContainers.GetEnumerator();
			while (ide.MoveNext())
			{
				StdImportContainer impCont = (StdImportContainer) ide.Value;
				infos.Add(impCont.ClassName);
				infos.Add("    " + String.Format(SolTr.Translate("{0} new instances have been imported."), impCont.NewInstanceCount));
				infos.Add("    " + String.Format(SolTr.Translate("{0} instances have been updated."), impCont.OldInstanceCount));
			}
			infos.Add(String.Format(SolTr.Translate("{0} instances have been deleted."), instancesToDelete.Count));
			infos.Add(String.Format(SolTr.Translate("{0} relations have been deleted."), relationsToDelete.Count));
		}

		#region Private functions

		/// <summary>
		/// Counts non-deleted relations named Data into iBDU.
		/// </summary>
		private void GetBDUCount(ITPlanInstance impInst)
		{
			for (int i = 0; i < impInst.Relations.Count;i++)
			{
				if (!impInst.Relations[i].Delete &&  impInst.Relations[i].Name.Equals("Data"))
				{
					iBDU++;
				}
			}
		}

		/// <summary>
		/// Counts only roles not marked for deletion, since deletions create no row; roles that are
		/// skipped or already exist still count, so the reservation is an upper bound.
		/// </summary>
		private void GetRolesCount(ITPlanInstance impInst)
		{
			for (int i = 0; i < impInst.Roles.Count;i++)
			{
				if (!impInst.Roles[i].Delete)
				{
					iRole++;
				}
			}
		}

		/// <summary>
		/// Same rule for indicators: non-deleted ones may need a new id.
		/// </summary>
		private void GetIndicatorsCount(ITPlanInstance impInst)
		{
			for (int i = 0; i < impInst.Indicators.Count;i++)
			{
				if (!impInst.Indicators[i].Delete)
				{
					iIndicator++;
				}
			}
		}

		private void GetPrjIndicatorsCount(ITPlanInstance impInst)
		{
			for (int i = 0; i < impInst.ProjectIndicators.Count;i++)
			{
				if (!impInst.ProjectIndicators[i].Delete)
				{
					iPrjIndicator++;
				}
			}
		}

		/// <summary>
		/// Same rule for costs: non-deleted ones may need a BudgetValue id.
		/// </summary>
		private void GetCostCount(ITPlanInstance impInst)
		{
			for (int i = 0; i < impInst.Costs.Count;i++)
			{
				if (!impInst.Costs[i].Delete)
				{
					iCost++;
				}
			}
		}

		/// <summary>
		/// Counts every milestone without looking at a delete flag, since each one may add one
		/// MilestoneHistory row.
		/// </summary>
		private void GetMilestoneCount(ITPlanInstance impInst)
		{
			for (int i = 0; i < impInst.Milestones.Count;i++)
			{
				iMilestone++;
			}
		}

		/// <summary>
		/// Counts every skill request, including those with an Id that only update or delete an
		/// existing row.
		/// </summary>
		private void GetSkillRequestCount(ITPlanInstance impInst)
		{
			for (int i = 0; i < impInst.SkillRequests.Count;i++)
			{
				iSkillRequest++;
			}
		}

		/// <summary>
		/// Throws after recording an error unless the property exists, is persistent, is not static
		/// and is a reference. With a back reference and type info, the target class must also
		/// satisfy HasParent for one of the listed classes, and the back property must meet the
		/// same three rules.
		/// </summary>
		private void CheckRelation(AlfaReference fromRef, string aPropName, AlfaReference toRef, int aLineNumber)
		{
			// The source class is taken from the class id inside the reference, so the check also
			// works for the inverse direction.
			AlfaClass fromClass = ms.FindClassById(fromRef.ClassId);
			AlfaProperty prop = fromClass.GetProperty(aPropName);
			if (prop == null)
			{
				this.AddError(String.Format(SolTr.Translate("Relation {0}.{1} does not exist."), fromClass.Name, aPropName), aLineNumber);
				throw new StdImportException(SolTr.Translate("Import Error"));
			}
			if (!prop.IsPersistent || prop.IsStatic)
			{
				this.AddError(String.Format(SolTr.Translate("The relation {0}.{1} is not persistent."), fromClass.Name, aPropName), aLineNumber);
				throw new StdImportException(SolTr.Translate("Import Error"));
			}
			if (!prop.IsReference())
			{
				this.AddError(String.Format(SolTr.Translate("The relation {0}.{1} has an invalid type."), fromClass.Name, aPropName), aLineNumber);
				throw new StdImportException(SolTr.Translate("Import Error"));
			}
			if (prop.BackReference != "" && prop.TypeInfo.Count > 0)
			{
				bool bFound = false;
				AlfaClass toClass = ms.FindClassById(toRef.ClassId);
				for (int i = 0; i < prop.TypeInfo.Count; i++)
				{
					if (toClass.HasParent(prop.TypeInfo[i]))
					{
						bFound = true;
						break;
					}
				}
				if (!bFound)
				{
					this.AddError(String.Format(SolTr.Translate("The relation {0}.{1} has an invalid type {2}."), fromClass.Name, aPropName, toClass.Name), aLineNumber);
					throw new StdImportException(SolTr.Translate("Import Error"));
				}
			
				string backRef = prop.BackReference;
				prop = toClass.GetProperty(backRef);
				if (prop == null)
				{
					this.AddError(String.Format(SolTr.Translate("The back relation {0}.{1} does not exist."), toClass.Name, backRef), aLineNumber);
					throw new StdImportException(SolTr.Translate("Import Error"));
				}
				if (!prop.IsPersistent || prop.IsStatic)
				{
					this.AddError(String.Format(SolTr.Translate("The relation {0}.{1} is not persistent."), toClass.Name, backRef), aLineNumber);
					throw new StdImportException(SolTr.Translate("Import Error"));
				}
				if (!prop.IsReference())
				{
					this.AddError(String.Format(SolTr.Translate("The back relation {0}.{1} has an invalid type."), toClass.Name, backRef), aLineNumber);
					throw new StdImportException(SolTr.Translate("Import Error"));
				}
			}
		}

		/// <summary>
		/// Each pass picks one business process whose LevelIDNum is null and fills it; the loop
		/// ends once the query returns no rows, so every pass must fill at least that process.
		/// </summary>
		protected virtual void RescanBusinessProcesses()
		{
			//Import ready, recreate level ids
			while (true)
			{
				AlfaSql sql = new AlfaSql("BusinessProcess", "LevelIDNum,LevelID", "LevelIDNum");
				sql.Where = "LevelIDNum IS NULL";
				AlfaDataSet ds = ms.GetDataSet(sql);
				if (ds.Count == 0)
				{
					return;
				}
				CreateBusinessProcessLevelID(ds[0].Reference);
			}
		}

		/// <summary>
		/// A process needs its parent's level id first. With an empty parent LevelIDNum the method
		/// recurses up the BelongsTo chain: for C under B under A, all empty, the call on C reaches
		/// A first, then fills A, B and C in that order.
		/// </summary>
		private void CreateBusinessProcessLevelID(AlfaReference aRef)
		{
			AlfaReference parent = ms.Context.GetRefValue(aRef, "BelongsTo");
			if (parent.IsEmpty)
			{
				// A root process is given its level id directly, inside an in-memory transaction
				// that receives false if either step throws.
				ms.StartInMemoryTransaction(true);
				bool bOk = false;
				try
				{
					AlfaInstance bpInst = ms.GetInstanceForUpdate(aRef);
					CommonUtil.CreateLevelID(ms.Context, aRef);
					CommonUtil.UpdateLevelIDNum(bpInst);
					bOk = true;
				}
				finally
				{
					ms.EndInMemoryTransaction(bOk, false);
				}
			}
			else
			{
				// An empty LevelIDNum on the parent makes the recursion fill the parent before
				// this process.
				if (ms.Context.GetStrValue(parent, "LevelIDNum") == "")
				{
					this.CreateBusinessProcessLevelID(parent);
				}
				ms.StartInMemoryTransaction(true);
				bool bOk = false;
				try
				{
					AlfaInstance bpInst = ms.GetInstanceForUpdate(aRef);
					CommonUtil.CreateLevelID(ms.Context, aRef);
					CommonUtil.UpdateLevelIDNum(bpInst);
					bOk = true;
				}
				finally
				{
					ms.EndInMemoryTransaction(bOk, false);
				}
			}
		}
		#endregion
	}
}
