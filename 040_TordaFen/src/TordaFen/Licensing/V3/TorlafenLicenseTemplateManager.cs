using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using QuanoLix;
namespace TordaFen.Licensing.V3
{
	/// <summary>
	/// Keeps the licence templates of one model source in memory. It reads them from the database,
	/// tracks the nodes removed since the last save, and writes changed templates back in one
	/// in-memory transaction.
	/// </summary>
	public class TorlafenLicenseTemplateManager : ITorlafenXmlSerializable
	{

		#region define variables;
		private TorlafenModelSource ms;
		private List<TorlafenLicenseTemplate> torlafenLicenseTemplates ;
		/// <summary>
		/// References queued by RemoveLicenseNode. SaveIntoDatabase cascade-deletes them, and Clear
		/// drops them without deleting anything.
		/// </summary>
		private TorlafenRefArray removedObjects = new TorlafenRefArray();
		#endregion
		#region Define Properties
		public List<TorlafenLicenseTemplate> AnLicenseTemplates
		{
			get { return torlafenLicenseTemplates; }
		}
		public TorlafenModelSource ModelSource
		{
			get { return ms; }
		}

		#endregion

		#region Define Methods
		public TorlafenLicenseTemplateManager(TorlafenModelSource aModelSource)
		{
			ms = aModelSource;
			torlafenLicenseTemplates = new List<TorlafenLicenseTemplate>();
		}
		#region Create Template
		public TorlafenLicenseTemplate CreateLicenseTemplate(string aNewName)
		{
			// The name is made unique against the templates already held, and the empty reference
			// marks the template as not yet stored. SaveIntoDatabase always writes a template with
			// an empty reference, whatever its Changed flag says.
			TorlafenLicenseTemplate  torlafenLicenseTemplate = new TorlafenLicenseTemplate
				                                          {
					                                          Name = GetTemplateUniqueName(aNewName), Reference = TorlafenReference.Empty, Active = true,
					                                          TechInfo = new IxviDexInfo(false, true)
				                                          };
			torlafenLicenseTemplates.Add(torlafenLicenseTemplate);
			return torlafenLicenseTemplate;
		}

		/// <summary>
		///  Create the License Template details 
		/// </summary>
		/// <param name="sTemplateName"> Template Name </param>
		/// <returns> returns created template  </returns>
		public TorlafenLicenseTemplate CreateLicenseItemTemplate(string sTemplateName) {
			// The lookup ignores case, so "Basic" finds a template named "BASIC". When nothing
			// matches, null is returned and nothing is created.
			TorlafenLicenseTemplate template = torlafenLicenseTemplates.Find(item => string.Equals(sTemplateName, item.Name, StringComparison.OrdinalIgnoreCase));
			if (template != null)
				template.TorlafenLicenseDetail = new TorlafenLicenseItems(TorlafenReference.Empty, sTemplateName);
			return template;
		}

