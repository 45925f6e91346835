/*
 * Manages organization units: building the list of dimensions shown for an organization unit,
 * fetching the objects of each dimension, copying units with their sub-unit tree and moving
 * related objects from one unit to another. The instance side resolves the org unit class and
 * loads the "OrganizationManager" XML definition from the view manager. The static side works
 * through the passed context and its query objects. The dimension keys put into the Name column by
 * GetArchitectureDimensionsDataSet are the same strings that GetOrgaUnitDesktopElements and
 * MoveObject switch on. That includes the "CustomRelation:" keys added for custom relations, so
 * the three methods must be changed together. MoveObject builds its own instance only to check
 * stereotype rules for sub-organizations.
 */
#region using ...
	using System;
	using System.IO;
	using System.Collections;
	using System.Xml;
	using System.Linq;
	using System.Text;

	using QuanoLix;
	using AlfaCore;
	using PrideRen;
	using MibeNor;
	using ZendeLin;
#endregion

namespace ITPlanSolution
{
	/// <summary>
	/// Class OrgaUnitManager.
	/// </summary>
	public class OrgaUnitManager : SolutionStereotypeManager
	{
		/// <summary>
		/// The org unit class is resolved before the definition is read, so it is set even when
		/// reading fails. Any exception from ReadXml is swallowed, so construction succeeds even
		/// when the definition is missing or malformed.
		/// </summary>
		public OrgaUnitManager(IAlfaContext aCntx)
		 : base(aCntx)
		{
			baseClass = Cntx.FindClassByName("OrgaUnit");
			try
			{
				ReadXml();
			}
			catch{}
		}

		#region SolutionStereotypeManager Members
		/// <summary>
		/// Fetches the "OrganizationManager" definition string and parses it through an
		/// XmlTextReader over an in-memory copy. Each element with that name is handed to the
		/// reader overload of ReadXml, which continues reading from that point. The first end
		/// element seen at this level ends the scan.
		/// </summary>
		public void ReadXml()
		{
			string XmlName = "OrganizationManager";
			AlfaXmlObject XmlObj = Cntx.ModelSource.ViewManager.GetXmlObjectDef(XmlName);
			// A missing or empty definition leaves the manager with nothing loaded; it is not
			// treated as an error here.
			if (XmlObj == null || XmlObj.XmlDef == "")
				return;

			System.IO.MemoryStream memStream = null;
			System.Xml.XmlTextReader rdr = null;
			try 
			{
				// The writer buffers the text, so Flush is needed before reading, and Position
				// must be reset to 0 because writing leaves the stream at its end. The writer is
				// left undisposed because disposing it would also close the memory stream the
				// reader still uses.
				memStream = new System.IO.MemoryStream();
				System.IO.StreamWriter sw = new System.IO.StreamWriter(memStream);
				sw.Write(XmlObj.XmlDef);
				sw.Flush();
				memStream.Position = 0;

				rdr = new System.Xml.XmlTextReader(memStream);
				while (rdr.Read())
				{
					switch (rdr.NodeType)
					{
						case XmlNodeType.Element : // The node is an Element

							// Elements with other names are stepped over, and the reader moves on
							// into their children.
							if (rdr.Name == XmlName)
								ReadXml(rdr);

							break;

						case XmlNodeType.EndElement : // The node is an end element
							// Returning from inside the try still runs the finally block, so the
							// memory stream is closed on this path too.
							return;

						default :
							break;
					}
				}
			}
			finally
			{
				// The null check covers an exception thrown before the stream was created.
				if (memStream != null)
					memStream.Close();
			}
		}
		/// <summary>
		///  Method GetICTObjects
		/// </summary>
		/// <param name="aCntx">
		/// </param>
		/// <param name="anOrgaRef">
		/// </param>
		public static AlfaRefArray GetICTObjects(IAlfaContext aCntx, AlfaReference anOrgaRef)
		{
			// An empty reference returns a new empty array without running a query. Otherwise
			// every ICTObject whose Owner field contains the reference's string form is returned.
			if (anOrgaRef.IsEmpty)
			{
				return new AlfaRefArray();
			}

			AlfaSql sql = new AlfaSql("ICTObject", "");

			sql.Where = "Owner CONTAINS '" + anOrgaRef + "'";
			return aCntx.GetDataSet(sql).GetRowsReferences();
		}
		/// <summary>
		///  Method GetICTObjects
		/// </summary>
		/// <param name="aCntx">
		/// </param>
		/// <param name="anOrgaRefs">
		/// </param>
		public static AlfaRefArray GetICTObjects(IAlfaContext aCntx, AlfaRefArray anOrgaRefs)
		{
			// An empty array returns a new empty array without a query. Otherwise all references
			// go into one CONTAINSOR condition as a comma-joined string, so one query covers every
			// unit instead of one query per reference.
			if (anOrgaRefs.Count == 0)
			{
				return new AlfaRefArray();
			}

			AlfaSql sql = new AlfaSql("ICTObject", "");

			sql.Where = "Owner CONTAINSOR '" + anOrgaRefs.ToCommaString() +"'";
			return aCntx.GetDataSet(sql).GetRowsReferences();
		}

