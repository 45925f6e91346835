/*
 * Keeps an in-memory list of license templates, each with optional policy detail holding up to
 * three policy groups (user login, object creation, user access) whose policy items carry
 * sub-items. Templates are loaded from the database either from linked rows (template, policy
 * base, policy group, policy item, policy sub-item, each pointing to its parent's reference) or
 * from XML columns on the template row. They are edited in memory through the create, remove and
 * paste methods, which rebuild the list, and are written back by SaveIntoDatabase inside one
 * in-memory transaction. Removals only queue references, which SaveIntoDatabase deletes after
 * writing, so removed nodes stay stored until the next save. The whole list can also travel as one
 * serialized XML attribute through ReadXml and WriteXml, or be appended to with MergeContent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using QuanoLix;
namespace AlfaCore.Licensing.V3
{
	public class AlfaLicenseTemplateManager : IAlfaXmlSerializable
	{

		#region define variables;
		private AlfaModelSource ms;
		private List<AlfaLicenseTemplate> alfaLicenseTemplates ;
		/// <summary>
		/// References waiting for cascade deletion. RemoveLicenseNode fills it, and
		/// SaveIntoDatabase and Clear empty it.
		/// </summary>
		private AlfaRefArray removedObjects = new AlfaRefArray();
		#endregion
		#region Define Properties
		/// <summary>
		/// Returns the live list. The read, remove, paste and ReadXml methods assign a new list to
		/// the field, so a list fetched earlier stops tracking the manager after those calls.
		/// </summary>
		public List<AlfaLicenseTemplate> AnLicenseTemplates
		{
			get { return alfaLicenseTemplates; }
		}
		public AlfaModelSource ModelSource
		{
			get { return ms; }
		}

		#endregion

		#region Define Methods
		public AlfaLicenseTemplateManager(AlfaModelSource aModelSource)
		{
			ms = aModelSource;
			alfaLicenseTemplates = new List<AlfaLicenseTemplate>();
		}
		#region Create Template
		/// <summary>
		/// The name is made unique against the existing template names, so with "Std" taken the
		/// result is "Std_1". The empty reference marks the template as new, and SaveIntoDatabase
		/// writes new templates whether or not Changed is set.
		/// </summary>
		public AlfaLicenseTemplate CreateLicenseTemplate(string aNewName)
		{
			AlfaLicenseTemplate  alfaLicenseTemplate = new AlfaLicenseTemplate
				                                          {
					                                          Name = GetTemplateUniqueName(aNewName), Reference = AlfaReference.Empty, Active = true,
					                                          TechInfo = new IxviDexInfo(false, true)
				                                          };
			alfaLicenseTemplates.Add(alfaLicenseTemplate);
			return alfaLicenseTemplate;
		}

		/// <summary>
		///  Create the License Template details 
		/// </summary>
		/// <param name="sTemplateName"> Template Name </param>
		/// <returns> returns created template  </returns>
		public AlfaLicenseTemplate CreateLicenseItemTemplate(string sTemplateName) {
			// Uses the first template whose name matches ignoring case. It replaces any existing
			// detail, which drops that template's policy groups, and returns null with nothing
			// changed when no template matches.
			AlfaLicenseTemplate template = alfaLicenseTemplates.Find(item => string.Equals(sTemplateName, item.Name, StringComparison.OrdinalIgnoreCase));
			if (template != null)
				template.AlfaLicenseDetail = new AlfaLicenseItems(AlfaReference.Empty, sTemplateName);
			return template;
		}

		/// <summary>
		///  Create a policy group in the License Template 
		/// </summary>
		/// <param name="anSrcTemplate">Source Template </param>
		/// <param name="anPolicyType"> Policy Type </param>
		/// <param name="aNewName"> New Template Name</param>
		/// <returns> returns the source template  </returns>
		public AlfaLicenseItems CreatePolicyTemplate(AlfaLicenseItems anSrcTemplate, AlfaLicensePolicyTypes anPolicyType, string aNewName)
		{
			if (anSrcTemplate == null)
				return null;

			// Replaces the group of the given type with a new, empty, unsaved group. Policy type
			// values other than these three leave the detail as it was, and the same instance is
			// returned either way.
			switch (anPolicyType)
			{
				case AlfaLicensePolicyTypes.UserLoginPolicy:
					anSrcTemplate.UserLoginPolicies = new AlfaLicUserLoginPolicies(AlfaReference.Empty, true);
					break;
				case AlfaLicensePolicyTypes.ObjectCreationPolicy:
					anSrcTemplate.ObjectCreationPolicies = new AlfaLicObjectCreationPolicies(AlfaReference.Empty, true);
					break;
				case AlfaLicensePolicyTypes.UserAccessPolicy:
					anSrcTemplate.UserAccessPolicies = new AlfaLicUserAccessPolicies(AlfaReference.Empty, true);
					break;
			}
			return anSrcTemplate;
		}

		/// <summary>
		///  Create a policy item.
		/// </summary>
		/// <param name="aNewName">New Name</param>
		/// <param name="anTemplateParent">Parent Template</param>
		/// <returns> returns created policy </returns>
		public AlfaLicenseItem CreateLicensePolicyItemTemplate(string aNewName, AlfaLicenseItems anTemplateParent)
		{
			// The new item is not attached to any group, so the caller must add it. Its name is
			// unique across the items of all three groups, so one name cannot be used twice in the
			// same detail.
			return new AlfaLicenseItem { Name = GetPolicyItemTemplateUniqueName(aNewName, anTemplateParent), Reference = AlfaReference.Empty };
		}

		/// <summary>
		///  Create a policy sub item.
		/// </summary>
		/// <param name="sNewName">New Name</param>
		/// <param name="torlafenLicenseItems">License Items</param>
		/// <returns> returns created Policy </returns>
		public AlfaSubLicenseItem CreateLicensePolicySubItemTemplate(string sNewName, AlfaLicenseItems alfaLicenseItems)
		{
			// Like the item variant, this returns a detached sub-item. Its name is unique across
			// the sub-items of every item in every group of the detail.
			return new AlfaSubLicenseItem { Name = GetPolicySubItemTemplateUniqueName(sNewName, alfaLicenseItems), Reference = AlfaReference.Empty };
		}
		#endregion
		#region Read / Write Methods
		public void ReadFromDatabase(AlfaReference anTemplateReference) 
		 {
			 // Clear empties the old list object in place and drops pending removals before a
			 // fresh list is assigned. Any holder of the previous AnLicenseTemplates list
			 // therefore sees it emptied.
			 Clear();
			alfaLicenseTemplates = new List<AlfaLicenseTemplate>();
			 // If the template class reports no properties, the manager is left with an empty
			 // list.
			 string attributes = AlfaLicenseTemplate.GetClassProperties(ms);
			 if (string.IsNullOrWhiteSpace(attributes))
				 return;
			 // By default only rows without TemplateXML are read, meaning templates stored as
			 // linked rows. A non-empty reference replaces the whole filter with a REFSTR match,
			 // so that row is read whether or not it has XML.
			 AlfaSql sql = new AlfaSql("ALFA_LICENSE_TEMPLATE", attributes, "") {Where = $" TemplateXML IS NULL",};
			if (!AlfaReference.IsNullOrEmpty(anTemplateReference))
				sql.Where = " REFSTR = "+ anTemplateReference.ToSqlString();

			AlfaDataSet aDataSet = ms.GetDataSet(sql);
			 for (int i = 0; i < aDataSet.Count; i++)
			 {
				 AlfaLicenseTemplate alfaLicenseTemplate = new AlfaLicenseTemplate();
				 alfaLicenseTemplate.ReadFromDataSet(aDataSet, i);
				 alfaLicenseTemplate.ParametersList = new AlfaLicenseTemplateParameters();
				 alfaLicenseTemplate.ParametersList.ReadFromDB(ms, alfaLicenseTemplate.Reference);
				 // Detail comes from the policy base rows linked to this template. The detail's
				 // Active flag is then overwritten with the template's own flag.
				 alfaLicenseTemplate.AlfaLicenseDetail = ReadLicenseTemplateDetails(alfaLicenseTemplate.Reference);
				 if (alfaLicenseTemplate.AlfaLicenseDetail != null)
					 alfaLicenseTemplate.AlfaLicenseDetail.Active = alfaLicenseTemplate.Active;
				 alfaLicenseTemplates.Add(alfaLicenseTemplate);
			 }
		 }

		public void ReadFromDatabase(string sTemplateName)
		{
			Clear();
			alfaLicenseTemplates = new List<AlfaLicenseTemplate>();
			AlfaClass licenseTemplateClass = ms.FindClassByName("ALFA_LICENSE_TEMPLATE");
			// SELECT * is used so the TemplateXML and PARAMETERS columns are available. Single
			// quotes in the name are doubled for the SQL literal, and a null name compares NAME
			// with an empty string.
			AlfaNativeSql nativeSql = new AlfaNativeSql("SELECT * FROM " + licenseTemplateClass.DBTableName + $" where {"NAME"}='{sTemplateName?.Replace("'", "''")}'");
			AlfaDataSet aDataSet = ms.GetDataSetSql(nativeSql);
			// A null dataset, null rows or zero rows leave the manager with an empty list.
			if (aDataSet?.Rows == null) return;
			if (aDataSet.Rows?.Count <= 0) return;
			for (int i = 0; i < aDataSet.Rows.Count; i++)
			{
				AlfaLicenseTemplate alfaLicenseTemplate = new AlfaLicenseTemplate();
				alfaLicenseTemplate.ReadFromDataSet(aDataSet, i);

				// Reading License template & parameters from new xml field
				string licenseTemplateXml = aDataSet.GetString(i, "TemplateXML");
				string parametersXml = aDataSet.GetString(i, "PARAMETERS");

				// Handle parameters - either from XML or DB
				alfaLicenseTemplate.ParametersList = new AlfaLicenseTemplateParameters();
				// A non-blank PARAMETERS column wins over the parameter rows. The same choice
				// applies to the detail below, where XML in TemplateXML replaces the linked-row
				// read.
				if (string.IsNullOrWhiteSpace(parametersXml))
				{
					alfaLicenseTemplate.ParametersList.ReadFromDB(ms, alfaLicenseTemplate.Reference);
				}
				else
				{
					alfaLicenseTemplate.ParametersList = XmlSerializableUtils.DeserializeFromXml<AlfaLicenseTemplateParameters>(parametersXml);
				}
				// Handle license details - either from XML or DB
				if (string.IsNullOrWhiteSpace(licenseTemplateXml))
				{
					alfaLicenseTemplate.AlfaLicenseDetail = ReadLicenseTemplateDetails(alfaLicenseTemplate.Reference);
				}
				else
				{
					alfaLicenseTemplate.AlfaLicenseDetail = XmlSerializableUtils.DeserializeFromXml<AlfaLicenseItems>(licenseTemplateXml);
				}
				// Whichever source supplied the detail, its Active flag follows the template's
				// flag.
				if (alfaLicenseTemplate.AlfaLicenseDetail != null)
					alfaLicenseTemplate.AlfaLicenseDetail.Active = alfaLicenseTemplate.Active;
				alfaLicenseTemplates.Add(alfaLicenseTemplate);

			}
		}
		

		/// <summary>
		/// For each template, the template row is saved first, then its parameters, the policy
		/// base, each group and finally the group's items and sub-items. Every child's
		/// ParentReference is taken from the instance just saved above it, and queued deletions run
		/// last, all in one in-memory transaction.
		/// </summary>
		public void SaveIntoDatabase()
		{
			if (AnLicenseTemplates == null)
				return;
			ms.StartInMemoryTransaction(true);
			bool success = false;

			try
			{
				AnLicenseTemplates.ForEach(anLicTemplate =>
				{
					// Templates that already have a reference and are not marked Changed are
					// skipped. Templates with an empty reference are always written.
					if (!anLicTemplate.Reference.IsEmpty && !anLicTemplate.Changed)
						return;

					
					// Save License Template in old way
					AlfaInstance instForDB = LicenseCommon.GetInstanceForDB(ms, "ALFA_LICENSE_TEMPLATE", anLicTemplate.Reference);
					anLicTemplate.SaveIntoInstance(instForDB);
					anLicTemplate.ParametersList?.SaveIntoInstance(ms, anLicTemplate.Reference);

					// A template without detail stops here after its row and parameters are saved.
					if (anLicTemplate.AlfaLicenseDetail == null) return;
					AlfaInstance  alfaLicenseDetails = LicenseCommon.GetInstanceForDB(ms, "ALFA_LICTEMPLATE_POLICYBASE", anLicTemplate.AlfaLicenseDetail?.Reference);
					// The detail row is pointed at the template instance before it is saved, so
					// the policy base links to its template.
					anLicTemplate.AlfaLicenseDetail.ParentReference = instForDB.Reference;
					anLicTemplate.AlfaLicenseDetail?.SaveIntoInstanceForTemplate(alfaLicenseDetails);
					
					// Legacy save to instance
					if (anLicTemplate.AlfaLicenseDetail?.UserLoginPolicies != null)
					{
						// Each present group is parented to the policy base instance and saved
						// before its items, so the items can be parented to the group's instance
						// reference.
						anLicTemplate.AlfaLicenseDetail.UserLoginPolicies.ParentReference = alfaLicenseDetails.Reference;
						AlfaInstance userLoginPolicies = LicenseCommon.GetInstanceForDB(ms, "ALFA_LICTEMPLATE_POLICYGROUP", anLicTemplate.AlfaLicenseDetail.UserLoginPolicies.Reference);
						anLicTemplate.AlfaLicenseDetail.UserLoginPolicies.SaveIntoInstance(userLoginPolicies);
						List<AlfaLicenseItem> lstUserLoginPolicies = anLicTemplate.AlfaLicenseDetail.UserLoginPolicies.AlfaLicenseItems?.ToList();
						SaveLicenseItems(lstUserLoginPolicies, userLoginPolicies.Reference);
					}

					if (anLicTemplate.AlfaLicenseDetail?.ObjectCreationPolicies != null)
					{
						anLicTemplate.AlfaLicenseDetail.ObjectCreationPolicies.ParentReference = alfaLicenseDetails.Reference;
						AlfaInstance objCreationPolicies = LicenseCommon.GetInstanceForDB(ms, "ALFA_LICTEMPLATE_POLICYGROUP", anLicTemplate.AlfaLicenseDetail.ObjectCreationPolicies.Reference);
						anLicTemplate.AlfaLicenseDetail.ObjectCreationPolicies.SaveIntoInstance(objCreationPolicies);
						List<AlfaLicenseItem> lstObjCreationPolicies = anLicTemplate.AlfaLicenseDetail.ObjectCreationPolicies.AlfaLicenseItems?.ToList();
						SaveLicenseItems(lstObjCreationPolicies, objCreationPolicies.Reference);
					}

					if (anLicTemplate.AlfaLicenseDetail?.UserAccessPolicies != null)
					{
						anLicTemplate.AlfaLicenseDetail.UserAccessPolicies.ParentReference = alfaLicenseDetails.Reference;
						AlfaInstance userAccessPolicies = LicenseCommon.GetInstanceForDB(ms, "ALFA_LICTEMPLATE_POLICYGROUP", anLicTemplate.AlfaLicenseDetail.UserAccessPolicies.Reference);
						anLicTemplate.AlfaLicenseDetail.UserAccessPolicies.SaveIntoInstance(userAccessPolicies);
						List<AlfaLicenseItem> lstUserAccessPolicies = anLicTemplate.AlfaLicenseDetail.UserAccessPolicies.AlfaLicenseItems?.ToList();
						SaveLicenseItems(lstUserAccessPolicies, userAccessPolicies.Reference);
					}
				});
				// remove old nodes
				for (int i = 0; i < removedObjects.Count; i++)
                ms.DeleteInstanceCascade(new AlfaInstRef(removedObjects[i]));
                removedObjects.Clear();
				
				// Deletions and the clearing of the queue happen only after every template was
				// written. If any step throws, success stays false and the queued references are
				// kept.
				success = true;
			}
			finally
			{
				// Commits the transaction only when success is true. An exception still propagates
				// after the transaction is ended.
				ms.EndInMemoryTransaction(success);
			}
		}

		#endregion Read / Write Methods;

		#region Methods
		/*
		 * Method to get New Template Name
		 */
		public string GetTemplateUniqueName(string aPrefix)
		{
			// Names are keys in a Hashtable, which compares case-sensitively by default, so "std"
			// does not block "Std". Suffixes count up from 1: with "Std" and "Std_1" taken the
			// result is "Std_2". A null prefix or a null template name makes the Hashtable indexer
			// throw ArgumentNullException.
			Hashtable aHash = new Hashtable();
			alfaLicenseTemplates.ForEach(item => aHash[item.Name] = item);
			if (aHash[aPrefix] == null) return aPrefix;
			int iCount = 1;
			while (true)
			{
				string newName = aPrefix + "_" + iCount.ToString(CultureInfo.InvariantCulture);
				if (aHash[newName] == null)
					return newName;
				iCount++;
			}
		}

		/*
		 * Method to get Policy Item Unique Name
		 */
		public string GetPolicyItemTemplateUniqueName(string aPrefix, AlfaLicenseItems anTemplateParent)
		{
			// Item names from all three groups share one set of names. A null parent or missing
			// groups give an empty table, so the prefix comes back unchanged.
			Hashtable aHash = new Hashtable();

			aHash = UpdateHastTable(anTemplateParent?.UserLoginPolicies?.AlfaLicenseItems?.ToList(), aHash);
			aHash = UpdateHastTable(anTemplateParent?.ObjectCreationPolicies?.AlfaLicenseItems?.ToList(), aHash);
			aHash = UpdateHastTable(anTemplateParent?.UserAccessPolicies?.AlfaLicenseItems?.ToList(), aHash);

			if (aHash[aPrefix] == null) return aPrefix;
			int iCount = 1;
			while (true)
			{
				string newName = aPrefix + "_" + iCount.ToString(CultureInfo.InvariantCulture);
				if (aHash[newName] == null)
					return newName;
				iCount++;
			}

		}

		/*
		 * Method to get Policy SubItem Unique Name
		 */
		public string GetPolicySubItemTemplateUniqueName(string aPrefix, AlfaLicenseItems anTemplateParent)
		{
			// Only sub-item names are collected, from every item of every group. Item names
			// themselves do not block a sub-item name.
			Hashtable aHash = new Hashtable();

			aHash = UpdateSubItemHastTable(anTemplateParent?.UserLoginPolicies?.AlfaLicenseItems?.ToList(), aHash);
			aHash = UpdateSubItemHastTable(anTemplateParent?.ObjectCreationPolicies?.AlfaLicenseItems?.ToList(), aHash);
			aHash = UpdateSubItemHastTable(anTemplateParent?.UserAccessPolicies?.AlfaLicenseItems?.ToList(), aHash);
			
			if (aHash[aPrefix] == null) return aPrefix;
			int iCount = 1;
			while (true)
			{
				string newName = aPrefix + "_" + iCount.ToString(CultureInfo.InvariantCulture);
				if (aHash[newName] == null)
					return newName;
				iCount++;
			}

		}

		/// <summary>
		///  Remove License Node
		/// </summary>
		/// <param name="objSelected">selected object </param>
		public void RemoveLicenseItem(object objSelected)
		{
			// The pattern checks run in sequence and the last matching type decides the reference
			// and name. An object of any other type keeps an empty reference and an empty name.
			AlfaReference anReference = AlfaReference.Empty;
			string sName = string.Empty;
			if (objSelected is AlfaLicenseTemplate template)
			{
				anReference = template.Reference;
				sName = template.Name;
			}

			if (objSelected is AlfaLicenseItems item)
			{
				anReference = item.Reference;
				sName = item.sName;
			}

			if (objSelected is AlfaLicenseItemPolicies alfaLicenseItemPolicies)
			{
				anReference = alfaLicenseItemPolicies.Reference;
				sName = alfaLicenseItemPolicies.PolicyType.ToString();
			}

			if (objSelected is AlfaLicenseItem alfaLicenseItem)
			{
				anReference = alfaLicenseItem.Reference;
				sName = alfaLicenseItem.Name;
			}

			if (objSelected is AlfaSubLicenseItem policyItem)
			{
				anReference = policyItem.Reference;
				sName = policyItem.Name;
			}

			List<AlfaLicenseTemplate> lstNewAlfaLicTemplates = new List<AlfaLicenseTemplate>();
			alfaLicenseTemplates.ForEach(item =>
			{
				// When the template itself matches by name (ignoring case) and reference, its
				// reference is queued and the template is left out of the rebuilt list. An unsaved
				// template has an empty reference, so nothing is queued for it and it simply
				// disappears.
				if (string.Equals(item.Name, sName, StringComparison.OrdinalIgnoreCase) && item.Reference.Equals(anReference))
				{
					if (RemoveLicenseNode(anReference))
						 item.Changed = true;
				}
				else if (item.AlfaLicenseDetail != null)
				{
					// When the template's detail matches, the detail's reference is queued and the
					// whole template is also left out of the new list.
					if (string.Equals(item.AlfaLicenseDetail.sName, sName, StringComparison.OrdinalIgnoreCase) && item.AlfaLicenseDetail.Reference.Equals(anReference))
					{
						if (RemoveLicenseNode(anReference))
							 item.Changed = true;
					}
					else
					{
						// Otherwise the detail searches its own groups and items. A reported
						// removal queues the reference and marks the template Changed so the next
						// save rewrites it, and the template is kept.
						if (item.AlfaLicenseDetail.Remove(sName, anReference))
						{
							RemoveLicenseNode(anReference);
							item.Changed = true;
						}
						lstNewAlfaLicTemplates.Add(item);
					}
				}
				else
				{
					lstNewAlfaLicTemplates.Add(item);
				}
			});
			alfaLicenseTemplates = lstNewAlfaLicTemplates;
		}

		/// <summary>
		/// Queues the reference only when it is non-empty and its ClassId resolves to a class, and
		/// returns true in that case. Otherwise it returns false and nothing is deleted at save
		/// time.
		/// </summary>
		public bool RemoveLicenseNode(AlfaReference anRemoveRef)
		{
			AlfaClass cls = ms.Context.FindClassById(anRemoveRef.ClassId);
			if (!anRemoveRef.IsEmpty && cls != null)
			{
				removedObjects.Add(anRemoveRef);
				return true;
			}


			return false;
		}

		/// <summary>
		///  Paste License Into Template
		/// </summary>
		/// <param name="anSrcObj">Source Object </param>
		/// <param name="anLicTemplate">Template </param>

		public void PasteLicenseNode(AlfaLicenseTemplate anSrcObj, AlfaLicenseTemplate anLicTemplate)
		{
			// The template matching by name (ignoring case) and reference is replaced by the
			// source object in the same position. The source's parameters are reparented to the
			// source's reference, and other templates pass through unchanged.
			List<AlfaLicenseTemplate> lstNewAlfaLicTemplates = new List<AlfaLicenseTemplate>();
			alfaLicenseTemplates.ForEach(item =>
			{
				if (string.Equals(item.Name, anLicTemplate.Name, StringComparison.OrdinalIgnoreCase) && item.Reference.Equals(anLicTemplate.Reference))
				{
					anSrcObj.ParametersList?.ParameterList?.ToList()?.ForEach(iParams => iParams.ParentRef = anSrcObj.Reference);
					lstNewAlfaLicTemplates.Add(anSrcObj);
				}
				else
					lstNewAlfaLicTemplates.Add(item);
			});
			alfaLicenseTemplates = lstNewAlfaLicTemplates;
		}

		/// <summary>
		///  Paste License Into Template
		/// </summary>
		/// <param name="anSrcObj">Source Object </param>
		/// <param name="anLicTemplate">Template </param>

		public void PasteLicenseNode(AlfaLicenseItems anSrcObj, AlfaLicenseTemplate anLicTemplate)
		{
			List<AlfaLicenseTemplate> lstNewAlfaLicTemplates = new List<AlfaLicenseTemplate>();
			alfaLicenseTemplates.ForEach(item =>
			{
				// This matches on the detail's sName equalling the target template's name together
				// with the template reference. The matching template keeps its place and only its
				// detail object is swapped.
				if (item.AlfaLicenseDetail != null && string.Equals(item.AlfaLicenseDetail.sName, anLicTemplate.Name, StringComparison.OrdinalIgnoreCase) && item.Reference.Equals(anLicTemplate.Reference))
				{
					item.AlfaLicenseDetail = anSrcObj;
					lstNewAlfaLicTemplates.Add(item);
				}
				else
					lstNewAlfaLicTemplates.Add(item);
			});
			alfaLicenseTemplates = lstNewAlfaLicTemplates;
		}

		/// <summary>
		///  Paste License Policy Item Into Template
		/// </summary>
		/// <param name="anSrcObj">Source Object </param>
		/// <param name="anLicTemplate">Template </param>
		public void PasteLicenseNode(AlfaLicenseItem anSrcObj, AlfaLicenseTemplate anLicTemplate)
		{
			List<AlfaLicenseTemplate> lstNewAlfaLicTemplates = new List<AlfaLicenseTemplate>();
			alfaLicenseTemplates.ForEach(item =>
			{
				// Within the matching template, the source item replaces every item in any group
				// that has the same name (ignoring case) and reference. If nothing matches, the
				// arrays are rebuilt unchanged.
				if (string.Equals(anLicTemplate.Name, item.Name, StringComparison.OrdinalIgnoreCase) && anLicTemplate.Reference.Equals(item.Reference))
				{
					if (item.AlfaLicenseDetail.UserLoginPolicies != null)
						item.AlfaLicenseDetail.UserLoginPolicies.AlfaLicenseItems = UpdatePolicyItem(item.AlfaLicenseDetail.UserLoginPolicies.AlfaLicenseItems, anSrcObj);
					if (item.AlfaLicenseDetail.ObjectCreationPolicies != null)
						item.AlfaLicenseDetail.ObjectCreationPolicies.AlfaLicenseItems = UpdatePolicyItem(item.AlfaLicenseDetail.ObjectCreationPolicies.AlfaLicenseItems, anSrcObj);
					if (item.AlfaLicenseDetail.UserAccessPolicies != null)
						item.AlfaLicenseDetail.UserAccessPolicies.AlfaLicenseItems = UpdatePolicyItem(item.AlfaLicenseDetail.UserAccessPolicies.AlfaLicenseItems, anSrcObj);
					lstNewAlfaLicTemplates.Add(item);
				}
				else
					lstNewAlfaLicTemplates.Add(item);
			});
			alfaLicenseTemplates = lstNewAlfaLicTemplates;
		}

		/// <summary>
		///  Paste License Sub Item Into Template
		/// </summary>
		/// <param name="anSrcObj">Source Object </param>
		/// <param name="anLicTemplate">Template </param>

		public void PasteLicenseNode(AlfaSubLicenseItem anSrcObj, AlfaLicenseTemplate anLicTemplate)
		{
			List<AlfaLicenseTemplate> lstNewAlfaLicTemplates = new List<AlfaLicenseTemplate>();
			alfaLicenseTemplates.ForEach(item =>
			{
				// Templates without detail pass through untouched before any name check.
				if (item.AlfaLicenseDetail == null)
				{
					lstNewAlfaLicTemplates.Add(item);
					return;
				}
				if (string.Equals(anLicTemplate.Name, item.Name, StringComparison.OrdinalIgnoreCase) && anLicTemplate.Reference.Equals(item.Reference))
				{
					// The source sub-item replaces same-name, same-reference sub-items under every
					// item of every group in the matching template.
					item.AlfaLicenseDetail?.UserLoginPolicies?.AlfaLicenseItems?.ToList()?.ForEach(iPolItem => iPolItem.AlfaSubLicenseItems = UpdatePolicyItem(iPolItem.AlfaSubLicenseItems, anSrcObj));
					item.AlfaLicenseDetail?.ObjectCreationPolicies?.AlfaLicenseItems?.ToList()?.ForEach(iPolItem => iPolItem.AlfaSubLicenseItems = UpdatePolicyItem(iPolItem.AlfaSubLicenseItems, anSrcObj));
					item.AlfaLicenseDetail?.UserAccessPolicies?.AlfaLicenseItems?.ToList()?.ForEach(iPolItem => iPolItem.AlfaSubLicenseItems = UpdatePolicyItem(iPolItem.AlfaSubLicenseItems, anSrcObj));
					lstNewAlfaLicTemplates.Add(item);
				}
				else
					lstNewAlfaLicTemplates.Add(item);
			});
			alfaLicenseTemplates = lstNewAlfaLicTemplates;
		}

		/// <summary>
		///  Paste License Policies Into Template
		/// </summary>
		/// <param name="anSrcObj">Source Object </param>
		/// <param name="anLicTemplate">Template </param>
		public void PasteLicenseNode(AlfaLicenseItemPolicies anSrcObj, AlfaLicenseTemplate anLicTemplate)
		{
			List<AlfaLicenseTemplate> lstNewAlfaLicTemplates  = new List<AlfaLicenseTemplate>();
			alfaLicenseTemplates.ForEach(item =>
			{
				if (string.Equals(anLicTemplate.Name, item.Name, StringComparison.OrdinalIgnoreCase) && anLicTemplate.Reference.Equals(item.Reference))
				{
					// A group is replaced only when both its slot's policy type and its reference
					// match the source. The cast throws InvalidCastException if the source is not
					// the subclass for that type.
					if (item.AlfaLicenseDetail.UserLoginPolicies != null && anSrcObj.PolicyType == AlfaLicensePolicyTypes.UserLoginPolicy && item.AlfaLicenseDetail.UserLoginPolicies.Reference.Equals(anSrcObj.Reference))
						item.AlfaLicenseDetail.UserLoginPolicies = (AlfaLicUserLoginPolicies)anSrcObj;
					if (item.AlfaLicenseDetail.ObjectCreationPolicies != null && anSrcObj.PolicyType == AlfaLicensePolicyTypes.ObjectCreationPolicy && item.AlfaLicenseDetail.ObjectCreationPolicies.Reference.Equals(anSrcObj.Reference))
						item.AlfaLicenseDetail.ObjectCreationPolicies = (AlfaLicObjectCreationPolicies)anSrcObj;
					if (item.AlfaLicenseDetail.UserAccessPolicies != null && anSrcObj.PolicyType == AlfaLicensePolicyTypes.UserAccessPolicy && item.AlfaLicenseDetail.UserAccessPolicies.Reference.Equals(anSrcObj.Reference))
						item.AlfaLicenseDetail.UserAccessPolicies = (AlfaLicUserAccessPolicies)anSrcObj;
				
				}
				// Every template is kept; only the matching template's groups may change.
				lstNewAlfaLicTemplates.Add(item);
			});
			alfaLicenseTemplates = lstNewAlfaLicTemplates;
		}

		#endregion Methods;
		#endregion Define Methods;

		#region Define XML Properties and Methods;
		public string XmlElementTag
		{
			get
			{
				return XMLTAG_LICENSETEMPLATES;
			}
		}

		/// <summary>
		/// A public, writable field, so the tag returned by XmlElementTag can be changed from
		/// outside.
		/// </summary>
		public string XMLTAG_LICENSETEMPLATES = "LicenseTemplates";

		public void ReadXml(XmlReader reader)
		{
			try
			{
				// The list is taken from the first attribute of the current element. An element
				// without attributes leaves the list as it was.
				if (reader.AttributeCount <= 0) return;
				reader.MoveToAttribute(0);

				string sXml = reader.Value;
				alfaLicenseTemplates = XmlSerializableUtils.DeserializeFromXml<List<AlfaLicenseTemplate>>(sXml);
				alfaLicenseTemplates?.ForEach(item =>
				{
					// Templates arriving without a usable reference get the empty reference and
					// are marked Changed, so SaveIntoDatabase writes them as new.
					if (item.Reference != null && !item.Reference.IsEmpty) return;
						item.Reference = AlfaReference.Empty;
						item.Changed = true;
				});
			}
			catch (Exception ex)
			{
				// Failures are logged and swallowed, so the caller gets no exception.
				LogHelper.WriteError(LogSubjects.Error, ex.Message, ex);
			}

		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			try
			{
				// Writes an AlfaLicTemplateManager element whose anAttribute attribute holds the
				// whole list serialized as UTF-8 XML, which is the form ReadXml reads back from
				// the first attribute. Errors are logged rather than thrown.
				writer.WriteStartElement("AlfaLicTemplateManager");
				string sXml = XmlSerializableUtils.SerializeToXml(AnLicenseTemplates, System.Text.Encoding.UTF8);
				XmlSerializableUtils.WriteString(writer, "anAttribute", sXml);
				writer.WriteEndElement();
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Error, ex.Message, ex);
			}
		}

		public void Clear()
		{
			// Empties both collections in place rather than replacing them.
			alfaLicenseTemplates?.Clear();
			removedObjects?.Clear();
		}

		/// <summary>
		/// Appends every source template, and the source objects themselves are added. On a name
		/// clash (ignoring case) the template is renamed with a counter that grows only on clashes:
		/// if "A" and "B" both clash they become "A_1" and "B_2". The detail's sName follows the
		/// new name, since the detail paste matches on it.
		/// </summary>
		public void MergeContent(List<AlfaLicenseTemplate> srcList, bool bReplace, bool bStandard)
		{
			try
			{
				int iCounter = 1;
				srcList?.ForEach(item =>
				{
					if (alfaLicenseTemplates.Find(dstItm => string.Equals(item.Name, dstItm.Name, StringComparison.OrdinalIgnoreCase)) != null)
					{
						//rename license
						item.Name = $"{item.Name}_{iCounter}";
						if (item.AlfaLicenseDetail != null)
							item.AlfaLicenseDetail.sName = item.Name;
						iCounter++;
					}
					alfaLicenseTemplates.Add(item);
				});
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Error, ex.Message, ex);
			}
		}

		#endregion;

		#region Private methods
		private Hashtable UpdateHastTable(List<AlfaLicenseItem> lstLicContents, Hashtable aSrcHashTable)
		{
			// Only the keys matter to the callers. A later item with the same name overwrites the
			// earlier entry, and a null list adds nothing.
			lstLicContents?.ForEach(item => aSrcHashTable[item.Name] = item);
			return aSrcHashTable;
		}

		private Hashtable UpdateSubItemHastTable(List<AlfaLicenseItem> lstLicContents, Hashtable aSrcHashTable)
		{
			lstLicContents?.ForEach(item => item?.AlfaSubLicenseItems?.ToList()?.ForEach(itemSub => aSrcHashTable[itemSub.Name] = itemSub));
			return aSrcHashTable;
		}

		/// <summary>
		/// Returns null when the policy base class is absent or no row links to the template. If
		/// several rows link to it, each is read with its groups and the last one is returned.
		/// </summary>
		private AlfaLicenseItems ReadLicenseTemplateDetails(AlfaReference anTemplateRef)
		{
			AlfaLicenseItems alfaLicenseDetails = null;
			if (ms.FindClassByName("ALFA_LICTEMPLATE_POLICYBASE")== null)
				return null;
			string attributes = AlfaLicenseItems.GetClassProperties(ms, "ALFA_LICTEMPLATE_POLICYBASE");
			AlfaSql sql = new AlfaSql("ALFA_LICTEMPLATE_POLICYBASE", attributes, "") {Where = "LICENSE_TEMPLATE_REF = " + anTemplateRef.ToSqlString(), };
			AlfaDataSet aDataSet = ms.GetDataSet(sql);
			for (var i = 0; i < aDataSet.Count; i++)
			{
				alfaLicenseDetails = new AlfaLicenseItems();
				alfaLicenseDetails.ReadFromDataSetForTemplate(aDataSet, i);
				alfaLicenseDetails = ReadLicTemplateGroups(alfaLicenseDetails);
			}
			return alfaLicenseDetails;
		}

		/// <summary>
		/// Each group row fills the slot of its policy type together with its sorted items. A later
		/// row of the same type replaces the earlier one, and other type values are ignored.
		/// </summary>
		private AlfaLicenseItems ReadLicTemplateGroups(AlfaLicenseItems anTempDetail)
		{
			if (ms.FindClassByName("ALFA_LICTEMPLATE_POLICYGROUP")== null)
				return anTempDetail;
			string attributes = AlfaLicenseItemPolicies.GetClassProperties(ms, "ALFA_LICTEMPLATE_POLICYGROUP");
			AlfaSql sql = new AlfaSql("ALFA_LICTEMPLATE_POLICYGROUP", attributes, "") {Where = "PolicyBase = " + anTempDetail.Reference.ToSqlString(),};
			AlfaDataSet aDataSet = ms.GetDataSet(sql);
			for (var i = 0; i < aDataSet.Count; i++)
			{
				AlfaLicenseItemPolicies policies = new AlfaLicenseItemPolicies();
				policies.ReadFromDataSet(aDataSet, i);
				switch (policies.PolicyType)
				{
					case AlfaLicensePolicyTypes.UserLoginPolicy:
						anTempDetail.UserLoginPolicies = new AlfaLicUserLoginPolicies(policies.Reference, policies.Active);
						List<AlfaLicenseItem> lstAlfaLicUserLoginPolicies = ReadLicPolicyItem(anTempDetail.UserLoginPolicies.Reference);
						anTempDetail.UserLoginPolicies.AlfaLicenseItems = lstAlfaLicUserLoginPolicies?.ToArray();
						break;
					case AlfaLicensePolicyTypes.ObjectCreationPolicy:
						anTempDetail.ObjectCreationPolicies = new AlfaLicObjectCreationPolicies(policies.Reference, policies.Active);
						List<AlfaLicenseItem> lstAlfaLicObjectCreationPolicies = ReadLicPolicyItem(anTempDetail.ObjectCreationPolicies.Reference);
						anTempDetail.ObjectCreationPolicies.AlfaLicenseItems = lstAlfaLicObjectCreationPolicies?.ToArray();
						break;
					case AlfaLicensePolicyTypes.UserAccessPolicy:
						anTempDetail.UserAccessPolicies = new AlfaLicUserAccessPolicies(policies.Reference, policies.Active);
						List<AlfaLicenseItem> lstAlfaLicUserAccessPolicies = ReadLicPolicyItem(anTempDetail.UserAccessPolicies.Reference);
						anTempDetail.UserAccessPolicies.AlfaLicenseItems = lstAlfaLicUserAccessPolicies?.ToArray();
						break;
				}
			}
			return anTempDetail;
		}

		private List<AlfaLicenseItem> ReadLicPolicyItem(AlfaReference anParentRef)
		{
			List<AlfaLicenseItem> lstAlfaLicPolicyItems = new List<AlfaLicenseItem>();
			if (ms.FindClassByName("ALFA_LICTEMPLATE_POLICYITEM")== null)
				return lstAlfaLicPolicyItems;

			string attributes = AlfaLicenseItem.GetClassProperties(ms, "ALFA_LICTEMPLATE_POLICYITEM");
			AlfaSql sql = new AlfaSql("ALFA_LICTEMPLATE_POLICYITEM", attributes, "") {Where = "PolicyGroup = " + anParentRef.ToSqlString(),};

			AlfaDataSet aDataSet = ms.GetDataSet(sql);
			for (var i = 0; i < aDataSet.Count; i++)
			{
				AlfaLicenseItem alfaLicenseItem = new AlfaLicenseItem();
				alfaLicenseItem.ReadFromDataSetForTemplate(aDataSet, i);
				alfaLicenseItem.AlfaSubLicenseItems = ReadLicPolicySubItem(alfaLicenseItem.Reference);
				lstAlfaLicPolicyItems.Add(alfaLicenseItem);
			}
			// Items are ordered by ascending Priority. List.Sort is not stable, so items with
			// equal priority may change order.
			lstAlfaLicPolicyItems.Sort((itemA, itemB) => itemA.Priority.CompareTo(itemB.Priority));
			return lstAlfaLicPolicyItems;
		}

		/// <summary>
		/// Returns an empty array when the sub-item class is absent or no rows point to the item.
		/// </summary>
		private AlfaSubLicenseItem[] ReadLicPolicySubItem(AlfaReference anParentRef)
		{
			List<AlfaSubLicenseItem> lstAlfaSubItems = new List<AlfaSubLicenseItem>();
			if (ms.FindClassByName("ALFA_LICTEMPLATE_POLICYSUBITEM")== null)
				return lstAlfaSubItems.ToArray();
			string attributes = AlfaSubLicenseItem.GetClassProperties(ms, "ALFA_LICTEMPLATE_POLICYSUBITEM");
			AlfaSql sql = new AlfaSql("ALFA_LICTEMPLATE_POLICYSUBITEM", attributes, "") {Where = "PolicyItem = " + anParentRef.ToSqlString(),};
			AlfaDataSet aDataSet = ms.GetDataSet(sql);
			for (var i = 0; i < aDataSet.Count; i++)
			{
				AlfaSubLicenseItem alfaSubLicensePolicy = new AlfaSubLicenseItem();
				alfaSubLicensePolicy.ReadFromDataSetForTemplate(aDataSet, i);
				lstAlfaSubItems.Add(alfaSubLicensePolicy);
			}
			return lstAlfaSubItems.ToArray();
		}

		private void SaveLicenseItems(List<AlfaLicenseItem> lstLicItemsContent, AlfaReference anSrcRef)
		{
			// A null or empty list writes nothing.
			if (lstLicItemsContent == null || lstLicItemsContent.Count <= 0) return;
			lstLicItemsContent.ForEach(iPolItm =>
			{
				iPolItm.ParentReference = anSrcRef;
				AlfaInstance anPolItemInst = LicenseCommon.GetInstanceForDB(ms, "ALFA_LICTEMPLATE_POLICYITEM", iPolItm.Reference);
				iPolItm.IsActive = iPolItm.IsActive;
				iPolItm.SaveIntoInstanceForTemplate(anPolItemInst);
				iPolItm.AlfaSubLicenseItems?.ToList().ForEach(iSubItm =>
				{
					// Sub-items are parented to the instance reference just obtained for their
					// item, so new items and their sub-items are linked in the same pass.
					iSubItm.ParentReference = anPolItemInst.Reference;
					AlfaInstance anSubPolicyInst = LicenseCommon.GetInstanceForDB(ms, "ALFA_LICTEMPLATE_POLICYSUBITEM", iSubItm.Reference);
					iSubItm.SaveIntoInstanceForTemplate(anSubPolicyInst);
				});
			});
		}

		/// <summary>
		/// Builds a new array in the original order, putting the source object in place of each
		/// entry matching by name (ignoring case) and reference. A source with no match is not
		/// appended, and a null input gives an empty array.
		/// </summary>
		private AlfaLicenseItem[] UpdatePolicyItem(AlfaLicenseItem[] anSrcAlfaLicItem, AlfaLicenseItem anSrcObj)
		{
			List<AlfaLicenseItem> lstPolicyItem = new List<AlfaLicenseItem>();
			if (anSrcAlfaLicItem != null)
				anSrcAlfaLicItem.ToList().ForEach(iPolItem =>
				{
					if (string.Equals(iPolItem.Name, anSrcObj.Name, StringComparison.OrdinalIgnoreCase) && iPolItem.Reference.Equals(anSrcObj.Reference))
						lstPolicyItem.Add(anSrcObj);
					else
						lstPolicyItem.Add(iPolItem);
				});
			return lstPolicyItem.ToArray();
		}

		/// <summary>
		/// Does the same for sub-item arrays: same order, matches replaced, nothing appended, and
		/// an empty array for null input.
		/// </summary>
		private AlfaSubLicenseItem[] UpdatePolicyItem(AlfaSubLicenseItem[] anSrcAlfaLicItem, AlfaSubLicenseItem anSrcObj)
		{
			List<AlfaSubLicenseItem> lstPolicyItem = new List<AlfaSubLicenseItem>();
			if (anSrcAlfaLicItem != null)
				anSrcAlfaLicItem.ToList().ForEach(iPolSubItem =>
				{
					if (string.Equals(iPolSubItem.Name, anSrcObj.Name, StringComparison.OrdinalIgnoreCase) && iPolSubItem.Reference.Equals(anSrcObj.Reference))
						lstPolicyItem.Add(anSrcObj);
					else
						lstPolicyItem.Add(iPolSubItem);
				});
			return lstPolicyItem.ToArray();
		}
		#endregion
	}
}
