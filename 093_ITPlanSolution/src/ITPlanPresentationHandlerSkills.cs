  /*
   * Presentation handlers that feed three views of one base object (the requestor). The first is a
   * Gantt diagram of the object's skill requests and resources. The second is a table of its skill
   * requests. The third is a table of the domains linked to it. The framework dispatches each
   * public method by the event name in its AlfaMethod attribute, and each handler records any
   * exception on anObject.ErrorState instead of rethrowing it. Both handlers with state create it
   * on their first data load and use it in later actions. The Gantt handler creates resourceMngr,
   * which resource creation and the create-resource buttons then use. The domain handler creates
   * dm, which domain validation then uses, so data must be loaded before those actions run.
   */
  using System;
  using System.Data;
  using System.Drawing;
  using System.Text;

  using QuanoLix;
  using QuanoLix.Cryptography;
  using AlfaCore;
  using PrideRen;
  using Newtonsoft.Json;

  using Syncfusion.XlsIO;

  namespace ITPlanSolution
  {

  //=================================================================================================

  /// <summary>
  /// Gantt Cockpit for Artifact's resource management.
  /// This class support stereotype XXXResourceCockpit of class Object_SkillAndResources
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class Object_SkillAndResources: PRJ_TimeSchedule
  {
      /// <summary>
      /// Constructor
      /// </summary>
      public Object_SkillAndResources()
      {
      }

      /// <summary>
      /// Rebuilds the whole diagram on every refresh. The skill-request and resource sections are
      /// each switched on by a boolean read from the context reference. Buttons, menu and legend
      /// are refreshed only after all rows exist.
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnGetData")]
      public void OnGetGanttData(AlfaPresentationGanttDiagram anObject)
      {
          try
          {
              InitializeLegend(anObject);

              // The old diagram is dropped before CreateDefaultGanttDiagram builds a new one, so
              // rows from an earlier refresh never carry over.
              anObject.GanttDiagram = null;

              // Only the first refresh reads the resource configuration and adds the
              // create-resource buttons. Later refreshes reuse the same manager and buttons, so
              // configuration read at first load stays in effect.
              if (resourceMngr == null)
              {
                  resourceMngr = new ResourceManager(Cntx);
                  resourceMngr.ReadXml();

                  CreateButtons(anObject);
              }

              AlfaReference baseRef = anObject.BaseReference;
              // The time step string is handed unchanged to the default diagram builder. The two
              // show flags are read again on each refresh, so toggling them takes effect on the
              // next load.
              string sStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
              bShowSkills = Cntx.GetBoolValue(anObject.ContextReference, "ShowSkillRequests");
              bShowResources = Cntx.GetBoolValue(anObject.ContextReference, "ShowResources");

              SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, SolTr.Translate("Time Schedule"), sStep, AlfaGanttStyle.DetailedGantt);

              SkillManager sm = new SkillManager(Cntx);
              // Colors are initialized before the loop below asks for any skill's back or text
              // color.
              sm.InitColors();

              AlfaReference projectRef = anObject.BaseReference;

              //--- get Skill Requests of current project -----------------

              if (bShowSkills)
              {
                  // Rows are ordered by skill name, so requests for the same skill appear next to
                  // each other.
                  AlfaSql sql = new AlfaSql("SkillRequest", "Skill.Name,SkillRequest.Name,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Count,OrgaUnit.Name,Person.Name,Person.FirstName", "Skill.Name");

                  // The inner join drops requests whose Skill has no match. The left joins keep
                  // requests that name no organization or person.
                  sql.Join = "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR\r\nLEFTJOIN OrgaUnit ON OrgaUnit.REFSTR = SkillRequest.Organization\r\nLEFTJOIN Person ON Person.REFSTR = SkillRequest.Person";
                  // Only requests whose Requestor is the base object are listed. This is the same
                  // relation that OnCreateInstance sets for a new request.
                  sql.Where = string.Format("SkillRequest.Requestor = '{0}'", baseRef);

                  AlfaDataSet ds2 = Cntx.GetDataSet(sql);
                  // Surname and first name are merged into the Person.Name column with a space
                  // between them, so captions show the full name.
                  ds2.JoinColumns("Person.Name,Person.FirstName", "Person.Name", " ");

                  for (int i = 0; i < ds2.Count; i++)
                  {
                      // Get skill color
                      Color skillBackColor = sm.GetSkillBackColor(Cntx, ds2.GetString(i, "Skill.Name", false));

                      // Compose caption
                      string sCaption = ds2.GetString(i, "SkillRequest.Name");

                      // Example caption: request "Dev", skill "Java", no person, organization
                      // "Team A" gives "Dev - Java(Team A)".
                      string skillName = ds2.GetString(i, "Skill.Name");
                      if (!string.IsNullOrEmpty(skillName))
                      {
                          // The color is stored under the skill name only when one exists. A later
                          // request for the same skill writes that entry again.
                          skillColors[skillName] = skillBackColor;

                          sCaption = sCaption + " - " + skillName;
                      }

                      string personName = ds2.GetString(i, "Person.Name");
                      if (!string.IsNullOrEmpty(personName))
                      {
                          sCaption = sCaption + "(" + personName + ")";
                      }
                      else
                      {
                          // The organization is used only when no person is set. With neither, the
                          // caption has no parenthesized part.
                          personName = ds2.GetString(i, "OrgaUnit.Name");
                          if (!string.IsNullOrEmpty(personName))
                          {
                              sCaption = sCaption + "(" + personName + ")";
                          }
                      }

                      // Get item period
                      DateTime itemStartDate = ds2.GetDate(i, "SkillRequest.StartDate");
                      DateTime itemEndDate = ds2.GetDate(i, "SkillRequest.EndDate");

                      // Create diagram row
                      AlfaRefImage rowRef = new AlfaRefImage(ds2[i].Reference, sCaption);
                      // Each request gets its own row holding one item, so requests are never
                      // merged even when their skill and period match.
                      AlfaGanttDiagramRow diagramRow = anObject.GanttDiagram.CreateRow(rowRef);
                      diagramRow.Color = skillBackColor;
                      diagramRow.TextColor = sm.GetSkillTextColor(Cntx, ds2.GetString(i, "Skill.Name", false)); ;

                      // Create item of the diagram - one item per line
                      AlfaGanttItem diagramItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, rowRef, itemStartDate, itemEndDate);
                      // The item shows the requested count with two decimals, for example 1.5
                      // shows as "1.50".
                      diagramItem.Caption = ds2.GetReal(i, "SkillRequest.Count").ToString("F2");
                      diagramItem.Color = skillBackColor;
                      diagramItem.TextColor = diagramRow.TextColor;

                      diagramRow.Items.Add(diagramItem);
                  }
              }

              //--- get Resources of current project  -----------------

              if (bShowResources)
              {
                  // These property names are passed to the resource manager. The loop then reads
                  // them back as ITResource.* columns alongside Object.Name.
                  AlfaStrArray props = new AlfaStrArray("Name,StartDate,EndDate,Count", ",");

                  AlfaDataSet ds = resourceMngr.GetResourceDataSetByRequestor(baseRef, props);

                  AlfaClass resourceClass = Cntx.FindClassByName("ITResource");

                  for (int i = 0; i < ds.Count; i++)
                  {
                      // Prepare row caption and row color
                      string sName = ds.GetString(i, "ITResource.Name");
                      // The row caption is the Object.Name value, then "/" and the resource's own
                      // name when there is one. For example "Server01" and "Backup" give
                      // "Server01/Backup".
                      string sCaption = ds.GetString(i, "Object.Name");
                      if (!string.IsNullOrEmpty(sName))
                      {
                          sCaption = sCaption + "/" + sName;
                      }

                      // Get resource period
                      DateTime startDate = ds.GetDate(i, "ITResource.StartDate");
                      DateTime endDate = ds.GetDate(i, "ITResource.EndDate");

                      // Create diagram row
                      AlfaRefImage rowRef = new AlfaRefImage(ds[i].Reference, sCaption);
                      AlfaGanttDiagramRow diagramRow = anObject.GanttDiagram.CreateRow(rowRef);

                      // Row color and style come from objectColors, chosen by reference and
                      // stereotype. The color is read back from the row just after.
                      objectColors.SetGanttRowStyle(diagramRow, ds[i].Reference, ds[i].Stereotype);

                      // save row color
                      string id = "ITResource:" + ds[i].Stereotype.ToString();
                      // The key is "ITResource:" plus the stereotype. Every resource of that
                      // stereotype writes the same entry, so the last row's color is the one kept.
                      resourceColors[id] = diagramRow.Color;

                      // Create item of the diagram - one item per line
                      AlfaGanttItem diagramItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, rowRef, startDate, endDate);
                      diagramItem.Caption = ds.GetReal(i, "ITResource.Count").ToString("F2");
                      diagramRow.Items.Add(diagramItem);

                      // The item's style is set after it has been added to the row, using the same
                      // reference and stereotype as the row.
                      objectColors.SetGanttItemStyle(diagramItem, ds[i].Reference, ds[i].Stereotype);
                  }
              }

              // remove empty rows
              AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);

              // if the period is shorter than 140 days, select a period of 12 months
              if((anObject.GanttDiagram.End - anObject.GanttDiagram.Begin).Days < 140)
              {
                  // This only ever lengthens the span. For example, a Begin of 1 January and an
                  // End of 1 March (59 days) moves End to 1 January of the next year.
                  anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12); 
              }

              SetButtons(anObject);
              UpdateMenu(anObject);
              CreateLegend(anObject);
          }
          catch (Exception e)
          {
              // A failure partway through leaves the diagram as far as it was built and marks the
              // presentation object with the error.
              anObject.ErrorState.Set(e, AppError.Error);
          }
      }

      /// <summary>
      /// When a new instance is created
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
      public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
          // Only the "CreateSkillRequest" action is handled. It links the new instance's Requestor
          // to the base object, which is the filter the data handlers use, so the new request
          // appears on the next refresh.
          try
          {
              //--- SkillRequest ----------

              if (anInfo.Name == "CreateSkillRequest")
              {
                  Cntx.AddRelation(anInfo.Reference, "Requestor", anObject.BaseReference);
              }
          }
          catch (Exception e)
          {
              anObject.ErrorState.Set(e, AppError.Error);
          }
      }

      /// <summary>
      /// When a new resource instance is created
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
      public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
      {
          try
          {
              // "CreateResource" is the Parameters value that CreateButtons gives each resource
              // button. Duplications started in any other way are not touched.
              if (anInfo.Parameters.Equals("CreateResource"))
              {
                  // Get selected stereotype
                  ArtifactStereotype artifact = (ArtifactStereotype)anInfo.Button.Tag;

                  // Check source object
                  AlfaInstance providerInst = Cntx.GetInstance(aSrcRef);
                  // The copied source is the chosen provider. It must still exist, and its class
                  // must equal the artifact's class; otherwise an AlfaSolutionException ends the
                  // handler.
                  if (providerInst == null)
                  {
                      throw new AlfaSolutionException(SolTr.Translate("The source object no longer exists."));
                  }
                  if (!providerInst.Class.Name.Equals(artifact.ClassName))
                  {
                      throw new AlfaSolutionException(SolTr.Translate("The selected resource provider is not valid."));
                  }

                  // Check source artifact
                  if (!string.IsNullOrEmpty(artifact.Name))
                  {
                      string srcStereotypeName = Cntx.GetStrValue(providerInst, "Stereotype");
                      if (!artifact.Name.Equals(srcStereotypeName))
                      {
                          throw new AlfaSolutionException(SolTr.Translate("The selected resource provider is not valid."));
                      }
                  }

                  // Check resource stereotype and ID
                  string resStereotype = artifact.GetStringProperty("ResourceStereotype");
                  // The new resource's stereotype is chosen in this order: the ResourceStereotype
                  // property, then the artifact name, then the class name. For example, a name
                  // "Server" with class "Hardware" and no property gives "Server".
                  if (!string.IsNullOrEmpty(resStereotype))
                  {
                      anInfo.Instance.SetStereotypeAndID(resStereotype);
                  }
                  else
                  {
                      if (!string.IsNullOrEmpty(artifact.Name))
                      {
                          anInfo.Instance.SetStereotypeAndID(artifact.Name);
                      }
                      else
                      {
                          anInfo.Instance.SetStereotypeAndID(artifact.ClassName);
                      }
                  }

                  // Check others properties
                  anInfo.Instance.PutValue("Requestor", anObject.BaseReference);
                  anInfo.Instance.PutValue("Provider", aSrcRef);
                  // This uses resourceMngr, which OnGetGanttData creates on first load.
                  resourceMngr.SetDefaultCostType(anInfo.Instance, artifact);

                  // The resource's period starts as the base object's StartDate and EndDate.
                  DateTime projectBegin = Cntx.GetDateTimeValue(anObject.BaseReference, "StartDate");
                  anInfo.Instance.PutValue("StartDate", projectBegin);

                  DateTime projectEnd = Cntx.GetDateTimeValue(anObject.BaseReference, "EndDate");
                  anInfo.Instance.PutValue("EndDate", projectEnd);

                  // The name is copied from the provider and the count starts at 1.
                  anInfo.Instance.PutValue("Name", Cntx.GetStrValue(providerInst, "Name"));
                  anInfo.Instance.PutValue("Count", 1);

                  // update Currency after creation of resource
                  AlfaReference cur = Cntx.GetRefValue(anObject.BaseReference, "Currency");
                  // The base object's currency is copied only when it is set. Otherwise the
                  // instance's Currency is left as it was.
                  if (!cur.IsEmpty)
                  {
                      anInfo.Instance.PutValue("Currency", cur);
                  }
              }
          }
          catch (Exception e)
          {
              anObject.ErrorState.Set(e, AppError.Error);
          }
      }

      /// <summary>
      /// When the edit box will be opened
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
      public void OnShiftItem(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
          try
          {
              // Only the "ShiftItem" action is prepared. It receives the current selection and the
              // action info.
              if (anInfo.Name == "ShiftItem")
              {
                  // for HumanResource and CapacityPool resources, initialize allocations editing
                  ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
              }
          }
          catch (Exception e)
          {
              anObject.ErrorState.Set(e, AppError.Error);
          }
      }

      /// <summary>
      /// Create one button per resource stereotype of the requestor
      /// </summary>
      protected void CreateButtons(AlfaPresentationObject anObject)
      {
          // Resource buttons are children of the "&New" button. Without that button, or without a
          // base instance or a matching requestor stereotype, no buttons are added.
          AlfaButton newButton = anObject.FindButtonByName("&New");
          if (newButton == null)
          {
              return;
          }

          anObject.FindButtonByName("Sep1");

          // Get requestor stereotype
          AlfaInstance requestorInst = Cntx.GetInstance(anObject.BaseReference);
          if (requestorInst == null)
          {
              return;
          }

          string className = requestorInst.Class.Name;
          string stereotypeName = Cntx.GetStrValue(requestorInst, "Stereotype");
          // The requestor stereotype is looked up by the base object's class and stereotype. Its
          // sub-stereotypes are the resource kinds that get buttons.
          ArtifactStereotype requestor = resourceMngr.GetRequestorStereotype(className, stereotypeName);
          if (requestor == null)
          {
              return;
          }

          for (int i = 0; i < requestor.SubStereotypes.Count; i++)
          {
              ArtifactStereotype artifact = requestor.SubStereotypes[i];
              // A sub-stereotype is skipped when it has no caption, when its class is not found,
              // or when it names a stereotype the class lacks.
              if (string.IsNullOrEmpty(artifact.Caption))
              {
                  continue;
              }

              AlfaClass cls = Cntx.FindClassByName(artifact.ClassName);
              if (cls == null)
              {
                  continue;
              }

              // Check provider stereotype
              string classKey = cls.Name;
              if (!string.IsNullOrEmpty(artifact.Name))
              {
                  if (cls.Stereotypes.Find(artifact.Name) == null)
                  {
                      continue;
                  }
                  // The key is the class name, plus ":" and the stereotype when one is named, for
                  // example "Hardware:Server". It is used for the selector lookup below.
                  classKey = classKey + ":" + artifact.Name;
              }

              // Create the button
              AlfaButton button = newButton.CreateChildButton();
              // The name uses the sub-stereotype's index, so skipped entries leave gaps, for
              // example Resource_0 then Resource_2.
              button.Name = "Resource_" + i.ToString();
              button.Parameters = "CreateResource";
              button.ClassName = "ITResource";

              string buttonCaption = artifact.GetStringProperty("ButtonCaption");
              if (!string.IsNullOrEmpty(buttonCaption))
              {
                  button.Caption = Tr.TranslateMM(buttonCaption);
              }
              else
              {
                  button.Caption = string.Format(SolTr.Translate("Create {0} Resource"), Tr.TranslateMM(artifact.Caption));
              }

              // The new resource is made as a copy of the selected provider, with no stereotype
              // dialog, and then opened for editing. The Tag carries the artifact that
              // OnDuplicateInstance reads back.
              button.Operation = ButtonOperation.CreateAsCopy;
              button.ApplyTo = "BaseInstance";
              button.EditAfterCreate = true;
              button.Transaction = true;
              button.ShowStereotypeDlg = false;
              button.Tag = artifact;

              // Selector of the resource provider
              string selector = artifact.GetStringProperty("Selector");
              // The selector comes from the artifact's "Selector" property, or otherwise from the
              // solution's selector for classKey. With neither, the button is still added but
              // disabled.
              if (string.IsNullOrEmpty(selector))
              {
                  selector = Cntx.ModelSource.Solution.GetClassSelector(classKey);
              }
              if (string.IsNullOrEmpty(selector))
              {
                  button.Enabled = false;
              }
              button.ObjectSelector = selector;
          }

          // The root button's id is the presentation object's id plus "B".
          anObject.RootButton.SetId(anObject.Id + "B");
      }

  }


  //=================================================================================================

  /// <summary>
  /// Dialog for Resource Requests management.
  /// This class support stereotype XXXResourceCockpit of class SkillRequests
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class Object_SkillRequests : ObjectRelationDataSet
  {
      /// <summary>
      /// Constructor
      /// </summary>
      public Object_SkillRequests()
      {
          bAllowClipboard = false;
      }

      /// <summary>
      /// Called when collection is refreshed
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnGetData")]
      public override void OnGetData(AlfaPresentationDataSet anObject)
      {
          try
          {
              // reset current class and attributes
              ReadDefinition(anObject);

              // When the definition has no SkillRequest entry, the method returns without
              // assigning any dataset.
              AlfaClassEntry classEntry = vx.Entries.Find("SkillRequest");
              if (classEntry == null)
              {
                  return;
              }

              AlfaReference projectRef = anObject.BaseReference;

              // show attributes definition
              AlfaStrArray mProps = new AlfaStrArray(classEntry.ShowProps, ',');
              // Column order is the SkillRequest show properties, then skill name, person names,
              // an optional currency symbol and the organization show properties.
              mProps.AddPrefix("SkillRequest.");
              mProps.Add("Skill.Name");
              mProps.Add("Person.Name");
              mProps.Add("Person.FirstName");

              // per campo Currency.Symbol devono per calcolo e salvataggio currency corretti in modifica riga skillrequest
              int i_rate = mProps.IndexOf("SkillRequest.Rate");
              // The currency symbol goes right after the rate. For example, Name, Rate, Count
              // becomes Name, Rate, Currency.Symbol, Count. When Rate is not shown, no currency
              // column is added.
              if (i_rate != -1)
                  mProps.Insert(i_rate + 1, "Currency.Symbol");

              // add resource organization
              AlfaStrArray oProps = new AlfaStrArray(vx.GetClassShowProps("OrgaUnit"), ',');
              oProps.AddPrefix("OrgaUnit.");
              mProps.Add(oProps);

              // compose sql instance
              AlfaSql sql = new AlfaSql("SkillRequest", mProps.ToCommaString(), mProps.ToCommaString());
              // Like the Gantt query, but it also left-joins Currency so requests without a
              // currency still appear.
              sql.Join = "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR\r\nLEFTJOIN OrgaUnit ON SkillRequest.Organization = OrgaUnit.REFSTR\r\nLEFTJOIN Person ON SkillRequest.Person = Person.REFSTR\r\nLEFTJOIN Currency ON Currency.REFSTR = SkillRequest.Currency";
              sql.Where = string.Format("SkillRequest.Requestor = '{0}'", projectRef);

              // query dataset
              AlfaDataSet ds = Cntx.GetDataSet(sql);
              ds.JoinColumns("Person.Name,Person.FirstName", "Person.Name", " ");

              // Create the dataset of the dialog
              ds.Info = new AlfaDataSetInfo();
              // The column count from the definition is fixed. The i_rate variable is reused below
              // as the column index.
              ds.Info.FixedColCount = vx.NumberOfFixedColumns;
              for (i_rate = 0; i_rate < ds.Columns.Count; i_rate++)
              {
                  string provName = "";
                  // Skill, person and organization names get fixed captions. Every other column is
                  // captioned from its class and property.
                  switch (ds.Columns[i_rate])
                  {
                      case "Skill.Name":
                          provName = Tr.TranslateMM("Skill Request");
                          break;

                      case "Person.Name":
                          provName = Tr.TranslateMM("Providing Person");
                          break;

                      case "OrgaUnit.Name":
                          provName = Tr.TranslateMM("Providing Organization");
                          break;

                      default:
                          // A column name such as "OrgaUnit.Code" is split into class and
                          // property. SkillRequest columns take only the property caption, and
                          // Currency takes only the class caption. Any other class takes the class
                          // caption followed by the property caption.
                          AlfaStrArray parts = new AlfaStrArray(ds.Columns[i_rate], '.');
                          AlfaClass cls = Cntx.FindClassByName(parts[0]);
                          AlfaProperty prop = cls.GetProperty(parts[1]);
                          if (cls.Name.Equals("SkillRequest"))
                          {
                              provName = Cntx.GetPropertyCaption(cls, prop, true);
                              break;
                          }

                          if (cls.Name == "Currency")
                          {
                              provName = Tr.TranslateMM(cls.Caption);
                          }

                          else
                          {
                              provName = Tr.TranslateMM(cls.Caption) + " " + Cntx.GetPropertyCaption(cls, prop, true);
                          }
                          break;
                  }
                  // Each caption is registered at its column index, so captions line up with
                  // ds.Columns.
                  ds.Info.CreateColInfo(provName, i_rate);
              }

              // assign dataset
              anObject.DataSet = ds;
          }
          catch (Exception e)
          {
              anObject.ErrorState.Set(e, AppError.Error);
          }
      }

      /// <summary>
      /// When a new instance is created
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
      public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
          try
          {
              if (anInfo.Name == "CreateSkillRequest")
              {
                  // The new request's Requestor is linked to the base object, matching the filter
                  // used in OnGetData.
                  Cntx.AddRelation(anInfo.Reference, "Requestor", anObject.BaseReference);
              }
          }
          catch (Exception e)
          {
              anObject.ErrorState.Set(e, AppError.Error);
          }
      }

      /// <summary>
      /// When the edit box will be opened
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
      public virtual void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
          try
          {
              if (anInfo.Name == "ShiftItem")
              {
                  // only for tasks
              }
          }
          catch (Exception e)
          {
              anObject.ErrorState.Set(e, AppError.Error);
          }
      }
  }

  //=================================================================================================

  /// <summary>
  /// Dialog for ITDomains management.
  /// This class support stereotype XXXAssociatedDomainsCockpit of class AssociatedDomains
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class OBJ_AssociatedDomains : ObjectRelationDataSet
  {
      /// <summary>
      /// Constructor
      /// </summary>
      public OBJ_AssociatedDomains()
      {
          bAllowClipboard = false;
      }

      /// <summary>
      /// Created on the first OnGetData and used by ValidateObjectDomain, so adding domains relies
      /// on data having been loaded first.
      /// </summary>
      DomainManager dm;

      /// <summary>
      /// Called when collection is refreshed
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnGetData")]
      public override void OnGetData(AlfaPresentationDataSet anObject)
      {
          try
          {
              if (dm == null)
              {
                  dm = new DomainManager(Cntx);
              }

              // reset current class and attributes
              this.ReadDefinition(anObject);

              // Associated Domain
              string props = this.vx.GetClassShowProps("Domain");

              // sorting properties
              string sortProps = this.vx.GetClassSortProps("Domain");
              // With no configured sort, domains are ordered by LevelIDNum and then by Name.
              if (sortProps == "")
              {
                  sortProps = "LevelIDNum,Name";
                }

              // Add validation columns
              AlfaStrArray validationCols = new AlfaStrArray("LevelIDNum");
              (props, sortProps, validationCols) = ReviseProperties(props, sortProps, validationCols);

              // create sql instance
              AlfaSql sql = new AlfaSql("Domain", props, sortProps);
              // A domain is listed when its AssociatedObjects contains the base reference's
              // string. A null base reference makes the compared value empty.
              sql.Where = "AssociatedObjects CONTAINS '" + anObject.BaseReference?.ToString() + "'";

              // query dataset 
              AlfaDataSet ds = Cntx.GetDataSet(sql);

              // customize columns
              this.vx.CreateDataSetInfo(ds, validationCols);

              // translate stereotype values
              CommonUtil.TranslateStereotype(Cntx, ds);

              // The fixed column count is set only when CreateDataSetInfo has produced an Info
              // object.
              if (ds.Info != null)
                  ds.Info.FixedColCount = this.vx.NumberOfFixedColumns;

              // assign dataset
              anObject.DataSet = ds;
          }
          catch (Exception e)
          {
              anObject.ErrorState.Set(e, AppError.Error);
          }
      }


      /// <summary>
      /// When an existing instance will be added
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
      public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
          try
          {
              // Each selected domain is validated and then linked. A rejection throws, so domains
              // earlier in the block have already been passed to AddRelation and later ones are
              // not reached.
              for (int i = 0; i < anInfo.RefBlock.Count; i++)
              {
                  //verifica si el dominio es válido
                  ValidateObjectDomain(anInfo.RefBlock[i], anObject.BaseReference);
                  // The link is stored on the domain's AssociatedObjects, which is the property
                  // the CONTAINS filter in OnGetData reads.
                  Cntx.AddRelation(anInfo.RefBlock[i], "AssociatedObjects", anObject.BaseReference);

              }


          }
          catch (Exception e)
          {
              anObject.ErrorState.Set(e, AppError.Error);
          }
      }

      /// <summary>
      /// When an instance will be detached
      /// </summary>
      [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
      public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
          try
          {
              // This removes the same relation that OnAddInstance adds, for the single detached
              // reference.
              Cntx.RemoveRelation(anInfo.Reference, "AssociatedObjects", anObject.BaseReference);
          }
          catch (Exception e)
          {
              anObject.ErrorState.Set(e, AppError.Error);
          }
      }

      /// <summary>
      /// Throws an AlfaSolutionException when dm rejects the domain for the object. OnAddInstance's
      /// catch records it on the presentation object.
      /// </summary>
      protected void ValidateObjectDomain(AlfaReference aDomainRef, AlfaReference aSemRef)
      {

          if (!dm.ValidateObjectDomain(aDomainRef, aSemRef))
          {
              throw new AlfaSolutionException(SolTr.Translate("The selected domain(s) is (are) not valid for this type of object."));
          }

      }

  }
  }