		/// <summary>
		///  Method OnDeleteOrganization
		/// </summary>
		/// <param name="aCntx">
		/// </param>
		/// <param name="anOrgaRef">
		/// </param>
		public static void OnDeleteOrganization(IAlfaContext aCntx, AlfaReference anOrgaRef)
		{
		}
		/// <summary>
		///  Method CopyOrganization
		/// </summary>
		/// <param name="aCntx">
		/// </param>
		/// <param name="aSrcRef">
		/// </param>
		/// <param name="aTargetRef">
		/// </param>
		public static void CopyOrganization(IAlfaContext aCntx, AlfaReference aSrcRef, AlfaReference aTargetRef)
		{
			// This overload always copies the sub-unit structure.
			CopyOrganization(aCntx, aSrcRef, aTargetRef, true);
		}
		/// <summary>
		///  Method CopyOrganization
		/// </summary>
		/// <param name="aCntx">
		/// </param>
		/// <param name="aSrcRef">
		/// </param>
		/// <param name="aTargetRef">
		/// </param>
		/// <param name="bCopyStructure">
		/// </param>
		public static void CopyOrganization(IAlfaContext aCntx, AlfaReference aSrcRef, AlfaReference aTargetRef, bool bCopyStructure)
		{
			// This is the default property list. ConsistsOf is not in it, so the target's sub-unit
			// links come only from the recursive copy, and Name is not copied but set afterwards
			// by the full overload.
			string sProperties = "ShortName,Description,Contact,UsedApplications,Processes";
			CopyOrganization(aCntx, aSrcRef, aTargetRef, bCopyStructure, sProperties);
		}
		/// <summary>
		///  Method CopyOrganization
		/// </summary>
		/// <param name="aCntx">
		/// </param>
		/// <param name="aSrcRef">
		/// </param>
		/// <param name="aTargetRef">
		/// </param>
		/// <param name="bCopyStructure">
		/// </param>
		/// <param name="aPropsToCopy">
		/// </param>
		public static void CopyOrganization(IAlfaContext aCntx, AlfaReference aSrcRef, AlfaReference aTargetRef, bool bCopyStructure, string aPropsToCopy)
		{
			// Both instances must resolve, or a translated AlfaSolutionException is thrown before
			// anything is written. The copy then runs recursively, and only the top-level target
			// is renamed afterwards.
			AlfaInstance aSrcInst = aCntx.GetInstance(aSrcRef);
			AlfaInstance aTargetInst = aCntx.GetInstance(aTargetRef);
			if (aSrcInst == null || aTargetInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the source/target object."));
			}

			// These lists are seeded with the root pair and grow in step during the recursion, so
			// index i in both always refers to a source unit and its copy.
			AlfaInstArray srcInstances = new AlfaInstArray();
			srcInstances.Add(aSrcInst);
			AlfaInstArray targetInstances = new AlfaInstArray();
			targetInstances.Add(aTargetInst);

			CopyOrganizationInternal(aCntx, srcInstances, targetInstances,  aSrcInst, aTargetInst, bCopyStructure, aPropsToCopy);
			// This runs after the copy, so it overwrites any Name that aPropsToCopy may have
			// carried over. For example, a source named "Sales" leaves its target named "Copy of
			// Sales". Sub-unit copies made by the recursion are not renamed.
			string Name = aCntx.GetStrValue(aSrcInst, "Name");
			aCntx.PutValue(aTargetInst, "Name", "Copy of " + Name);
		}
		/// <summary>
		///  Method CopyOrganizationInternal
		/// </summary>
		/// <param name="aCntx">
		/// </param>
		/// <param name="srcInstances">
		/// </param>
		/// <param name="targetInstances">
		/// </param>
		/// <param name="aSrcInst">
		/// </param>
		/// <param name="aTargetInst">
		/// </param>
		/// <param name="bCopyStructure">
		/// </param>
		/// <param name="aPropsToCopy">
		/// </param>
		private static void CopyOrganizationInternal(IAlfaContext aCntx, AlfaInstArray srcInstances, AlfaInstArray targetInstances,  AlfaInstance aSrcInst, AlfaInstance aTargetInst, bool bCopyStructure, string aPropsToCopy)
		{
			// Artefakte
			ArtifactManager artifactMgr = SolutionFactory.CreateArtifactManager(aCntx);
			// Artifacts are copied first, then the listed properties and relations. The order of
			// source and target in each call matches the public overloads.
			artifactMgr.CopyArtifactProperties(aSrcInst, aTargetInst, true);
			// properties und relations
			aCntx.ModelSource.CopyInstance(aSrcInst, aTargetInst, aPropsToCopy);
			// With structure copying, each sub-unit gets a fresh instance of its own class, is
			// linked under the copy, and is copied depth-first. For example, A containing B and C,
			// with B containing D, gives the order A, B, D, C in both lists. The source units
			// themselves are never attached to the copy.
			if (bCopyStructure)
			{
				AlfaRefArray subOrgaUnits = aCntx.GetRefArrayValue(aSrcInst, "ConsistsOf");
				if (subOrgaUnits.Count > 0)
				{
					// The ConsistsOf references are loaded in one batch. An entry whose instance
					// could not be loaded stays null and is skipped below, so no copy is created
					// for it.
					AlfaInstRefArray subInstRefs = new AlfaInstRefArray(subOrgaUnits);
					aCntx.ModelSource.GetInstances(subInstRefs);
					for (int i = 0; i < subInstRefs.Count; i++)
					{
						AlfaInstance subSrcInst = subInstRefs[i].Instance;
						if (subSrcInst != null)
						{
							srcInstances.Add(subSrcInst);
							// A new instance is created and linked before the recursion, so the
							// recursive call's CopyInstance writes into a unit already placed in
							// the tree.
							AlfaInstance subTargetInst = aCntx.ModelSource.CreateInstance(subSrcInst.Class);
							targetInstances.Add(subTargetInst);
							aCntx.ModelSource.AddRelation(aTargetInst, "ConsistsOf", subTargetInst);
							CopyOrganizationInternal(aCntx, srcInstances, targetInstances,  subSrcInst, subTargetInst, bCopyStructure, aPropsToCopy);
						}
					}
				}
			}
		}
		/// <summary>
		///  Method GetArchitectureDimensionsDataSet
		/// </summary>
		/// <param name="aCntx">
		/// </param>
		public static AlfaDataSet GetArchitectureDimensionsDataSet(IAlfaContext aCntx)
		{
			// ColNames holds the dimension keys and ColCaptions their translated captions. Both
			// lists are filled in the same order, so index i of each belongs to the same
			// dimension, and the keys must match the switch cases in GetOrgaUnitDesktopElements
			// and MoveObject exactly.
			AlfaStrArray ColNames = new AlfaStrArray();
			AlfaStrArray ColCaptions = new AlfaStrArray();
			ColNames.Add("Sub-Organizations");
			ColCaptions.Add(SolTr.Translate("Sub-Organizations"));
			ColNames.Add("Business Processes");
			ColCaptions.Add(SolTr.Translate("Business Processes"));
			ColNames.Add("Market Products");
			ColCaptions.Add(SolTr.Translate("Market Products"));
			ColNames.Add("ICT Objects");
			ColCaptions.Add(SolTr.Translate("ICT Objects"));
			ColNames.Add("Business Support");
			ColCaptions.Add(SolTr.Translate("Business Support"));
			ColNames.Add("Tactical Business Support");
			ColCaptions.Add(SolTr.Translate("Tactical Business Support"));
			ColNames.Add("Strategic Business Support");
			ColCaptions.Add(SolTr.Translate("Strategic Business Support"));
			// The key here must match the case labels of the other two methods character for
			// character. Only the caption passed to Translate is shown to users.
			ColNames.Add("Soluton Business Support");
			ColCaptions.Add(SolTr.Translate("Solution Business Support"));
			ColNames.Add("Own Demands");
			ColCaptions.Add(SolTr.Translate("Own Demands"));
			ColNames.Add("Affected Demands");
			ColCaptions.Add(SolTr.Translate("Affected Demands"));
			ColNames.Add("Affecting Projects");
			ColCaptions.Add(SolTr.Translate("Affecting Projects"));
			ColNames.Add("Own Value Nodes");
			ColCaptions.Add(SolTr.Translate("Own Value Nodes"));
			ColNames.Add("Affecting Value Nodes");
			ColCaptions.Add(SolTr.Translate("Affecting Value Nodes"));
			ColNames.Add("Skill Requests");
			ColCaptions.Add(SolTr.Translate("Skill Requests"));
			ColNames.Add("Skill Offers");
			ColCaptions.Add(SolTr.Translate("Skill Offers"));
			ColNames.Add("Roles");
			ColCaptions.Add(SolTr.Translate("Roles"));
			
			// Each key becomes a row in a string data set. Then the captions are applied as the
			// rows' translated display text, in the same order as the keys.
			AlfaDataSet DataSet = aCntx.CreateStringDataSet(ColNames, false, false, false);
			CommonUtil.TranslateStringDataSet(DataSet, ColCaptions);
			
			//-- Custom Relations
			AlfaCustomRelationArray CRsOrgaUnit = null;
			try {
				// If the custom relations can't be read, the exception is swallowed and the data
				// set simply has no custom relation rows.
				CRsOrgaUnit = AlfaCustomRelationsManager.GetClassRelations(aCntx.ModelSource, "OrgaUnit");
			} catch {}
			if (CRsOrgaUnit != null) {
				for (int i = 0; i < CRsOrgaUnit.Count; i++) {
					//-- Add row directly, so caption tranlation will not be produced
					DataSet.AddEmptyRow();
					// The key is the prefix plus the relation's name, for example
					// "CustomRelation:Hosts". Column 0 gets the translated "Custom Relation: {0}"
					// text with the relation's caption, because these rows were added after
					// TranslateStringDataSet ran.
					DataSet.PutValue(DataSet.Count-1, "Name", "CustomRelation:" + CRsOrgaUnit[i].Name);
					DataSet[DataSet.Count-1][0].TranslatedDatum = 
						string.Format(SolTr.Translate("Custom Relation: {0}"), CRsOrgaUnit[i].Caption);
				}
			}
			
			return DataSet;
		}