		/// <summary>
		///  Create a policy group in the License Template 
		/// </summary>
		/// <param name="anSrcTemplate">Source Template </param>
		/// <param name="anPolicyType"> Policy Type </param>
		/// <param name="aNewName"> New Template Name</param>
		/// <returns> returns the source template  </returns>
		public TorlafenLicenseItems CreatePolicyTemplate(TorlafenLicenseItems anSrcTemplate, TorlafenLicensePolicyTypes anPolicyType, string aNewName)
		{
			if (anSrcTemplate == null)
				return null;

			// Any group of the chosen type that already exists is replaced by a new, empty group.
			// Its items are dropped from memory only; the stored group is not queued for deletion.
			switch (anPolicyType)
			{
				case TorlafenLicensePolicyTypes.UserLoginPolicy:
					anSrcTemplate.UserLoginPolicies = new TorlafenLicUserLoginPolicies(TorlafenReference.Empty, true);
					break;
				case TorlafenLicensePolicyTypes.ObjectCreationPolicy:
					anSrcTemplate.ObjectCreationPolicies = new TorlafenLicObjectCreationPolicies(TorlafenReference.Empty, true);
					break;
				case TorlafenLicensePolicyTypes.UserAccessPolicy:
					anSrcTemplate.UserAccessPolicies = new TorlafenLicUserAccessPolicies(TorlafenReference.Empty, true);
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
		public TorlafenLicenseItem CreateLicensePolicyItemTemplate(string aNewName, TorlafenLicenseItems anTemplateParent)
		{
			// The name is unique only among the policy items of this parent's three groups. The
			// new item is not added to any group.
			return new TorlafenLicenseItem { Name = GetPolicyItemTemplateUniqueName(aNewName, anTemplateParent), Reference = TorlafenReference.Empty };
		}

		/// <summary>
		///  Create a policy sub item.
		/// </summary>
		/// <param name="sNewName">New Name</param>
		/// <param name="torlafenLicenseItems">License Items</param>
		/// <returns> returns created Policy </returns>
		public TorlafenSubLicenseItem CreateLicensePolicySubItemTemplate(string sNewName, TorlafenLicenseItems torlafenLicenseItems)
		{
			// The name is unique among the sub-items of every item in the three groups. The new
			// sub-item is not attached to any item.
			return new TorlafenSubLicenseItem { Name = GetPolicySubItemTemplateUniqueName(sNewName, torlafenLicenseItems), Reference = TorlafenReference.Empty };
		}
		#endregion
		#region Read / Write Methods
		/// <summary>
		/// Without a reference, this loads every template stored as linked records, meaning those
		/// whose TemplateXML column is null. With a reference, the Where clause is replaced, not
		/// extended, so that template loads whatever its TemplateXML holds, and only its linked
		/// records are read.
		/// </summary>
		public void ReadFromDatabase(TorlafenReference anTemplateReference) 
		 {
			 Clear();
			torlafenLicenseTemplates = new List<TorlafenLicenseTemplate>();
			 string attributes = TorlafenLicenseTemplate.GetClassProperties(ms);
			 // The class has no readable attributes, so the list is left empty.
			 if (string.IsNullOrWhiteSpace(attributes))
				 return;
			 TorlafenSql sql = new TorlafenSql("TORLAFEN_LICENSE_TEMPLATE", attributes, "") {Where = $" TemplateXML IS NULL",};
			if (!TorlafenReference.IsNullOrEmpty(anTemplateReference))
				sql.Where = " REFSTR = "+ anTemplateReference.ToSqlString();

			TorlafenDataSet aDataSet = ms.GetDataSet(sql);
			 for (int i = 0; i < aDataSet.Count; i++)
			 {
				 TorlafenLicenseTemplate torlafenLicenseTemplate = new TorlafenLicenseTemplate();
				 torlafenLicenseTemplate.ReadFromDataSet(aDataSet, i);
				 torlafenLicenseTemplate.ParametersList = new TorlafenLicenseTemplateParameters();
				 torlafenLicenseTemplate.ParametersList.ReadFromDB(ms, torlafenLicenseTemplate.Reference);
				 torlafenLicenseTemplate.TorlafenLicenseDetail = ReadLicenseTemplateDetails(torlafenLicenseTemplate.Reference);
				 // The detail tree takes the template's Active flag, which overrides the value
				 // read with the details.
				 if (torlafenLicenseTemplate.TorlafenLicenseDetail != null)
					 torlafenLicenseTemplate.TorlafenLicenseDetail.Active = torlafenLicenseTemplate.Active;
				 torlafenLicenseTemplates.Add(torlafenLicenseTemplate);
			 }
		 }

		public void ReadFromDatabase(string sTemplateName)
		{
			Clear();
			torlafenLicenseTemplates = new List<TorlafenLicenseTemplate>();
			TorlafenClass licenseTemplateClass = ms.FindClassByName("TORLAFEN_LICENSE_TEMPLATE");
			// Single quotes in the name are doubled so it stays one SQL string literal. For
			// example, O'Brien becomes 'O''Brien'. A null name yields ''.
			TorlafenNativeSql nativeSql = new TorlafenNativeSql("SELECT * FROM " + licenseTemplateClass.DBTableName + $" where {"NAME"}='{sTemplateName?.Replace("'", "''")}'");
			TorlafenDataSet aDataSet = ms.GetDataSetSql(nativeSql);
			// A missing data set or one with no rows leaves the template list empty.
			if (aDataSet?.Rows == null) return;
			if (aDataSet.Rows?.Count <= 0) return;
			for (int i = 0; i < aDataSet.Rows.Count; i++)
			{
				TorlafenLicenseTemplate torlafenLicenseTemplate = new TorlafenLicenseTemplate();
				torlafenLicenseTemplate.ReadFromDataSet(aDataSet, i);

				// Reading License template & parameters from new xml field
				string licenseTemplateXml = aDataSet.GetString(i, "TemplateXML");
				string parametersXml = aDataSet.GetString(i, "PARAMETERS");

				// Handle parameters - either from XML or DB
				torlafenLicenseTemplate.ParametersList = new TorlafenLicenseTemplateParameters();
				// The PARAMETERS XML column wins whenever it holds text. Only when it is blank are
				// the parameters read from the linked records.
				if (string.IsNullOrWhiteSpace(parametersXml))
				{
					torlafenLicenseTemplate.ParametersList.ReadFromDB(ms, torlafenLicenseTemplate.Reference);
				}
				else
				{
					torlafenLicenseTemplate.ParametersList = XmlSerializableUtils.DeserializeFromXml<TorlafenLicenseTemplateParameters>(parametersXml);
				}
				// Handle license details - either from XML or DB
				if (string.IsNullOrWhiteSpace(licenseTemplateXml))
				{
					torlafenLicenseTemplate.TorlafenLicenseDetail = ReadLicenseTemplateDetails(torlafenLicenseTemplate.Reference);
				}
				else
				{
					torlafenLicenseTemplate.TorlafenLicenseDetail = XmlSerializableUtils.DeserializeFromXml<TorlafenLicenseItems>(licenseTemplateXml);
				}
				if (torlafenLicenseTemplate.TorlafenLicenseDetail != null)
					torlafenLicenseTemplate.TorlafenLicenseDetail.Active = torlafenLicenseTemplate.Active;
				torlafenLicenseTemplates.Add(torlafenLicenseTemplate);

			}
		}
		

		public void SaveIntoDatabase()
		{
			if (AnLicenseTemplates == null)
				return;
			// Every write below and the deletes of removed nodes share one in-memory transaction.
			// Any exception skips setting success, and the finally block then ends the transaction
			// with false.
			ms.StartInMemoryTransaction(true);
			bool success = false;

			try
			{
				AnLicenseTemplates.ForEach(anLicTemplate =>
				{
					// Templates that are already stored and unchanged are skipped, so their
					// details are not rewritten either.
					if (!anLicTemplate.Reference.IsEmpty && !anLicTemplate.Changed)
						return;

					
					// Save License Template in old way
					TorlafenInstance instForDB = LicenseCommon.GetInstanceForDB(ms, "TORLAFEN_LICENSE_TEMPLATE", anLicTemplate.Reference);
					anLicTemplate.SaveIntoInstance(instForDB);
					anLicTemplate.ParametersList?.SaveIntoInstance(ms, anLicTemplate.Reference);

					// A template without details is saved with its parameters only.
					if (anLicTemplate.TorlafenLicenseDetail == null) return;
					TorlafenInstance  torlafenLicenseDetails = LicenseCommon.GetInstanceForDB(ms, "TORLAFEN_LICTEMPLATE_POLICYBASE", anLicTemplate.TorlafenLicenseDetail?.Reference);
					// The detail record is parented to the template instance's reference, which is
					// read after the template has been saved into it. This lets a new template
					// pass its fresh reference down.
					anLicTemplate.TorlafenLicenseDetail.ParentReference = instForDB.Reference;
					anLicTemplate.TorlafenLicenseDetail?.SaveIntoInstanceForTemplate(torlafenLicenseDetails);
					
					// Legacy save to instance
					if (anLicTemplate.TorlafenLicenseDetail?.UserLoginPolicies != null)
					{
						// Each group is parented to the detail instance, and its items to the
						// group instance. Saving top-down gives every child a valid parent
						// reference.
						anLicTemplate.TorlafenLicenseDetail.UserLoginPolicies.ParentReference = torlafenLicenseDetails.Reference;
						TorlafenInstance userLoginPolicies = LicenseCommon.GetInstanceForDB(ms, "TORLAFEN_LICTEMPLATE_POLICYGROUP", anLicTemplate.TorlafenLicenseDetail.UserLoginPolicies.Reference);
						anLicTemplate.TorlafenLicenseDetail.UserLoginPolicies.SaveIntoInstance(userLoginPolicies);
						List<TorlafenLicenseItem> lstUserLoginPolicies = anLicTemplate.TorlafenLicenseDetail.UserLoginPolicies.TorlafenLicenseItems?.ToList();
						SaveLicenseItems(lstUserLoginPolicies, userLoginPolicies.Reference);
					}

					if (anLicTemplate.TorlafenLicenseDetail?.ObjectCreationPolicies != null)
					{
						anLicTemplate.TorlafenLicenseDetail.ObjectCreationPolicies.ParentReference = torlafenLicenseDetails.Reference;
						TorlafenInstance objCreationPolicies = LicenseCommon.GetInstanceForDB(ms, "TORLAFEN_LICTEMPLATE_POLICYGROUP", anLicTemplate.TorlafenLicenseDetail.ObjectCreationPolicies.Reference);
						anLicTemplate.TorlafenLicenseDetail.ObjectCreationPolicies.SaveIntoInstance(objCreationPolicies);
						List<TorlafenLicenseItem> lstObjCreationPolicies = anLicTemplate.TorlafenLicenseDetail.ObjectCreationPolicies.TorlafenLicenseItems?.ToList();
						SaveLicenseItems(lstObjCreationPolicies, objCreationPolicies.Reference);
					}

					if (anLicTemplate.TorlafenLicenseDetail?.UserAccessPolicies != null)
					{
						anLicTemplate.TorlafenLicenseDetail.UserAccessPolicies.ParentReference = torlafenLicenseDetails.Reference;
						TorlafenInstance userAccessPolicies = LicenseCommon.GetInstanceForDB(ms, "TORLAFEN_LICTEMPLATE_POLICYGROUP", anLicTemplate.TorlafenLicenseDetail.UserAccessPolicies.Reference);
						anLicTemplate.TorlafenLicenseDetail.UserAccessPolicies.SaveIntoInstance(userAccessPolicies);
						List<TorlafenLicenseItem> lstUserAccessPolicies = anLicTemplate.TorlafenLicenseDetail.UserAccessPolicies.TorlafenLicenseItems?.ToList();
						SaveLicenseItems(lstUserAccessPolicies, userAccessPolicies.Reference);
					}
				});
				// remove old nodes
				for (int i = 0; i < removedObjects.Count; i++)
                ms.DeleteInstanceCascade(new TorlafenInstRef(removedObjects[i]));
                removedObjects.Clear();
				
				success = true;
			}
			finally
			{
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
			// The name check here is case-sensitive, unlike the other name matches in this class.
			// If "Basic" exists, the result is "Basic_1", or "Basic_2" when "Basic_1" is also
			// taken. The loop always ends, because the set of names is finite.
			Hashtable aHash = new Hashtable();
			torlafenLicenseTemplates.ForEach(item => aHash[item.Name] = item);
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
		public string GetPolicyItemTemplateUniqueName(string aPrefix, TorlafenLicenseItems anTemplateParent)
		{
			Hashtable aHash = new Hashtable();

			// One hashtable collects the item names of all three groups, so an item name is unique
			// across the whole template rather than per group.
			aHash = UpdateHastTable(anTemplateParent?.UserLoginPolicies?.TorlafenLicenseItems?.ToList(), aHash);
			aHash = UpdateHastTable(anTemplateParent?.ObjectCreationPolicies?.TorlafenLicenseItems?.ToList(), aHash);
			aHash = UpdateHastTable(anTemplateParent?.UserAccessPolicies?.TorlafenLicenseItems?.ToList(), aHash);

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
		public string GetPolicySubItemTemplateUniqueName(string aPrefix, TorlafenLicenseItems anTemplateParent)
		{
			Hashtable aHash = new Hashtable();

			// Sub-item names are gathered from every item of every group, so the suffix is chosen
			// against all sub-items in the template.
			aHash = UpdateSubItemHastTable(anTemplateParent?.UserLoginPolicies?.TorlafenLicenseItems?.ToList(), aHash);
			aHash = UpdateSubItemHastTable(anTemplateParent?.ObjectCreationPolicies?.TorlafenLicenseItems?.ToList(), aHash);
			aHash = UpdateSubItemHastTable(anTemplateParent?.UserAccessPolicies?.TorlafenLicenseItems?.ToList(), aHash);
			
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
			// The type checks do not stop at the first match. If an object matched more than one
			// type, the last matching check would set the reference and name.
			TorlafenReference anReference = TorlafenReference.Empty;
			string sName = string.Empty;
			if (objSelected is TorlafenLicenseTemplate template)
			{
				anReference = template.Reference;
				sName = template.Name;
			}

			if (objSelected is TorlafenLicenseItems item)
			{
				anReference = item.Reference;
				sName = item.sName;
			}

			if (objSelected is TorlafenLicenseItemPolicies torlafenLicenseItemPolicies)
			{
				anReference = torlafenLicenseItemPolicies.Reference;
				sName = torlafenLicenseItemPolicies.PolicyType.ToString();
			}

			if (objSelected is TorlafenLicenseItem torlafenLicenseItem)
			{
				anReference = torlafenLicenseItem.Reference;
				sName = torlafenLicenseItem.Name;
			}

			if (objSelected is TorlafenSubLicenseItem policyItem)
			{
				anReference = policyItem.Reference;
				sName = policyItem.Name;
			}

			// The template list is rebuilt. A template whose name and reference match is left out.
			// A template whose detail node matches is also left out, so the whole template is
			// removed. Templates without details are always kept.
			List<TorlafenLicenseTemplate> lstNewTorlafenLicTemplates = new List<TorlafenLicenseTemplate>();
			torlafenLicenseTemplates.ForEach(item =>
			{
				if (string.Equals(item.Name, sName, StringComparison.OrdinalIgnoreCase) && item.Reference.Equals(anReference))
				{
					if (RemoveLicenseNode(anReference))
						 item.Changed = true;
				}
				else if (item.TorlafenLicenseDetail != null)
				{
					if (string.Equals(item.TorlafenLicenseDetail.sName, sName, StringComparison.OrdinalIgnoreCase) && item.TorlafenLicenseDetail.Reference.Equals(anReference))
					{
						if (RemoveLicenseNode(anReference))
							 item.Changed = true;
					}
					else
					{
						// Deeper nodes are removed from within the detail tree. The template stays
						// in the list and is marked Changed only when something was actually
						// removed.
						if (item.TorlafenLicenseDetail.Remove(sName, anReference))
						{
							RemoveLicenseNode(anReference);
							item.Changed = true;
						}
						lstNewTorlafenLicTemplates.Add(item);
					}
				}
				else
				{
					lstNewTorlafenLicTemplates.Add(item);
				}
			});
			torlafenLicenseTemplates = lstNewTorlafenLicTemplates;
		}

		/// <summary>
		/// Only references that are not empty and whose class is known are queued for deletion. A
		/// node that was never stored needs no database delete, and false is returned.
		/// </summary>
		public bool RemoveLicenseNode(TorlafenReference anRemoveRef)
		{
			// The class lookup runs before the empty check, so it is also called for empty
			// references.
			TorlafenClass cls = ms.Context.FindClassById(anRemoveRef.ClassId);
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

		public void PasteLicenseNode(TorlafenLicenseTemplate anSrcObj, TorlafenLicenseTemplate anLicTemplate)
		{
			// The template that matches both name and reference is swapped for the pasted one at
			// the same position in the list. The parameters are re-pointed to the pasted
			// template's reference first.
			List<TorlafenLicenseTemplate> lstNewTorlafenLicTemplates = new List<TorlafenLicenseTemplate>();
			torlafenLicenseTemplates.ForEach(item =>
			{
				if (string.Equals(item.Name, anLicTemplate.Name, StringComparison.OrdinalIgnoreCase) && item.Reference.Equals(anLicTemplate.Reference))
				{
					anSrcObj.ParametersList?.ParameterList?.ToList()?.ForEach(iParams => iParams.ParentRef = anSrcObj.Reference);
					lstNewTorlafenLicTemplates.Add(anSrcObj);
				}
				else
					lstNewTorlafenLicTemplates.Add(item);
			});
			torlafenLicenseTemplates = lstNewTorlafenLicTemplates;
		}

		/// <summary>
		///  Paste License Into Template
		/// </summary>
		/// <param name="anSrcObj">Source Object </param>
		/// <param name="anLicTemplate">Template </param>

		public void PasteLicenseNode(TorlafenLicenseItems anSrcObj, TorlafenLicenseTemplate anLicTemplate)
		{
			List<TorlafenLicenseTemplate> lstNewTorlafenLicTemplates = new List<TorlafenLicenseTemplate>();
			torlafenLicenseTemplates.ForEach(item =>
			{
				// This matches on the detail's name together with the template's reference. The
				// whole detail tree is replaced by the source.
				if (item.TorlafenLicenseDetail != null && string.Equals(item.TorlafenLicenseDetail.sName, anLicTemplate.Name, StringComparison.OrdinalIgnoreCase) && item.Reference.Equals(anLicTemplate.Reference))
				{
					item.TorlafenLicenseDetail = anSrcObj;
					lstNewTorlafenLicTemplates.Add(item);
				}
				else
					lstNewTorlafenLicTemplates.Add(item);
			});
			torlafenLicenseTemplates = lstNewTorlafenLicTemplates;
		}

		/// <summary>
		///  Paste License Policy Item Into Template
		/// </summary>
		/// <param name="anSrcObj">Source Object </param>
		/// <param name="anLicTemplate">Template </param>
		public void PasteLicenseNode(TorlafenLicenseItem anSrcObj, TorlafenLicenseTemplate anLicTemplate)
		{
			List<TorlafenLicenseTemplate> lstNewTorlafenLicTemplates = new List<TorlafenLicenseTemplate>();
			torlafenLicenseTemplates.ForEach(item =>
			{
				// The pasted item replaces the item with the same name and reference in whichever
				// group holds it. Because UpdatePolicyItem rebuilds each array, groups without a
				// match get copies with the same contents.
				if (string.Equals(anLicTemplate.Name, item.Name, StringComparison.OrdinalIgnoreCase) && anLicTemplate.Reference.Equals(item.Reference))
				{
					if (item.TorlafenLicenseDetail.UserLoginPolicies != null)
						item.TorlafenLicenseDetail.UserLoginPolicies.TorlafenLicenseItems = UpdatePolicyItem(item.TorlafenLicenseDetail.UserLoginPolicies.TorlafenLicenseItems, anSrcObj);
					if (item.TorlafenLicenseDetail.ObjectCreationPolicies != null)
						item.TorlafenLicenseDetail.ObjectCreationPolicies.TorlafenLicenseItems = UpdatePolicyItem(item.TorlafenLicenseDetail.ObjectCreationPolicies.TorlafenLicenseItems, anSrcObj);
					if (item.TorlafenLicenseDetail.UserAccessPolicies != null)
						item.TorlafenLicenseDetail.UserAccessPolicies.TorlafenLicenseItems = UpdatePolicyItem(item.TorlafenLicenseDetail.UserAccessPolicies.TorlafenLicenseItems, anSrcObj);
					lstNewTorlafenLicTemplates.Add(item);
				}
				else
					lstNewTorlafenLicTemplates.Add(item);
			});
			torlafenLicenseTemplates = lstNewTorlafenLicTemplates;
		}

		/// <summary>
		///  Paste License Sub Item Into Template
		/// </summary>
		/// <param name="anSrcObj">Source Object </param>
		/// <param name="anLicTemplate">Template </param>

		public void PasteLicenseNode(TorlafenSubLicenseItem anSrcObj, TorlafenLicenseTemplate anLicTemplate)
		{
			List<TorlafenLicenseTemplate> lstNewTorlafenLicTemplates = new List<TorlafenLicenseTemplate>();
			torlafenLicenseTemplates.ForEach(item =>
			{
				// Templates without details are kept unchanged before any name comparison.
				if (item.TorlafenLicenseDetail == null)
				{
					lstNewTorlafenLicTemplates.Add(item);
					return;
				}
				if (string.Equals(anLicTemplate.Name, item.Name, StringComparison.OrdinalIgnoreCase) && anLicTemplate.Reference.Equals(item.Reference))
				{
					// The sub-item is replaced under every policy item of all three groups
					// wherever its name and reference match.
					item.TorlafenLicenseDetail?.UserLoginPolicies?.TorlafenLicenseItems?.ToList()?.ForEach(iPolItem => iPolItem.TorlafenSubLicenseItems = UpdatePolicyItem(iPolItem.TorlafenSubLicenseItems, anSrcObj));
					item.TorlafenLicenseDetail?.ObjectCreationPolicies?.TorlafenLicenseItems?.ToList()?.ForEach(iPolItem => iPolItem.TorlafenSubLicenseItems = UpdatePolicyItem(iPolItem.TorlafenSubLicenseItems, anSrcObj));
					item.TorlafenLicenseDetail?.UserAccessPolicies?.TorlafenLicenseItems?.ToList()?.ForEach(iPolItem => iPolItem.TorlafenSubLicenseItems = UpdatePolicyItem(iPolItem.TorlafenSubLicenseItems, anSrcObj));
					lstNewTorlafenLicTemplates.Add(item);
				}
				else
					lstNewTorlafenLicTemplates.Add(item);
			});
			torlafenLicenseTemplates = lstNewTorlafenLicTemplates;
		}

		/// <summary>
		///  Paste License Policies Into Template
		/// </summary>
		/// <param name="anSrcObj">Source Object </param>
		/// <param name="anLicTemplate">Template </param>
		public void PasteLicenseNode(TorlafenLicenseItemPolicies anSrcObj, TorlafenLicenseTemplate anLicTemplate)
		{
			List<TorlafenLicenseTemplate> lstNewTorlafenLicTemplates  = new List<TorlafenLicenseTemplate>();
			torlafenLicenseTemplates.ForEach(item =>
			{
				if (string.Equals(anLicTemplate.Name, item.Name, StringComparison.OrdinalIgnoreCase) && anLicTemplate.Reference.Equals(item.Reference))
				{
					// A group is replaced only when its type and reference both match the source.
					// The cast relies on the source being the concrete group class for its
					// PolicyType.
					if (item.TorlafenLicenseDetail.UserLoginPolicies != null && anSrcObj.PolicyType == TorlafenLicensePolicyTypes.UserLoginPolicy && item.TorlafenLicenseDetail.UserLoginPolicies.Reference.Equals(anSrcObj.Reference))
						item.TorlafenLicenseDetail.UserLoginPolicies = (TorlafenLicUserLoginPolicies)anSrcObj;
					if (item.TorlafenLicenseDetail.ObjectCreationPolicies != null && anSrcObj.PolicyType == TorlafenLicensePolicyTypes.ObjectCreationPolicy && item.TorlafenLicenseDetail.ObjectCreationPolicies.Reference.Equals(anSrcObj.Reference))
						item.TorlafenLicenseDetail.ObjectCreationPolicies = (TorlafenLicObjectCreationPolicies)anSrcObj;
					if (item.TorlafenLicenseDetail.UserAccessPolicies != null && anSrcObj.PolicyType == TorlafenLicensePolicyTypes.UserAccessPolicy && item.TorlafenLicenseDetail.UserAccessPolicies.Reference.Equals(anSrcObj.Reference))
						item.TorlafenLicenseDetail.UserAccessPolicies = (TorlafenLicUserAccessPolicies)anSrcObj;
				
				}
				lstNewTorlafenLicTemplates.Add(item);
			});
			torlafenLicenseTemplates = lstNewTorlafenLicTemplates;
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

		public string XMLTAG_LICENSETEMPLATES = "LicenseTemplates";

		public void ReadXml(XmlReader reader)
		{
			try
			{
				// The template list is stored in the first attribute of the element. With no
				// attributes, the current templates are kept.
				if (reader.AttributeCount <= 0) return;
				reader.MoveToAttribute(0);

				string sXml = reader.Value;
				torlafenLicenseTemplates = XmlSerializableUtils.DeserializeFromXml<List<TorlafenLicenseTemplate>>(sXml);
				torlafenLicenseTemplates?.ForEach(item =>
				{
					// Templates that arrive without a reference are given the empty reference and
					// marked Changed, so the next save creates them as new records.
					if (item.Reference != null && !item.Reference.IsEmpty) return;
						item.Reference = TorlafenReference.Empty;
						item.Changed = true;
				});
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Error, ex.Message, ex);
			}

		}

		public void WriteXml(TorlafenXmlWriter writer)
		{
			try
			{
				writer.WriteStartElement("TorlafenLicTemplateManager");
				string sXml = XmlSerializableUtils.SerializeToXml(AnLicenseTemplates);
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
			torlafenLicenseTemplates?.Clear();
			removedObjects?.Clear();
		}

		/// <summary>
		/// bReplace and bStandard do not change the merge. Every source template is appended.
		/// </summary>
		public void MergeContent(List<TorlafenLicenseTemplate> srcList, bool bReplace, bool bStandard)
		{
			try
			{
				int iCounter = 1;
				srcList?.ForEach(item =>
				{
					// Clashes are checked ignoring case. One counter is shared by the whole call,
					// so the first clash gets "_1" and the second "_2", even for different names.
					// The new name is not checked again.
					if (torlafenLicenseTemplates.Find(dstItm => string.Equals(item.Name, dstItm.Name, StringComparison.OrdinalIgnoreCase)) != null)
					{
						//rename license
						item.Name = $"{item.Name}_{iCounter}";
						if (item.TorlafenLicenseDetail != null)
							item.TorlafenLicenseDetail.sName = item.Name;
						iCounter++;
					}
					torlafenLicenseTemplates.Add(item);
				});
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Error, ex.Message, ex);
			}
		}

		#endregion;

		#region Private methods
		private Hashtable UpdateHastTable(List<TorlafenLicenseItem> lstLicContents, Hashtable aSrcHashTable)
		{
			// Later items with the same name overwrite earlier ones. Only the name's presence is
			// used.
			lstLicContents?.ForEach(item => aSrcHashTable[item.Name] = item);
			return aSrcHashTable;
		}

		private Hashtable UpdateSubItemHastTable(List<TorlafenLicenseItem> lstLicContents, Hashtable aSrcHashTable)
		{
			// Null items are skipped. Sub-item names from all items share one table.
			lstLicContents?.ForEach(item => item?.TorlafenSubLicenseItems?.ToList()?.ForEach(itemSub => aSrcHashTable[itemSub.Name] = itemSub));
			return aSrcHashTable;
		}

		private TorlafenLicenseItems ReadLicenseTemplateDetails(TorlafenReference anTemplateRef)
		{
			TorlafenLicenseItems torlafenLicenseDetails = null;
			if (ms.FindClassByName("TORLAFEN_LICTEMPLATE_POLICYBASE")== null)
				return null;
			string attributes = TorlafenLicenseItems.GetClassProperties(ms, "TORLAFEN_LICTEMPLATE_POLICYBASE");
			TorlafenSql sql = new TorlafenSql("TORLAFEN_LICTEMPLATE_POLICYBASE", attributes, "") {Where = "LICENSE_TEMPLATE_REF = " + anTemplateRef.ToSqlString(), };
			TorlafenDataSet aDataSet = ms.GetDataSet(sql);
			// If more than one detail row points at the template, the last one read wins.
			for (var i = 0; i < aDataSet.Count; i++)
			{
				torlafenLicenseDetails = new TorlafenLicenseItems();
				torlafenLicenseDetails.ReadFromDataSetForTemplate(aDataSet, i);
				torlafenLicenseDetails = ReadLicTemplateGroups(torlafenLicenseDetails);
			}
			return torlafenLicenseDetails;
		}

		/// <summary>
		/// A missing group class leaves the details without groups. Reading a second row of the
		/// same type replaces the earlier group.
		/// </summary>
		private TorlafenLicenseItems ReadLicTemplateGroups(TorlafenLicenseItems anTempDetail)
		{
			if (ms.FindClassByName("TORLAFEN_LICTEMPLATE_POLICYGROUP")== null)
				return anTempDetail;
			string attributes = TorlafenLicenseItemPolicies.GetClassProperties(ms, "TORLAFEN_LICTEMPLATE_POLICYGROUP");
			TorlafenSql sql = new TorlafenSql("TORLAFEN_LICTEMPLATE_POLICYGROUP", attributes, "") {Where = "PolicyBase = " + anTempDetail.Reference.ToSqlString(),};
			TorlafenDataSet aDataSet = ms.GetDataSet(sql);
			for (var i = 0; i < aDataSet.Count; i++)
			{
				TorlafenLicenseItemPolicies policies = new TorlafenLicenseItemPolicies();
				policies.ReadFromDataSet(aDataSet, i);
				switch (policies.PolicyType)
				{
					case TorlafenLicensePolicyTypes.UserLoginPolicy:
						anTempDetail.UserLoginPolicies = new TorlafenLicUserLoginPolicies(policies.Reference, policies.Active);
						List<TorlafenLicenseItem> lstTorlafenLicUserLoginPolicies = ReadLicPolicyItem(anTempDetail.UserLoginPolicies.Reference);
						anTempDetail.UserLoginPolicies.TorlafenLicenseItems = lstTorlafenLicUserLoginPolicies?.ToArray();
						break;
					case TorlafenLicensePolicyTypes.ObjectCreationPolicy:
						anTempDetail.ObjectCreationPolicies = new TorlafenLicObjectCreationPolicies(policies.Reference, policies.Active);
						List<TorlafenLicenseItem> lstTorlafenLicObjectCreationPolicies = ReadLicPolicyItem(anTempDetail.ObjectCreationPolicies.Reference);
						anTempDetail.ObjectCreationPolicies.TorlafenLicenseItems = lstTorlafenLicObjectCreationPolicies?.ToArray();
						break;
					case TorlafenLicensePolicyTypes.UserAccessPolicy:
						anTempDetail.UserAccessPolicies = new TorlafenLicUserAccessPolicies(policies.Reference, policies.Active);
						List<TorlafenLicenseItem> lstTorlafenLicUserAccessPolicies = ReadLicPolicyItem(anTempDetail.UserAccessPolicies.Reference);
						anTempDetail.UserAccessPolicies.TorlafenLicenseItems = lstTorlafenLicUserAccessPolicies?.ToArray();
						break;
				}
			}
			return anTempDetail;
		}

		private List<TorlafenLicenseItem> ReadLicPolicyItem(TorlafenReference anParentRef)
		{
			List<TorlafenLicenseItem> lstTorlafenLicPolicyItems = new List<TorlafenLicenseItem>();
			if (ms.FindClassByName("TORLAFEN_LICTEMPLATE_POLICYITEM")== null)
				return lstTorlafenLicPolicyItems;

			string attributes = TorlafenLicenseItem.GetClassProperties(ms, "TORLAFEN_LICTEMPLATE_POLICYITEM");
			TorlafenSql sql = new TorlafenSql("TORLAFEN_LICTEMPLATE_POLICYITEM", attributes, "") {Where = "PolicyGroup = " + anParentRef.ToSqlString(),};

			TorlafenDataSet aDataSet = ms.GetDataSet(sql);
			for (var i = 0; i < aDataSet.Count; i++)
			{
				TorlafenLicenseItem torlafenLicenseItem = new TorlafenLicenseItem();
				torlafenLicenseItem.ReadFromDataSetForTemplate(aDataSet, i);
				torlafenLicenseItem.TorlafenSubLicenseItems = ReadLicPolicySubItem(torlafenLicenseItem.Reference);
				lstTorlafenLicPolicyItems.Add(torlafenLicenseItem);
			}
			// Items are ordered by Priority, ascending, after all have been read, so their order
			// in memory does not depend on row order.
			lstTorlafenLicPolicyItems.Sort((itemA, itemB) => itemA.Priority.CompareTo(itemB.Priority));
			return lstTorlafenLicPolicyItems;
		}

		private TorlafenSubLicenseItem[] ReadLicPolicySubItem(TorlafenReference anParentRef)
		{
			List<TorlafenSubLicenseItem> lstTorlafenSubItems = new List<TorlafenSubLicenseItem>();
			// A missing sub-item class yields an empty array, not null.
			if (ms.FindClassByName("TORLAFEN_LICTEMPLATE_POLICYSUBITEM")== null)
				return lstTorlafenSubItems.ToArray();
			string attributes = TorlafenSubLicenseItem.GetClassProperties(ms, "TORLAFEN_LICTEMPLATE_POLICYSUBITEM");
			TorlafenSql sql = new TorlafenSql("TORLAFEN_LICTEMPLATE_POLICYSUBITEM", attributes, "") {Where = "PolicyItem = " + anParentRef.ToSqlString(),};
			TorlafenDataSet aDataSet = ms.GetDataSet(sql);
			for (var i = 0; i < aDataSet.Count; i++)
			{
				TorlafenSubLicenseItem torlafenSubLicensePolicy = new TorlafenSubLicenseItem();
				torlafenSubLicensePolicy.ReadFromDataSetForTemplate(aDataSet, i);
				lstTorlafenSubItems.Add(torlafenSubLicensePolicy);
			}
			return lstTorlafenSubItems.ToArray();
		}

		private void SaveLicenseItems(List<TorlafenLicenseItem> lstLicItemsContent, TorlafenReference anSrcRef)
		{
			if (lstLicItemsContent == null || lstLicItemsContent.Count <= 0) return;
			lstLicItemsContent.ForEach(iPolItm =>
			{
				// Each item is parented to the saved group. Each sub-item is parented to its
				// item's instance reference after that item has been saved, so new items pass
				// their fresh reference down.
				iPolItm.ParentReference = anSrcRef;
				TorlafenInstance anPolItemInst = LicenseCommon.GetInstanceForDB(ms, "TORLAFEN_LICTEMPLATE_POLICYITEM", iPolItm.Reference);
				iPolItm.IsActive = iPolItm.IsActive;
				iPolItm.SaveIntoInstanceForTemplate(anPolItemInst);
				iPolItm.TorlafenSubLicenseItems?.ToList().ForEach(iSubItm =>
				{
					iSubItm.ParentReference = anPolItemInst.Reference;
					TorlafenInstance anSubPolicyInst = LicenseCommon.GetInstanceForDB(ms, "TORLAFEN_LICTEMPLATE_POLICYSUBITEM", iSubItm.Reference);
					iSubItm.SaveIntoInstanceForTemplate(anSubPolicyInst);
				});
			});
		}

		/// <summary>
		/// Rebuilds the array, putting the source in place of any element with the same name
		/// (ignoring case) and the same reference. A null array yields an empty array.
		/// </summary>
		private TorlafenLicenseItem[] UpdatePolicyItem(TorlafenLicenseItem[] anSrcTorlafenLicItem, TorlafenLicenseItem anSrcObj)
		{
			List<TorlafenLicenseItem> lstPolicyItem = new List<TorlafenLicenseItem>();
			if (anSrcTorlafenLicItem != null)
				anSrcTorlafenLicItem.ToList().ForEach(iPolItem =>
				{
					if (string.Equals(iPolItem.Name, anSrcObj.Name, StringComparison.OrdinalIgnoreCase) && iPolItem.Reference.Equals(anSrcObj.Reference))
						lstPolicyItem.Add(anSrcObj);
					else
						lstPolicyItem.Add(iPolItem);
				});
			return lstPolicyItem.ToArray();
		}

		private TorlafenSubLicenseItem[] UpdatePolicyItem(TorlafenSubLicenseItem[] anSrcTorlafenLicItem, TorlafenSubLicenseItem anSrcObj)
		{
			List<TorlafenSubLicenseItem> lstPolicyItem = new List<TorlafenSubLicenseItem>();
			if (anSrcTorlafenLicItem != null)
				anSrcTorlafenLicItem.ToList().ForEach(iPolSubItem =>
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
