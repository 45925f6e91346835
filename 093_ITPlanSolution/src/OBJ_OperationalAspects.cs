/*
 * Attaches and detaches operational aspects on a model object and lists them with short name, name
 * and translated class caption. Attaching requires each chosen aspect to have a short name.
 * Detaching also looks at five support and appraisal classes for "Aspects" links to that aspect
 * whose X or Y object is the detached object, and removes each such link unless its X or Y object
 * still holds the aspect. An action copies the base object's aspect set down or up the "BelongsTo"
 * hierarchy, or onto every instance of its class, and replaces what was there. Initialisation
 * builds "Add ..." entries under the "&New" button from the map definition's aspect classes, and
 * every handler puts exceptions into the object's error state.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class OBJ_OperationalAspects : AlfaExecutable
	{
		public OBJ_OperationalAspects()
		{
		}

		/// <summary>
		/// Builds the same add menu as OnInitObject, so configuring and initialising give the same
		/// buttons.
		/// </summary>
		public void OnConfig(AlfaPresentationObject anObject)
		{
			CreateAspectMenu(anObject);
		}

		[AlfaMethod("PresentationObjectHandler", "OnInitObject")]
		public void OnInitObject(AlfaPresentationObject anObject)
		{
			// Creation of the initial menu commands
			
			this.CreateAspectMenu(anObject);
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaRefArray baseInstances = Cntx.GetRefArrayValue(anObject.BaseReference, "OperationalAspects");
				AlfaDataSet dataSet = Cntx.GetDataSet(baseInstances, "ShortName,Name", "ShortName,Name");
				// ClassName is filled per row from the class of that row's reference, so a list
				// mixing aspect classes shows each row's own translated caption.
				dataSet.AddColumn("ClassName", AlfaValueType.String, true);
				for (int index = 0; index<dataSet.Count; index++)
				{
					AlfaClass aClass = Cntx.FindClassById(dataSet[index].Reference.ClassId);
					dataSet.PutValue(index, "ClassName", Tr.TranslateMM(aClass.Caption));
				}
				dataSet.Info = new AlfaDataSetInfo();
				// Each of the three columns is given the same value 33.
				dataSet.Info.CreateColInfo(SolTr.Translate("Short Name"), dataSet.GetColIndex("ShortName"), 33);
				dataSet.Info.CreateColInfo(SolTr.Translate("Name"), dataSet.GetColIndex("Name"), 33);
				dataSet.Info.CreateColInfo(SolTr.Translate("Class"), dataSet.GetColIndex("ClassName"), 33);

				((PageableDataSetBasedPO)anObject).DataSet = dataSet;
			}
			catch (Exception exc)
			{
				// A failure here, including the cast when the object is not a pageable dataset
				// object, is put into the error state instead of being thrown.
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				//Checking the Shortname
				AlfaClass alfaClass = Cntx.FindClassById(anInfo.RefBlock[0].ClassId);
				// Only the table of the first reference's class is queried, and only rows with a
				// non-null short name come back; the returned references form the set checked in
				// the loop below.
				string SQLCommand = string.Format("SELECT REFSTR OBJREF, SHORTNAME FROM {0} WHERE REFSTR IN {1} AND SHORTNAME IS NOT NULL", alfaClass.DBTableName, anInfo.RefBlock.ToString_NativeSql());
				AlfaStrArray idfs = Cntx.ModelSource.GetDataSetSql(SQLCommand).GetColumnStrArray("OBJREF", false);

				// Create for each added operational aspect an assignment relation to the current object
				for (int index = 0; index < ((System.Collections.ArrayList)anInfo.RefBlock).Count; index++) 
				{
					// A reference missing from that set stops the loop, but relations already
					// added for earlier references stay in place. Example: block [A, B, C] with B
					// lacking a short name leaves A related and neither B nor C.
					if (!idfs.Contains(anInfo.RefBlock[index].ToString()))
					{
						throw new AlfaSolutionException(SolTr.Translate("A short name must be defined for the operational aspects."));
					}
					Cntx.AddRelation(anObject.BaseReference, "OperationalAspects", anInfo.RefBlock[index]);
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The relation is removed first; the cleanup below then works out which "Aspects"
				// links lost their last holder.
				Cntx.RemoveRelation(anObject.BaseReference, "OperationalAspects", anInfo.Reference);

				// Each class is queried for XOBJECT and YOBJECT columns and joined on its
				// "Aspects" relation, so every listed class needs both.
				AlfaStrArray allClasses = new AlfaStrArray("StrategicBusinessSupport,TacticalBusinessSupport,BusinessSupport,SolutionBusinessSupport,BusinessAppraisal", ',');
				for (int index = 0; index < allClasses.Count; index++)
				{
					AlfaClass alfaClass = Cntx.FindClassByName(allClasses[index]);
					// Finds instances of the class that point to the detached aspect through
					// "Aspects" and have the base object as their X or Y side.
					string SQLCommand = "SELECT REFSTR,XOBJECT,YOBJECT FROM {0} BS\r\n" +
										"INNER JOIN RELATIONS R1 ON R1.FROMREF = BS.REFSTR AND R1.PROPERTY = N'Aspects' AND R1.TOREF = '{1}'\r\n" +
										"WHERE BS.XOBJECT = '{2}' OR BS.YOBJECT = '{2}'";
					SQLCommand = string.Format(SQLCommand, alfaClass.DBTableName, anInfo.Reference, anObject.BaseReference);
					AlfaDataSet table = Cntx.ModelSource.GetDataSetSql(SQLCommand);
					if (!AlfaDataSet.IsNullOrEmpty(table))
					{
						// The X and Y objects of all matched rows become hashtable keys, so a
						// reference seen in several rows is listed once in the IN clause built
						// below.
						Hashtable objects = new Hashtable();
						for (int index2 = 0; index2 < table.Count; index2++)
						{
							AlfaReference idf0 = table.GetReference(index2, "REFSTR");
							AlfaReference idfX = table.GetReference(index2, "XOBJECT");
							if (! objects.ContainsKey(idfX))
							{
								objects[idfX] = idfX;
							}
							AlfaReference idfY = table.GetReference(index2, "YOBJECT");
							if (! objects.ContainsKey(idfY))
							{
								objects[idfY] = idfY;
							}
						}

						// Create list of involved assignments
						System.Collections.IDictionaryEnumerator obs = objects.GetEnumerator();
						System.Text.StringBuilder list = new System.Text.StringBuilder();
						while (obs.MoveNext())
						{
							if (list.Length > 0)
							{
								list.Append(',');
							}
							list.Append('\'');
							list.Append((((AlfaReference)obs.Key)).ToString());
							list.Append('\'');
						}
						// Asks which of those objects still carry the detached aspect as an
						// operational aspect.
						SQLCommand = "SELECT FROMREF,TOREF FROM RELATIONS WHERE FROMREF IN ({0}) AND PROPERTY = N'OperationalAspects' AND TOREF = '{1}'";
						SQLCommand = string.Format(SQLCommand, list.ToString(), anInfo.Reference);
						AlfaDataSet corrs = Cntx.ModelSource.GetDataSetSql(SQLCommand);
						Hashtable corrsHashTable = new Hashtable();
						for (int index3 = 0; index3 < corrs.Count; index3++)
						{
							AlfaReference idf0 = corrs.GetReference(index3, "FROMREF");
							AlfaReference POid = corrs.GetReference(index3, "TOREF");
							// The pair of base object and detached aspect is left out, so the base
							// object never counts as a remaining holder even if its removed
							// relation is still returned.
							if (!(idf0.Equals(anObject.BaseReference) && POid.Equals(anInfo.Reference)))
							{
								string key = idf0?.ToString() + "_" + POid?.ToString();
								corrsHashTable[key] = key;
							}
						}

						// Remove obsolete assignments
						for (int index4 = 0; index4 < table.Count; index4++)
						{
							AlfaReference idf0 = table.GetReference(index4, "REFSTR");
							AlfaReference idfX = table.GetReference(index4, "XOBJECT");
							AlfaReference idfY = table.GetReference(index4, "YOBJECT");
							// A row keeps its "Aspects" link when its X or its Y object still
							// holds the aspect. Example: X is the base object and Y has the
							// aspect, so Y's key is found and nothing is deleted; if Y lacks it
							// too, that row's link is deleted.
							string key = idfX + "_" + anInfo.Reference?.ToString();
							if (!corrsHashTable.ContainsKey(key))
							{
								key = idfY + "_" + anInfo.Reference?.ToString();
								if (!corrsHashTable.ContainsKey(key))
								{
									SQLCommand = "DELETE FROM RELATIONS WHERE FROMREF = '{0}' AND PROPERTY = N'Aspects' AND TOREF = '{1}'";
									SQLCommand = string.Format(SQLCommand, idf0, anInfo.Reference);
									AlfaNativeSql natSql = new AlfaNativeSql(SQLCommand);
									natSql.ExecutionType = AQLExecutionType.DBMS;
									Cntx.ModelSource.ExecuteCommandSql(natSql);
								}
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			AlfaSql sql;
			AlfaRefArray subObjects;
			string SQLCommand;
			AlfaRefArray newAspects0;
			AlfaRefArray superObjects;

			try
			{
				// Unknown action names reach the default case and change nothing.
				switch (anInfo.Name)
				{
					case "PropagateDown":   // Forward
						// Objects reached backwards through "BelongsTo"; the first element of the
						// returned array is dropped, and when nothing remains there is nothing to
						// change.
						subObjects = Cntx.GetAllObjectsRecursiveBack(anObject.BaseReference, "BelongsTo");
						((System.Collections.ArrayList)subObjects).RemoveAt(0);
						if (((System.Collections.ArrayList)subObjects).Count == 0)
						{
							break;
						}

						newAspects0 = Cntx.GetRefArrayValue(anObject.BaseReference, "OperationalAspects");
						// Existing operational aspects of every target are deleted before the
						// inserts, so each target ends with exactly the base object's set, or none
						// if the base has none. Example: 3 targets and 2 aspects give 6 inserts.
						SQLCommand = String.Format("DELETE FROM RELATIONS WHERE FROMREF IN {0} AND PROPERTY = N'OperationalAspects'", subObjects.ToString_NativeSql());
						Cntx.ModelSource.ExecuteNativeSqlDirect(SQLCommand, true);
						for (int index = 0; index < ((System.Collections.ArrayList)subObjects).Count; index++) 
						{
							for (int index2 = 0; index2 < ((System.Collections.ArrayList)newAspects0).Count; index2++) 
							{
								SQLCommand = String.Format("INSERT INTO RELATIONS (FROMREF, PROPERTY, TOREF) VALUES( '{0}', N'OperationalAspects', '{1}' )", subObjects[index], newAspects0[index2]);
								// An insert that throws is ignored and the loops go on with the
								// next pair.
								try
								{
									Cntx.ModelSource.ExecuteNativeSqlDirect(SQLCommand, true);
								}
								catch (Exception) { }
							}
						}
						break;

					case "PropagateUp":     // Backward
						// Same steps as PropagateDown, but over the objects reached forwards
						// through "BelongsTo".
						superObjects = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo");
						((System.Collections.ArrayList)superObjects).RemoveAt(0);
						if (((System.Collections.ArrayList)superObjects).Count == 0)
						{
							break;
						}

						newAspects0 = Cntx.GetRefArrayValue(anObject.BaseReference, "OperationalAspects");
						SQLCommand = String.Format("DELETE FROM RELATIONS WHERE FROMREF IN {0} AND PROPERTY = N'OperationalAspects'", superObjects.ToString_NativeSql());
						Cntx.ModelSource.ExecuteNativeSqlDirect(SQLCommand, true);
						for (int index = 0; index < ((System.Collections.ArrayList)superObjects).Count; index++) 
						{
							for (int index2 = 0; index2 < ((System.Collections.ArrayList)newAspects0).Count; index2++) 
							{
								SQLCommand = String.Format("INSERT INTO RELATIONS (FROMREF, PROPERTY, TOREF) VALUES( '{0}', N'OperationalAspects', '{1}' )", superObjects[index], newAspects0[index2]);
								try
								{
									Cntx.ModelSource.ExecuteNativeSqlDirect(SQLCommand, true);
								}
								catch (Exception) { }
							}
						}
						break;

					case "PropagateAll":    // Extended
						// Read before the delete below, whose LIKE pattern on the class id prefix
						// of FROMREF can also match the base object's own relations.
						AlfaRefArray assignedAspects = Cntx.GetRefArrayValue(anObject.BaseReference, "OperationalAspects");
						string SQLCommand2 = String.Format("DELETE FROM RELATIONS WHERE FROMREF LIKE '{0}-%' AND PROPERTY = N'OperationalAspects'", anObject.BaseReference.ClassId);
						Cntx.ModelSource.ExecuteNativeSqlDirect(SQLCommand2, true);

						// Loads instances of the base object's class with an empty condition; each
						// row then receives every aspect in assignedAspects.
						sql = new AlfaSql(Cntx.FindClassById(anObject.BaseReference.ClassId).Name, "");
						AlfaDataSet dataSet1 = Cntx.GetDataSet(sql);
						for (int index2 = 0; index2 < dataSet1.Count; index2++) 
						{
							for (int index3 = 0; index3 < ((System.Collections.ArrayList)assignedAspects).Count; index3++) 
							{
								SQLCommand = String.Format("INSERT INTO RELATIONS (FROMREF, PROPERTY, TOREF) VALUES( '{0}', N'OperationalAspects', '{1}' )", dataSet1[index2].Reference, assignedAspects[index3]);
								try
								{
									Cntx.ModelSource.ExecuteNativeSqlDirect(SQLCommand, true);
								}
								catch (Exception) { }
							}
						}
						break;
					default:
						break;
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		private void CreateAspectMenu(AlfaPresentationObject anObject)
		{
			// Without a "&New" button there is nowhere to hang the entries, and nothing is
			// changed.
			AlfaButton mainButton = anObject.FindButtonByName("&New");

			if (mainButton == null)
			{
				return;
			}
			ITMapDef mapDef = ITMapDef.CreateMapDef(Cntx);

			int menuIndex = 0;

			if (mapDef.AspectClasses.Count > 0)
			{
				for (int index = 0; index<mapDef.AspectClasses.Count; index ++)
				{
					string nameRepr = mapDef.AspectClasses[index];
					string representation="";
					// Each entry is split into a class name and a representation; a non-empty
					// representation requires the class to have a Stereotype property.
					string className = AlfaClass.ParseClassName(nameRepr, ref representation);

					AlfaClass alfaClass = Cntx.FindClassByName(className);
					if (alfaClass == null)
					{
						continue;
					}
					// Classes lacking ShortName or Name are skipped, matching the columns read in
					// OnGetData and the short name check in OnAddInstance.
					if (! alfaClass.HasProperty("ShortName") || ! alfaClass.HasProperty("Name"))
					{
						continue;
					}
					if (representation != "")
					{
						if (! alfaClass.HasProperty("Stereotype"))
						{
							continue;
						}
					}

					// menuIndex advances only for accepted entries, so buttons are numbered
					// without gaps; the name joins class name and representation, so two
					// representations of one class get distinct names.
					AlfaButton button = mainButton.CreateChildButton(menuIndex++);
					button.Name = "Add" + alfaClass.Name + representation;
					button.ClassName = nameRepr;
					button.Caption = string.Format(SolTr.Translate("Add {0}"), CommonUtil.GetClassTrCaption(Cntx,nameRepr));
					button.Operation = ButtonOperation.Create;
					button.EditAfterCreate = false;
					button.ApplyTo = "BaseInstance";
					button.ObjectSelector = Cntx.ModelSource.Solution.GetClassSelector(nameRepr);
				}
				// The "-" entry follows the last button only when at least one was created; if
				// classes are listed but all are skipped, the "&New" button stays visible with no
				// child entries.
				if (menuIndex>0)
				{
					AlfaButton button = mainButton.CreateChildButton(menuIndex);
					button.Caption = "-";
				}
			}
			else 
			{
				mainButton.Visible = false;  //No aspect classes defined in the standard solution
			}

		}
	}
}