		/// <summary>
		/// Queries support rows whose YObject contains the org unit. Each row is joined to the
		/// supported object (via Object) and to the X-side object (via XObject), and rows are
		/// sorted by object name and version. The columns are then merged into one multi-line Name,
		/// and the dates are added only when bUseDate is set.
		/// </summary>
		public static AlfaDataSet GetOrgaUnitDesktopBusinessSupports(IAlfaContext aCntx, AlfaReference anOrgaUnit, 
		                                                             string aSupportClass, string anObjectClass, string anXClass, 
		                                                             string anIcon, bool bUseDate)
		{
			string sSelect = anObjectClass + ".Name," + anObjectClass + ".Version," + 
				anXClass + ".LevelID," + anXClass + ".Name";
			if (bUseDate)
				sSelect += "," + aSupportClass + ".StartDate," + aSupportClass + ".EndDate";
			AlfaSql Sql = new AlfaSql(aSupportClass, sSelect, anObjectClass + ".Name,"+ anObjectClass + ".Version");
			// Both joins are inner joins, so support rows whose Object or XObject doesn't resolve
			// to a row of the given class are dropped. This is why callers query once per class
			// combination and merge the results.
			Sql.Join = "INNERJOIN " + anObjectClass + " ON " + aSupportClass + ".Object = " + anObjectClass + 
				".REFSTR\r\n" + "INNERJOIN " + anXClass + " ON " + aSupportClass + ".XObject = " + anXClass + 
				".REFSTR";
			Sql.Where = aSupportClass + ".YObject CONTAINS '" + anOrgaUnit + "'";
			
			AlfaDataSet DataSet = aCntx.GetDataSet(Sql);
			// The merges run in order, each folding the listed columns into the named column. For
			// example, Application "CRM" version "2.0" with process LevelID "1.2" named "Billing"
			// becomes "CRM 2.0\r\n1.2 Billing" after the third join.
			DataSet.JoinColumns(anObjectClass + ".Name," + anObjectClass + ".Version", anObjectClass + ".Name", " ");
			DataSet.JoinColumns(anXClass + ".LevelID," + anXClass + ".Name", anXClass + ".Name", " ");
			DataSet.JoinColumns(anObjectClass + ".Name," + anXClass + ".Name", anObjectClass + ".Name", "\r\n");
			DataSet.RenameColumn(anObjectClass + ".Name", "Name");
			if (bUseDate) {
				// Dates become "start-end" and are put on a third line under the name text.
				DataSet.JoinColumns(aSupportClass + ".StartDate," + aSupportClass + ".EndDate", aSupportClass + ".StartDate", "-");
				DataSet.JoinColumns("Name," + aSupportClass + ".StartDate", "Name", "\r\n");
			}
			// The Icon column is added only for a non-empty icon, and every row gets the same
			// value. Callers pass the object class name, so merged rows of different classes can
			// still be told apart.
			if (anIcon != "") {
				DataSet.AddColumn("Icon", AlfaValueType.String, false);
				DataSet.SetColumnValue("Icon", anIcon);
			}
			return DataSet;
		}

		/// <summary>
		/// Returns the objects of one dimension of the given org unit, usually with their display
		/// text in a column named Name. Keys from GetArchitectureDimensionsDataSet are handled by
		/// the switch, and a "CustomRelation:" key falls through to the custom relation lookup.
		/// "Affecting Value Nodes" and any unknown key return null, so callers must handle null.
		/// </summary>
		public static AlfaDataSet GetOrgaUnitDesktopElements(IAlfaContext aCntx, AlfaReference anOrgaUnit, string aDimension)
		{
			AlfaSql Sql;
			switch (aDimension) {
				case "Sub-Organizations" :
					// organizations
					Sql = new AlfaSql("OrgaUnit", "Name", "Name");
					Sql.Where = "BelongsTo CONTAINS '" + anOrgaUnit + "'";
					return aCntx.GetDataSet(Sql);

				case "Business Processes" :
					// processes
					Sql = new AlfaSql("BusinessProcess", "BusinessProcess.LevelIDNum,BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.LevelIDNum,BusinessProcess.Name");
					Sql.Join = "INNERJOIN OrgaUnit ON OrgaUnit.Processes = BusinessProcess.REFSTR";
					Sql.Where = "OrgaUnit.REFSTR = '" + anOrgaUnit + "'";
					AlfaDataSet DataSet = aCntx.GetDataSet(Sql);
					DataSet.RemoveColumn("BusinessProcess.LevelIDNum");
					DataSet.JoinColumns("BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.Name", " ");
					DataSet.RenameColumn("BusinessProcess.Name", "Name");
					return DataSet;

				case "Market Products" :
					// products
					Sql = new AlfaSql("MarketProduct", "MarketProduct.Name", "MarketProduct.Name");
					Sql.Join = "INNERJOIN OrgaUnit ON OrgaUnit.Products = MarketProduct.REFSTR";
					Sql.Where = "OrgaUnit.REFSTR = '" + anOrgaUnit + "'";
					DataSet = aCntx.GetDataSet(Sql);
					DataSet.RenameColumn("MarketProduct.Name", "Name");
					return DataSet;

				case "ICT Objects" :
					//ICT Objects
					Sql = new AlfaSql("ICTObject", "Name", "Name");
					Sql.Where = "Owner CONTAINS '" + anOrgaUnit + "'";
					return aCntx.GetDataSet(Sql);

				case "Business Support" :
					// business support
					DataSet = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, "BusinessSupport", "Application", 
					                                             "BusinessProcess", "", true);
					AlfaDataSet BSParts = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, "BusinessSupport", 
					                                                         "Application", "Domain", "", true);
					DataSet.AddDataSet(BSParts, false);
					return DataSet;

				case "Tactical Business Support" :
					// tactical business support
					DataSet = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, "TacticalBusinessSupport", "Application", 
					                                             "BusinessProcess", "Application", true);
					AlfaDataSet TBSParts = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, 
					                                                          "TacticalBusinessSupport", "ICTObject", "BusinessProcess", 
					                                                          "ICTObject", true);
					DataSet.AddDataSet(TBSParts, false);
					TBSParts = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, "TacticalBusinessSupport", 
					                                              "ICTObjectVirtual", "BusinessProcess", 
					                                              "ICTObjectVirtual", true);
					DataSet.AddDataSet(TBSParts, false);
					TBSParts = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, "TacticalBusinessSupport", "Application", 
					                                              "Domain", "Application", true);
					DataSet.AddDataSet(TBSParts, false);
					TBSParts = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, "TacticalBusinessSupport", "ICTObject", 
					                                              "Domain", "ICTObject", true);
					DataSet.AddDataSet(TBSParts, false);
					TBSParts = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, "TacticalBusinessSupport", 
					                                              "ICTObjectVirtual", "Domain", 
					                                              "ICTObjectVirtual", true);
					DataSet.AddDataSet(TBSParts, false);
					return DataSet;

				case "Strategic Business Support" :
					// strategic business support
					DataSet = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, "StrategicBusinessSupport", "ICTObject", 
					                                             "BusinessProcess", "ICTObject", false);
					AlfaDataSet SBSParts = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, 
					                                                          "StrategicBusinessSupport", "ICTObjectVirtual", 
					                                                          "BusinessProcess", "ICTObjectVirtual", false);
					DataSet.AddDataSet(SBSParts, false);
					SBSParts = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, "StrategicBusinessSupport", "ICTObject", 
					                                              "Domain", "ICTObject", false);
					DataSet.AddDataSet(SBSParts, false);
					SBSParts = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, "StrategicBusinessSupport", 
					                                              "ICTObjectVirtual", "Domain", 
					                                              "ICTObjectVirtual", false);
					DataSet.AddDataSet(SBSParts, false);
					return DataSet;

				case "Soluton Business Support" :
					// solution business support
					DataSet = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, "SolutionBusinessSupport", "Application", 
					                                             "BusinessProcess", "", true);
					AlfaDataSet LBSParts = GetOrgaUnitDesktopBusinessSupports(aCntx, anOrgaUnit, 
					                                                          "SolutionBusinessSupport", "Application", "Domain", 
					                                                          "", true);
					DataSet.AddDataSet(LBSParts, false);
					return DataSet;

				case "Own Demands" :
					// demands
					Sql = new AlfaSql("Demand", "Name", "Name");
					Sql.Where = "RequestingOrganization CONTAINS '" + anOrgaUnit + "'";
					return aCntx.GetDataSet(Sql);

				case "Affected Demands" :
					// demands
					Sql = new AlfaSql("Demand", "Demand.Name", "Demand.Name");
					Sql.Join = "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR";
					Sql.Where = "DemandArch.Object CONTAINS '" + anOrgaUnit + "'";
					DataSet = aCntx.GetDataSet(Sql);
					DataSet.RenameColumn("Demand.Name", "Name");
					return DataSet;

				case "Affecting Projects" :
					// projects
					Sql = new AlfaSql("Project", "Project.Name,Project.Type,Project.Stereotype", "Project.Name");
					Sql.Join = "INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR";
					Sql.Where = "ProjectArch.Object CONTAINS '" + anOrgaUnit + "'";
					DataSet = aCntx.GetDataSet(Sql);
					// Builds "Name : Stereotype" first and then adds the type on a second line,
					// for example "Upgrade : Migration\r\nInternal".
					DataSet.JoinColumns("Project.Name,Project.Stereotype", "Project.Name", " : ");
					DataSet.JoinColumns("Project.Name,Project.Type", "Project.Name", "\r\n");
					DataSet.RenameColumn("Project.Name", "Name");
					return DataSet;

				case "Own Value Nodes" :
					// value nodes
					Sql = new AlfaSql("ValueNode", "Name,Stereotype", "Name");
					Sql.Where = "ResponsibleOrganization CONTAINS '" + anOrgaUnit + "'";
					return aCntx.GetDataSet(Sql);

				case "Affecting Value Nodes" :
					return null;

				case "Skill Requests" :
					// skill requests
					Sql = new AlfaSql("SkillRequest", "Skill.Name,Project.Name", "Skill.Name");
					Sql.Join = "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR\r\nINNERJOIN Project ON SkillRequest.Project = Project.REFSTR";
					Sql.Where = "SkillRequest.Organization CONTAINS '" + anOrgaUnit + "'";
					DataSet = aCntx.GetDataSet(Sql);
					DataSet.JoinColumns("Skill.Name,Project.Name", "Skill.Name", "\r\n");
					DataSet.RenameColumn("Skill.Name", "Name");
					return DataSet;
					

				case "Skill Offers" :
					// skill offers
					Sql = new AlfaSql("SkillOffer", "Skill.Name", "Skill.Name");
					Sql.Join = "INNERJOIN Skill ON SkillOffer.Skill = Skill.REFSTR";
					Sql.Where = "SkillOffer.Organization CONTAINS '" + anOrgaUnit + "'";
					DataSet = aCntx.GetDataSet(Sql);
					DataSet.RenameColumn("Skill.Name", "Name");
					return DataSet;

				case "Roles" :
				   // roles
					Hashtable relevantClasses = new Hashtable();
					Sql = new AlfaSql("Role","Object","");
					Sql.Where = "(AND Responsible CONTAINS '" + anOrgaUnit + "' Object IS NOT NULL)";
					AlfaDataSet totalDataset = aCntx.GetDataSet(Sql);
					for(int RowIdx = 0; RowIdx < totalDataset.Count; RowIdx++) {
						AlfaReference ObjectReference = totalDataset.GetReference (RowIdx, "Object"); 
						//-- collect each relevant class once
						if (relevantClasses[ObjectReference.ClassId] == null) {
							AlfaClass objectClass = aCntx.FindClassById (ObjectReference.ClassId); 
							if (objectClass != null && objectClass.HasTable)
								relevantClasses.Add(objectClass.Id, objectClass);
						}
					}
					// The first-pass data set is released, and the variable is reused below as the
					// accumulator. It stays null, and is returned as null, when no class was
					// collected.
					totalDataset = null;

					//-- Produce DataSet for each class
					IDictionaryEnumerator iDict = relevantClasses.GetEnumerator();
					// Hashtable enumeration order is not defined, so the order of the per-class
					// blocks in the merged result can vary between runs.
					while (iDict.MoveNext()) {
						AlfaClass objectClass = (AlfaClass)iDict.Value;
						// The columns become LevelID (first, if the class has it), Name, and
						// Version (last, if the class has it). Each is then prefixed with the
						// class name, for example "Application.Name,Application.Version".
						AlfaStrArray columnList = new AlfaStrArray("Name");
						if(objectClass.HasProperty("LevelID"))
							columnList.Insert(0, "LevelID");
						if(objectClass.HasProperty("Version"))
							columnList.Add("Version");
						columnList.AddPrefix(objectClass.Name + ".");
						Sql = new AlfaSql("Role", columnList.ToCommaString() + ",RoleType.Name,", columnList.ToCommaString());
						Sql.Join = "INNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR\r\nINNERJOIN " + objectClass.Name + " ON Role.Object = " + objectClass.Name + ".REFSTR";
						Sql.Where = "Role.Responsible CONTAINS '" + anOrgaUnit + "'";
						AlfaDataSet subDataset = aCntx.GetDataSet(Sql);
						// The object's columns are merged into one Name with spaces, and the role
						// type is added on a second line, giving for example "1.2
						// Billing\r\nOwner".
						subDataset.JoinColumns(columnList.ToCommaString(), objectClass.Name + ".Name", " ");
						subDataset.RenameColumn(objectClass.Name + ".Name", "Name");
						subDataset.JoinColumns("Name,RoleType.Name", "Name", "\r\n");
						if (totalDataset == null)
							totalDataset = subDataset;
						else
							totalDataset.AddDataSet(subDataset, false);
					}
					return totalDataset;
			}

	 		//-- custom relations
	 		const string CRPrefix = "CustomRelation:";
	 		if (aDimension.StartsWith(CRPrefix)) {
		 		// Replace removes every occurrence of the prefix, not only the leading one, to get
		 		// the relation name that is looked up.
		 		string CRName = aDimension.Replace(CRPrefix, "");
				AlfaCustomRelation aCR;
				try {
					aCR = AlfaCustomRelationsManager.GetClassRelations(aCntx.ModelSource, "OrgaUnit").FindByName(CRName);
					if (aCR != null) {
						//-- DataSet with all objects of CR
						AlfaDataSet CRdataSet = AlfaCustomRelationsManager.GetCustomRelationDataSet(aCntx.ModelSource, anOrgaUnit, aCR);
						if (!AlfaDataSet.IsNullOrEmpty(CRdataSet)) {
							// The result uses the relation's own columns. With none it is returned
							// as is, a single column is renamed to Name, and several columns are
							// merged with spaces into the first and then renamed to Name.
							AlfaStrArray columnList = new AlfaStrArray(CRdataSet.Columns);
							if (columnList.Count == 0)
								return CRdataSet;
							//-- just one attribute in table ->done
							if (CRdataSet.Columns.Count == 1)
								CRdataSet.RenameColumn(columnList[0], "Name");
							//-- > 1 attribute -> concat
							else {
								CRdataSet.JoinColumns(columnList.ToCommaString(), columnList[0], " ");
								CRdataSet.RenameColumn(columnList[0], "Name");
							}
							//-- we need some "icon" for TreeView
							string ClassName = aCntx.GetClassName(CRdataSet[0].Reference);
							CRdataSet.AddColumn("Icon", AlfaValueType.String, false);
							CRdataSet.SetColumnValue("Icon", ClassName);
							return CRdataSet;
						}
					}
				} catch {
				}
	 		}
			return null;
		}

		/// <summary>
		/// Moves objects of one dimension from aSrcOrg to aTargetOrg, using the same keys as
		/// GetOrgaUnitDesktopElements. A non-empty anObjRef moves only that object, and an empty
		/// one moves all of the source's objects in that dimension. Some dimensions move relations,
		/// while others rewrite a reference field with a direct update.
		/// </summary>
		public static void MoveObject(IAlfaContext aCntx, string aDimension, AlfaReference aSrcOrg, AlfaReference aTargetOrg, AlfaReference anObjRef)
		{
			switch (aDimension) {
				case "Sub-Organizations" :
					// organizations
					OrgaUnitManager OrgaUnitMgr = new OrgaUnitManager(aCntx);
					string Stereotype = aCntx.GetStrValue(aTargetOrg, "Stereotype", false);
					AlfaStrArray Substereotypes = new AlfaStrArray();
					if (OrgaUnitMgr.HasStereotypes)
						Substereotypes = OrgaUnitMgr.GetSubStereotypeNames(Stereotype);
					
					if (!anObjRef.IsEmpty) {
						//-- z. B "Unternehmen in Einheit neu anlegen" -> direkt in Einheit einfügen
						if (OrgaUnitMgr.HasStereotypes) {
							string ObjStereotype = aCntx.GetStrValue(anObjRef, "Stereotype", false);
							if (!Substereotypes.Contains(ObjStereotype))
								throw new AlfaSolutionException(string.Format(SolTr.Translate("An organization of the stereotype {0} cannot be assigned to an organization of the stereotype {1}."), ObjStereotype, Stereotype));
						}
						
						// Unlike the other relation-based cases, this one only calls AddRelation
						// on the target.
						aCntx.AddRelation(aTargetOrg, "ConsistsOf", anObjRef);
					}
					else {
						// All sub-units of the source are found through their BelongsTo field.
						// Each is checked and linked in turn, so if one fails the check, the rows
						// processed before it keep their new relation.
						AlfaSql Sql = new AlfaSql("OrgaUnit", "Name,Stereotype", "Name,Stereotype");
						Sql.Where = "BelongsTo CONTAINS '" + aSrcOrg + "'";
						AlfaDataSet DataSet = aCntx.GetDataSet(Sql);
						for (int i = 0; i < DataSet.Count; i++) {
							if (OrgaUnitMgr.HasStereotypes) {
								string ObjStereotype = DataSet.GetString(i, "Stereotype", false);
								if (!Substereotypes.Contains(ObjStereotype))
									throw new AlfaSolutionException(string.Format(SolTr.Translate("An organization of the stereotype {0} cannot be assigned to an organization of the stereotype {1}."), ObjStereotype, Stereotype));
							}
							
							aCntx.AddRelation(aTargetOrg, "ConsistsOf", DataSet[i].Reference);
						}
					}
					break;

				case "Business Processes" :
					// processes
					if (!anObjRef.IsEmpty) {
						aCntx.RemoveRelation(aSrcOrg, "Processes", anObjRef);
						aCntx.AddRelation(aTargetOrg, "Processes", anObjRef);
					}
					else {
						// The reference list is read once before the loop, so removing relations
						// inside the loop does not affect which objects are visited.
						AlfaRefArray Refs = aCntx.GetRefArrayValue(aSrcOrg, "Processes");
						for (int i = 0; i < Refs.Count; i++) {
							aCntx.RemoveRelation(aSrcOrg, "Processes", Refs[i]);
							aCntx.AddRelation(aTargetOrg, "Processes", Refs[i]);
						}
					}
					break;

				case "Market Products" :
					// products
					if (!anObjRef.IsEmpty) {
						aCntx.RemoveRelation(aSrcOrg, "Products", anObjRef);
						aCntx.AddRelation(aTargetOrg, "Products", anObjRef);
					}
					else {
						AlfaRefArray Refs2 = aCntx.GetRefArrayValue(aSrcOrg, "Products");
						for (int i = 0; i < Refs2.Count; i++) {
							aCntx.RemoveRelation(aSrcOrg, "Products", Refs2[i]);
							aCntx.AddRelation(aTargetOrg, "Products", Refs2[i]);
						}
					}
					break;

				case "ICT Objects" :
					// ICTObjects
					if (!anObjRef.IsEmpty) {
						AlfaObjectUpdateSql objUpdateSql = new AlfaObjectUpdateSql("ICTObject", anObjRef);
						// The update assigns the target to Owner rather than adding it, so any
						// other owners in that field are replaced as well.
						objUpdateSql.Update = "Owner = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					else {
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("ICTObject");
						// The bulk form rewrites Owner on every ICTObject whose Owner contains the
						// source. Each such object ends up owned by the target alone.
						objUpdateSql.Where = "Owner CONTAINS '" + aSrcOrg + "'";
						objUpdateSql.Update = "Owner = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					break;
		
				case "Business Support" :
					// business support
					if (!anObjRef.IsEmpty) {
						AlfaObjectUpdateSql objUpdateSql = new AlfaObjectUpdateSql("BusinessSupport", anObjRef);
						// Support rows keep the organization in YObject. This rewrites that field
						// on one support row (identified by anObjRef) or, below, on every row of
						// the source.
						objUpdateSql.Update = "YObject = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					else {
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("BusinessSupport");
						objUpdateSql.Where = "YObject CONTAINS '" + aSrcOrg + "'";
						objUpdateSql.Update = "YObject = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					break;

				case "Tactical Business Support" :
					// tactical business support
					if (!anObjRef.IsEmpty) {
						AlfaObjectUpdateSql objUpdateSql = new AlfaObjectUpdateSql("TacticalBusinessSupport", anObjRef);
						objUpdateSql.Update = "YObject = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					else {
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("TacticalBusinessSupport");
						objUpdateSql.Where = "YObject CONTAINS '" + aSrcOrg + "'";
						objUpdateSql.Update = "YObject = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					break;

				case "Strategic Business Support" :
					// strategic business support
					if (!anObjRef.IsEmpty) {
						AlfaObjectUpdateSql objUpdateSql = new AlfaObjectUpdateSql("StrategicBusinessSupport", anObjRef);
						objUpdateSql.Update = "YObject = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					else {
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("StrategicBusinessSupport");
						objUpdateSql.Where = "YObject CONTAINS '" + aSrcOrg + "'";
						objUpdateSql.Update = "YObject = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					break;

				case "Soluton Business Support" :
					// solution business support
					if (!anObjRef.IsEmpty) {
						AlfaObjectUpdateSql objUpdateSql = new AlfaObjectUpdateSql("SolutionBusinessSupport", anObjRef);
						objUpdateSql.Update = "YObject = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					else {
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("SolutionBusinessSupport");
						objUpdateSql.Where = "YObject CONTAINS '" + aSrcOrg + "'";
						objUpdateSql.Update = "YObject = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					break;

				case "Own Demands" :
					// demands
					if (!anObjRef.IsEmpty) {
						AlfaObjectUpdateSql objUpdateSql = new AlfaObjectUpdateSql("Demand", anObjRef);
						objUpdateSql.Update = "RequestingOrganization = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					else {
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("Demand");
						objUpdateSql.Where = "RequestingOrganization CONTAINS '" + aSrcOrg + "'";
						objUpdateSql.Update = "RequestingOrganization = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					break;

				case "Affected Demands" :
					// demands
					if (!anObjRef.IsEmpty) {
						// Here anObjRef is the demand, not the link row, so the DemandArch row is
						// found by both the demand and the source unit. Only that link's Object is
						// switched to the target.
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("DemandArch");
						objUpdateSql.Where = "(AND Demand CONTAINS '" + anObjRef + "' Object CONTAINS '" + aSrcOrg + "')";
						objUpdateSql.Update = "Object = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					else {
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("DemandArch");
						objUpdateSql.Where = "Object CONTAINS '" + aSrcOrg + "'";
						objUpdateSql.Update = "Object = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					break;

				case "Affecting Projects" :
					// projects
					if (!anObjRef.IsEmpty) {
						// As with demands, anObjRef is the project, and only ProjectArch links
						// joining it to the source unit are moved.
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("ProjectArch");
						objUpdateSql.Where = "(AND Project CONTAINS '" + anObjRef + "' Object CONTAINS '" + aSrcOrg + "')";
						objUpdateSql.Update = "Object = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					else {
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("ProjectArch");
						objUpdateSql.Where = "Object CONTAINS '" + aSrcOrg + "'";
						objUpdateSql.Update = "Object = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					break;

				case "Own Value Nodes" :
					// ValueNodes
					if (!anObjRef.IsEmpty) {
						AlfaObjectUpdateSql objUpdateSql = new AlfaObjectUpdateSql("ValueNode", anObjRef);
						objUpdateSql.Update = "ResponsibleOrganization = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					else {
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("ValueNode");
						objUpdateSql.Where = "ResponsibleOrganization CONTAINS '" + aSrcOrg + "'";
						objUpdateSql.Update = "ResponsibleOrganization = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					break;

				case "Skill Requests" :
					// skill requests
					if (!anObjRef.IsEmpty) {
						AlfaObjectUpdateSql objUpdateSql = new AlfaObjectUpdateSql("SkillRequest", anObjRef);
						objUpdateSql.Update = "Organization = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					else {
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("SkillRequest");
						objUpdateSql.Where = "Organization CONTAINS '" + aSrcOrg + "'";
						objUpdateSql.Update = "Organization = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					break;

				case "Skill Offers" :
					// skill offers
					if (!anObjRef.IsEmpty) {
						AlfaObjectUpdateSql objUpdateSql = new AlfaObjectUpdateSql("SkillOffer", anObjRef);
						objUpdateSql.Update = "Organization = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					else {
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("SkillOffer");
						objUpdateSql.Where = "Organization CONTAINS '" + aSrcOrg + "'";
						objUpdateSql.Update = "Organization = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					break;

				case "Roles" :
					// roles
					if (!anObjRef.IsEmpty) {
						// In single mode anObjRef is the role itself, and its Responsible field is
						// replaced by the target.
						AlfaObjectUpdateSql objUpdateSql = new AlfaObjectUpdateSql("Role", anObjRef);
						objUpdateSql.Update = "Responsible = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					else {
						AlfaUpdateSql objUpdateSql = new AlfaUpdateSql("Role");
						objUpdateSql.Where = "Responsible CONTAINS '" + aSrcOrg + "'";
						objUpdateSql.Update = "Responsible = '" + aTargetOrg + "'";
						aCntx.ModelSource.ExecuteCommandSqlDirect(objUpdateSql, true);
					}
					break;
			}

			//-- move a Custom Relation
			if (aDimension.StartsWith("CustomRelation:")) {
				// A custom relation move has no switch case of its own, so it is reached only
				// through this prefix check. An unknown relation name returns without changes.
				string CRName = aDimension.Replace("CustomRelation:", "");
				AlfaCustomRelation aCR;
				try {
					aCR = AlfaCustomRelationsManager.GetClassRelations(
						aCntx.ModelSource, "OrgaUnit").FindByName(CRName);
					if (aCR == null)
						return;
					
					if (!anObjRef.IsEmpty) {
						// Each side of the relation is moved only if it is defined. The forward
						// property is moved from source unit to target unit, and the back property
						// on the object is switched from source to target.
						if (aCR.Property != "") {
							aCntx.RemoveRelation(aSrcOrg, aCR.Property, anObjRef);
							aCntx.AddRelation(aTargetOrg, aCR.Property, anObjRef);
						}
						if (aCR.BackProperty != "") {
							aCntx.RemoveRelation(anObjRef, aCR.BackProperty, aSrcOrg);
							aCntx.AddRelation(anObjRef, aCR.BackProperty, aTargetOrg);
						}
					}
					else {
						//-- DataSet with all objects of CR
						AlfaDataSet CRdataSet = AlfaCustomRelationsManager.GetCustomRelationDataSet(aCntx.ModelSource, aSrcOrg, aCR);
						if (AlfaDataSet.IsNullOrEmpty(CRdataSet))
							return;
						
						for (int i = 0; i < CRdataSet.Count; i++) {
							// The parameter is reused as the loop's current object, so both sides
							// of the relation are handled per row.
							anObjRef = CRdataSet[i].Reference;
							if (aCR.Property != "") {
								aCntx.RemoveRelation(aSrcOrg, aCR.Property, anObjRef);
								aCntx.AddRelation(aTargetOrg, aCR.Property, anObjRef);
							}
							if (aCR.BackProperty != "") {
								aCntx.RemoveRelation(anObjRef, aCR.BackProperty, aSrcOrg);
								aCntx.AddRelation(anObjRef, aCR.BackProperty, aTargetOrg);
							}
						}
					}
				} catch {
					// Unlike the lookup in GetOrgaUnitDesktopElements, errors here are rethrown to
					// the caller, so a failed move is not silent.
					throw;
				}
			}
		}
		#endregion
	}
}
