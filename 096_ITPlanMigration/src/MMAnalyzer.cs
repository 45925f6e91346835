/*
 * Runs design-time checks on a meta-model before and after a migration and collects the findings
 * for the design manager's tracer. Most public methods are script entry points. Each one stores
 * the helper's model source, view manager and tracer in instance fields, builds a titled data set
 * of error rows and adds it to the tracer's update errors, writing begin and end entries when a
 * log writer exists. CheckBeforeMigration and CheckAfterMigration chain several of these checks.
 * The query check also reads the static DeletedProperties table, which only
 * CheckClassModel_forTestOnly or CreateDeletedPropertiesHashtable fill, so one of them must run
 * first for native SQL to be scanned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

using QuanoLix;
using AlfaCore;
using ZendeLin;

using ITPlanSolution;

namespace ITPlanMigration {
  /// <summary>
  /// Instances are registered as a script handler, and each method marked with the design-script
  /// attribute can be invoked on its own. For that reason most methods assign the shared fields
  /// themselves instead of relying on an earlier call.
  /// </summary>
  [AlfaClass("ScriptHandler")]
  public class MMAnalyzer : AlfaExecutable {

    /// <summary>
    /// Maps an AlfaClass to the AlfaPropertyArray of its properties that were not found in the
    /// compared model. It is static, so it is shared by every instance and survives between script
    /// calls. It stays null until CheckClassModel_forTestOnly or CreateDeletedPropertiesHashtable
    /// replaces it with a new table. CheckQueries skips the native SQL scan while it is null.
    /// </summary>
    public static Hashtable DeletedProperties = null;

    /// <summary>
    /// Model source of the current helper, overwritten by each entry method that uses it.
    /// </summary>
    AlfaModelSource ms;
    /// <summary>
    /// View manager of ms. It is set only by the entry methods that need it, so it can belong to an
    /// earlier call until one of them runs.
    /// </summary>
    AlfaViewManager vm;
    /// <summary>
    /// Tracer that receives the result data sets and log entries. RunCheck reports through this
    /// field, so it must be assigned before RunCheck is used.
    /// </summary>
    AlfaMMUpdateTracer tracer;

    /// <summary>
    /// Reports editable, non-read-only string Edit controls with no sub type and with look-ahead
    /// typing off. Report views are scanned first, then selector views. Reports or selectors
    /// without a view definition are skipped. Each hit is added as an MM error, keyed by
    /// "owner.control" and labelled with the captions.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CheckForNotEnabledLookAheadTyping(AlfaMMDesignHelper aHelper) {
      // This log text and errFld below are not passed through SolTr.Translate, unlike the other
      // checks in this class.
      aHelper.DesignManager.Tracer.WriteLogInfo("Check for Edit Fields not supporting Look-Ahead Typing");
      AlfaModelSource ams = aHelper.MS;
      AlfaCore.AlfaViewManager vm = ams.ViewManager;
      AlfaReportManager rm = ams.ReportManager;
      string errFld = "Use of Look-Ahead Typing is recommended for Fields of Type Edit";
      foreach (AlfaReport report in rm.Reports) {
        if (report.ViewDef == null) continue;
        foreach (AlfaControlDef control in report.ViewDef.GetAllControls()) {
          if (control.Type == "Edit" && control.ValueType == AlfaValueType.String && !control.EnableLookAheadTyping && !control.ReadOnly && String.IsNullOrEmpty(control.SubType)) {
            string cont = report.Name + "." + control.Name;
            string desc = "Report '" + report.Caption + "' Control '" + control.Caption + "'";
            aHelper.DesignManager.Tracer.UpdateErrors.AddMMError(errFld, "Report.Control", cont, desc);
          }
        }
      }
      // Selectors get the same test as reports. Only the container kind written with the error
      // ("Selector.Control") and the description prefix differ.
      foreach (AlfaSelectorDef selector in vm.Selectors) {
        if (selector.ViewDef == null) continue;
        foreach (AlfaControlDef control in selector.ViewDef.GetAllControls()) {
          if (control.Type == "Edit" && control.ValueType == AlfaValueType.String && !control.EnableLookAheadTyping && !control.ReadOnly && String.IsNullOrEmpty(control.SubType)) {
            string cont = selector.Name + "." + control.Name;
            string desc = "Selector '" + selector.Caption + "' Control '" + control.Caption + "'";
            aHelper.DesignManager.Tracer.UpdateErrors.AddMMError(errFld, "Selector.Control", cont, desc);
          }
        }
      }
    }


    /// <summary>
    /// Finds reports whose query text or XML definition contains the obsolete
    /// DynamicLinkAssignment_Edit instruction. A direct SQL LIKE search is run against the report
    /// table, and one report issue with a replacement hint is added per matching row.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CheckForReportIssues(AlfaMMDesignHelper aHelper) {
      aHelper.DesignManager.Tracer.WriteLogInfo(SolTr.Translate("Check for use of obsolete DynamicLinkAssignment_Edit data-set instruction"));
      AlfaModelSource ams = aHelper.MS;
      // The report NAME column is aliased to this value in the SQL, so the same string is later
      // used to read the column back from the data set.
      string warnFld = "name";
      string warnText = string.Format(SolTr.Translate("Use of obsolete instruction '{0}'."), "DynamicLinkAssignment_Edit");
      string hintText = string.Format(SolTr.Translate("Please use '{0}' instead and adjust parameters accordingly."), "DynamicLinkAssignment");
      string sqlText = "SELECT rep.REFSTR, rep.NAME as " + warnFld + System.Environment.NewLine +
      "FROM ALFA_REPORT rep" + System.Environment.NewLine +
      "WHERE rep.A_QUERY LIKE '%DynamicLinkAssignment_Edit%'" + System.Environment.NewLine +
      "OR rep.XMLDEF LIKE '%DynamicLinkAssignment_Edit%'";
      // Any failure of the query, such as a missing table or column on the current database, is
      // only written as an info entry. The check then produces no issues instead of stopping the
      // calling sequence.
      try {
        AlfaDataSet ds = ams.GetDataSetSql(sqlText);
        // An empty or null result means no report uses the instruction, and nothing is reported.
        if (!AlfaDataSet.IsNullOrEmpty(ds)) {
          for (int i = 0; i < ds.Count; i++) {
            string reportName = ds.GetString(i, warnFld);
            aHelper.DesignManager.Tracer.UpdateErrors.AddReportIssue(warnText, reportName, hintText);
          }
        }
      } catch (Exception exc) {
        aHelper.DesignManager.Tracer.WriteLogInfo(exc.Message);
      }
    }

    /// <summary>
    /// Runs the pre-migration checks. It first validates property technical names, then chooses the
    /// SQL standard, then checks custom help links. Example: on an Oracle database with one failing
    /// tech name, SqlStandard becomes Oracle and the exception is thrown, so the help link check
    /// does not run.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CheckBeforeMigration(AlfaMMDesignHelper aHelper) {
      ms = aHelper.MS;
      // True when at least one property tech name failed validation, because CheckPropertyTechName
      // returns true exactly when its error data set has rows.
      bool allPropTN = CheckPropertyTechName(aHelper);
      // On Oracle the standard is always set to Oracle, and any tech name error aborts with
      // TechNameNotSupportedForOracle. On other platforms the standard is switched to SqlServer
      // only when errors were found. Otherwise it is left unchanged.
      if (ms.DB.Platform == SqlStandards.Oracle) {
        ms.EnvOptions.SqlStandard = SqlStandards.Oracle;
        if (allPropTN) {
          throw new AlfaModelSourceException(AlfaError.TechNameNotSupportedForOracle);
        }
      } else {
        if (allPropTN) {
          ms.EnvOptions.SqlStandard = SqlStandards.SqlServer;
        }
      }
      //Check for Help Index .startswith "Custom" Check
      CheckReportStandardContextSensitiveHelpLink(aHelper);
    }

    /// <summary>
    /// Lists reports whose help index starts with the custom help prefix. The return value is true
    /// when at least one such report exists. Reports with a null or empty help index are ignored.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public Boolean CheckReportStandardContextSensitiveHelpLink(AlfaMMDesignHelper aHelper) {
      Boolean errorFound = false;

      ms = aHelper.MS;
      AlfaReportManager rm = ms.ReportManager;
      tracer = aHelper.DesignManager.Tracer;
      // Data set columns are internal names, while the col infos give the display headers. The
      // headers must be created with GetColIndex of the matching column so that each header lands
      // on the right column.
      AlfaDataSet ds = new AlfaDataSet();
      ds.AddColumn("Warning", AlfaValueType.String, true);
      ds.AddColumn("ReportName", AlfaValueType.String, true);
      ds.AddColumn("HelpIndex", AlfaValueType.String, true);
      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo("Warning", ds.GetColIndex("Warning"));
      ds.Info.CreateColInfo("Report Name", ds.GetColIndex("ReportName"));
      ds.Info.CreateColInfo("Standard Context-Sensitive Help Index", ds.GetColIndex("HelpIndex"));

      ds.Name = "CheckReportStandardContextSensitiveHelpLink";
      ds.Caption = "Report Help Index";

      if (tracer.LogWriter != null) {
        tracer.LogWriter.Write(AlfaLogEntryType.BEGIN, SolTr.Translate("Check Report Standard Context-Sensitive Help Link") + "...");
      }

      // An exception while walking the reports is logged as an error. The finally block still
      // closes the log section and publishes any rows collected so far.
      try {

        foreach (AlfaReport rep in rm.Reports) {
          if (!string.IsNullOrEmpty(rep.HelpIndex)) {
            if (rep.HelpIndex.StartsWith(AlfaHelpManager.CUSTOM_HELP_PREFIX)) {
              AlfaDataSetRow row = ds.AddEmptyRow();
              row.Values[ds.GetColIndex("Warning")].Set("Report defines Custom Standard Context-Sensitive Help Link.");
              row.Values[ds.GetColIndex("ReportName")].Set(rep.Name);
              row.Values[ds.GetColIndex("HelpIndex")].Set(rep.HelpIndex);
            }
          }
        }
      } catch (Exception aEx) {
        tracer.WriteLogError(aEx.Message + "\r\n" + aEx.StackTrace);
      } finally {
        if (tracer.LogWriter != null) {
          tracer.LogWriter.Write(AlfaLogEntryType.END, SolTr.Translate("Check Report Standard Context-Sensitive Help Link"));
        }

        // The data set is added to the tracer only when it has rows, so an error-free run leaves
        // no empty entry. The return value follows the same row count.
        if (ds.Count > 0) {
          tracer.UpdateErrors.Errors.Add(ds);
          errorFound = true;
        } else {
          errorFound = false;
        }

      }

      return errorFound;

    }



    /// <summary>
    /// Validates the technical names of all non-static properties that have a non-blank tech name,
    /// in classes that have a table. Calculated and stored properties are checked by different
    /// MMManager methods. Any exception from that check becomes an error row. It returns true when
    /// at least one row was written, not when all names are valid.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public Boolean CheckPropertyTechName(AlfaMMDesignHelper aHelper) {
      Boolean allPropTN = false;
      ms = aHelper.MS;
      vm = ms.ViewManager;
      tracer = aHelper.DesignManager.Tracer;
      AlfaDataSet ds = new AlfaDataSet();
      ds.AddColumn("Error", AlfaValueType.String, true);
      ds.AddColumn("Class", AlfaValueType.String, true);
      ds.AddColumn("Property", AlfaValueType.String, true);
      ds.AddColumn("TechName", AlfaValueType.String, true);
      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo("Error", ds.GetColIndex("Error"));
      ds.Info.CreateColInfo("Class", ds.GetColIndex("Class"));
      ds.Info.CreateColInfo("Property", ds.GetColIndex("Property"));
      ds.Info.CreateColInfo("Tech Name", ds.GetColIndex("TechName"));

      ds.Name = "CheckPropertyTechName";
      ds.Caption = "Check Property TechName";

      if (tracer.LogWriter != null) {
        tracer.LogWriter.Write(AlfaLogEntryType.BEGIN, SolTr.Translate("Check Property TechName") + "...");
      }

      try {
        foreach (AlfaClass aClass in ms.Classes) {
          if (aClass.HasTable) {
            foreach (AlfaProperty aProp in aClass.Properties) {
              if (!aProp.IsStatic) {//Check if the technical names are correct according to the Target Platform
                if (!string.IsNullOrWhiteSpace(aProp.TechName)) { //Check individual Property TechName correctness using the corresponding Methods
                  // The try is per property, so one invalid name records a row and the scan
                  // continues with the next property. The exception message is used as the error
                  // text.
                  try {
                    if (aProp.IsCalculated) {
                      aHelper.MMManager.CheckCalculatedPropertyTechName(aClass, aProp.Name, aProp.TechName);
                    } else {
                      aHelper.MMManager.CheckPropertyTechName(aClass, aProp.Name, aProp.TechName);
                    }
                  } catch (Exception ex) {
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Values[ds.GetColIndex("Error")].Set(ex.Message);
                    row.Values[ds.GetColIndex("Class")].Set(aClass.Name);
                    row.Values[ds.GetColIndex("Property")].Set(aProp.Name);
                    row.Values[ds.GetColIndex("TechName")].Set(aProp.TechName);
                  }
                }
              }

            }
          }
        }
      } catch (Exception aEx) {
        tracer.WriteLogError(aEx.Message + "\r\n" + aEx.StackTrace);
      } finally {
        if (tracer.LogWriter != null) {
          tracer.LogWriter.Write(AlfaLogEntryType.END, SolTr.Translate("Check Property TechName"));
        }

        if (ds.Count > 0) {
          tracer.UpdateErrors.Errors.Add(ds);
          allPropTN = true;
        } else {
          allPropTN = false;
        }

      }

      return allPropTN;

    }

    /// <summary>
    /// ms, vm and tracer are set here first. CheckObjectNames and ReportClassSettingsEditorType
    /// also assign the fields they read, so they work when called directly.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CheckAfterMigration(AlfaMMDesignHelper aHelper) {
      // The fields are reset here because each check is passed as a method group to RunCheck, and
      // RunCheck logs through the tracer field. Each check runs in its own RunCheck, so one
      // failing check is logged and the next one still runs. The outer empty catch only swallows
      // what escapes RunCheck itself.
      ms = aHelper.MS;
      vm = ms.ViewManager;
      tracer = aHelper.DesignManager.Tracer;
      try {
        RunCheck(CheckIndicatorComputationRules, aHelper);
        RunCheck(CheckQueries, aHelper);
        RunCheck(CheckObjectNames, aHelper);
        RunCheck(ReportClassSettingsEditorType, aHelper);
        RunCheck(CheckForReportIssues, aHelper);
        RunCheck(CheckUserProfilesViewScheme, aHelper);
        RunCheck(CheckValueManagerClasses, aHelper);
      } catch {
      }
    }

    /// <summary>
    /// Validates that every user profile names a view scheme and that the named scheme exists.
    /// Missing names and unknown schemes give differently worded rows. The data set is added to the
    /// tracer before scanning, so it appears even when empty.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CheckUserProfilesViewScheme(AlfaMMDesignHelper aHelper) {
      ms = aHelper.MS;
      tracer = aHelper.DesignManager.Tracer;
      AlfaDataSet ds = new AlfaDataSet();
      ds.AddColumn("Error", AlfaValueType.String, true);
      ds.AddColumn("UserProfile", AlfaValueType.String, true);
      ds.AddColumn("ViewScheme", AlfaValueType.String, true);
      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo("Error", ds.GetColIndex("Error"));
      ds.Info.CreateColInfo("User Profile", ds.GetColIndex("UserProfile"));
      ds.Info.CreateColInfo("View Scheme", ds.GetColIndex("ViewScheme"));

      ds.Name = "CheckUserProfilesViewScheme";
      ds.Caption = "User Profile Errors";

      tracer.UpdateErrors.Errors.Add(ds);

      if (tracer.LogWriter != null) {
        tracer.LogWriter.Write(AlfaLogEntryType.BEGIN, SolTr.Translate("Check User Profiles View Scheme") + "...");
      }

      try {
        Boolean errorsFound = false;
        for (int i = 0; i < ms.UserManager.Profiles.Count; i++) {
          if (string.IsNullOrEmpty(ms.UserManager.Profiles[i].ViewScheme)) {
            errorsFound = true;
            string errMsg = SolTr.Translate("The user profile does not reference any view scheme.");
            AlfaDataSetRow row = ds.AddEmptyRow();
            row.Values[ds.GetColIndex("Error")].Set(errMsg);
            row.Values[ds.GetColIndex("UserProfile")].Set(ms.UserManager.Profiles[i].Name);
          } else {
            // When the view manager has no view scheme collection, referenced schemes cannot be
            // looked up, so only the empty-name case is reported.
            if (ms.ViewManager.ViewSchemes != null) {
              if (ms.ViewManager.ViewSchemes.FindByName(ms.UserManager.Profiles[i].ViewScheme) == null) {
                errorsFound = true;
                string errMsg = SolTr.Translate("The view scheme defined for the user profile does not exist.");
                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Values[ds.GetColIndex("Error")].Set(errMsg);
                row.Values[ds.GetColIndex("UserProfile")].Set(ms.UserManager.Profiles[i].Name);
                row.Values[ds.GetColIndex("ViewScheme")].Set(ms.UserManager.Profiles[i].ViewScheme);
              }
            }
          }
        }
        // A single summary warning is logged once for all invalid profiles. Its own failure is
        // swallowed, so it cannot turn into the outer warning.
        if (errorsFound) {
          try {
            string errMsg = SolTr.Translate("User profiles with invalid view scheme have been found.");
            tracer.WriteLogWarning(errMsg);
          } catch (Exception) {
          }
        }
      } catch (Exception aEx) {
        tracer.WriteLogWarning("CheckUserProfilesViewScheme: " + aEx.Message + "\r\n" + aEx.StackTrace);
      } finally {
        if (tracer.LogWriter != null) {
          tracer.LogWriter.Write(AlfaLogEntryType.END, SolTr.Translate("Check User Profiles View Scheme"));
        }
      }
    }

    /// <summary>
    /// Walks every element of the value manager XML and checks the classes named in
    /// StereotypeDefinition elements. Each class is checked against the allowed list, either
    /// directly or through any of its parents. Errors are returned joined by CRLF, and an empty
    /// string means all are allowed or the document is null. If allowedClasses is null, every
    /// listed class is reported.
    /// </summary>
    string CheckValidValueManagerClasses(XDocument doc, QuanoLix.AlfaStrArray allowedClasses) {
      string errors = "";
      if (doc != null) {
        // The list starts with the root element only. Each pass appends the children of the
        // current element, so the index loop visits the whole tree breadth-first without
        // recursion. The loop bound is re-read each time, so appended elements are included.
        List<XElement> elements = doc.Elements().ToList();
        for (int i = 0; i < elements.Count; i++) {
          XElement element = elements[i];
          if (element.Name == "StereotypeDefinition") {
            string stereotypeName = "";
            if (element.Attribute("Stereotype") != null) {
              stereotypeName = element.Attribute("Stereotype").Value;
            }
            if (element.Attribute("MappingClasses") != null) {
              // MappingClasses is a comma-separated list. Entries may carry a suffix after a
              // colon, and only the part before the first colon is treated as the class name.
              // Example: "Server:Main,Client" checks "Server" and "Client".
              QuanoLix.AlfaStrArray classesToMap = new QuanoLix.AlfaStrArray(element.Attribute("MappingClasses").Value, ",");
              if (classesToMap != null) {
                for (int j = 0; j < classesToMap.Count; j++) {
                  string cName = classesToMap[j].Split(':')[0];
                  bool found = false;
                  if (allowedClasses != null) {
                    if (allowedClasses.Contains(cName)) {
                      found = true;
                    } else {
                      // When the name itself is not allowed, the class is looked up, and one
                      // allowed ancestor is enough to accept it. An unknown class name cannot be
                      // resolved and is reported.
                      AlfaClass pClass = Cntx.FindClassByName(cName);
                      if (pClass != null) {
                        AlfaClassArray parentClasses = new AlfaClassArray();
                        pClass.GetAllParents(parentClasses);
                        for (int k = 0; k < parentClasses.Count; k++) {
                          if (allowedClasses.Contains(parentClasses[k].Name)) {
                            found = true;
                            break;
                          }
                        }
                      }
                    }
                  }
                  if (!found) {
                    // The error message shows the full entry including any colon suffix, not just
                    // the class name that was tested.
                    string err = string.Format(SolTr.Translate("Value Manager Stereotype '{0}': Mapping Class '{1}' is not allowed."), 
                      stereotypeName, classesToMap[j]);
                    if (!string.IsNullOrEmpty(errors)) {
                      errors += "\r\n";
                    }
                    errors += err;
                  }
                }
              }
            }
            // CreateClasses entries get exactly the same resolution as MappingClasses. Only the
            // wording of the error differs.
            if (element.Attribute("CreateClasses") != null) {
              QuanoLix.AlfaStrArray classesToMap = new QuanoLix.AlfaStrArray(element.Attribute("CreateClasses").Value, ",");
              if (classesToMap != null) {
                for (int j = 0; j < classesToMap.Count; j++) {
                  string cName = classesToMap[j].Split(':')[0];
                  bool found = false;
                  if (allowedClasses != null) {
                    if (allowedClasses.Contains(cName)) {
                      found = true;
                    } else {
                      AlfaClass pClass = Cntx.FindClassByName(cName);
                      if (pClass != null) {
                        AlfaClassArray parentClasses = new AlfaClassArray();
                        pClass.GetAllParents(parentClasses);
                        for (int k = 0; k < parentClasses.Count; k++) {
                          if (allowedClasses.Contains(parentClasses[k].Name)) {
                            found = true;
                            break;
                          }
                        }
                      }
                    }
                  }
                  if (!found) {
                    string err = string.Format(SolTr.Translate("Value Manager Stereotype '{0}': Create Class '{1}' is not allowed."), 
                      stereotypeName, classesToMap[j]);
                    if (!string.IsNullOrEmpty(errors)) {
                      errors += "\r\n";
                    }
                    errors += err;
                  }
                }
              }
            }
          }
          foreach (XElement childElem in element.Elements()) {
            elements.Add(childElem);
          }
        }
      }
      return errors;
    }

    /// <summary>
    /// Checks the classes used in value manager stereotype definitions against the classes of the
    /// VMND_ArchitectureElements presentation. Problems are written only as a log warning, not as a
    /// data set. Nothing is checked when the ValueManager definition or that presentation is
    /// missing, or when the XML contains no StereotypeDefinition text.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CheckValueManagerClasses(AlfaMMDesignHelper aHelper) {
      ms = aHelper.MS;
      tracer = aHelper.DesignManager.Tracer;

      if (tracer.LogWriter != null) {
        tracer.LogWriter.Write(AlfaLogEntryType.BEGIN, SolTr.Translate("Check Value Manager Classes") + "...");
      }

      try {
        AlfaXmlObject vmXml = ms.ViewManager.GetXmlObjectDef("ValueManager");
        if (vmXml != null) {
          XDocument doc = null;
          try {
            // The plain substring test avoids parsing XML that cannot contain any stereotype
            // definition.
            if (vmXml.XmlDef.Contains("StereotypeDefinition")) {
              doc = XDocument.Parse(vmXml.XmlDef);
              AlfaPresentationDef architElemPm = ms.ViewManager.Presentations.FindByName("VMND_ArchitectureElements");
              if (architElemPm != null && architElemPm.Items != null) {
                // The allowed list is the class name of every item in the presentation, including
                // duplicates.
                QuanoLix.AlfaStrArray allowedClasses = new QuanoLix.AlfaStrArray();
                for (int i = 0; i < architElemPm.Items.Count; i++) {
                  allowedClasses.Add(architElemPm.Items[i].ClassName);
                }
                string errors = CheckValidValueManagerClasses(doc, allowedClasses);
                if (!string.IsNullOrEmpty(errors)) {
                  string errMsg = SolTr.Translate("Invalid Items found in VMND_ArchitectureElements:") + "\r\n";
                  tracer.WriteLogWarning(errMsg + errors);
                }
              }
            }
          } catch (Exception exc) {
            tracer.WriteLogWarning("ValueManager XmlDef could not be parsed: " + exc.Message);
          }
        }
      } catch (Exception aEx) {
        tracer.WriteLogWarning("CheckValueManagerClasses: " + aEx.Message + "\r\n" + aEx.StackTrace);
      } finally {
        if (tracer.LogWriter != null) {
          tracer.LogWriter.Write(AlfaLogEntryType.END, SolTr.Translate("Check Value Manager Classes"));
        }
      }
    }

    /// <summary>
    /// Validates indicator type computation rules. For each rule with a base indicator type, the
    /// base class must exist in the model, and the base property must exist on that class when one
    /// is given. The data set is registered before scanning, so it is listed even when no rule is
    /// broken.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CheckIndicatorComputationRules(AlfaMMDesignHelper aHelper) {
      ms = aHelper.MS;
      vm = ms.ViewManager;
      tracer = aHelper.DesignManager.Tracer;
      AlfaDataSet ds = new AlfaDataSet();
      ds.AddColumn("Error", AlfaValueType.String, true);
      ds.AddColumn("IndicatorType", AlfaValueType.String, true);
      ds.AddColumn("Rule", AlfaValueType.String, true);
      ds.AddColumn("BaseClass", AlfaValueType.String, true);
      ds.AddColumn("BaseProperty", AlfaValueType.String, true);
      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo("Error", ds.GetColIndex("Error"));
      ds.Info.CreateColInfo("Indicator Type", ds.GetColIndex("IndicatorType"));
      ds.Info.CreateColInfo("Rule", ds.GetColIndex("Rule"));
      ds.Info.CreateColInfo("Base Class", ds.GetColIndex("BaseClass"));
      ds.Info.CreateColInfo("Base Property", ds.GetColIndex("BaseProperty"));

      ds.Name = "CheckIndicatorComputationRules";
      ds.Caption = "Indicators Computation Rules";

      tracer.UpdateErrors.Errors.Add(ds);

      if (tracer.LogWriter != null) {
        tracer.LogWriter.Write(AlfaLogEntryType.BEGIN, SolTr.Translate("Check Indicator Computation rules: Classes Properties") + "...");
      }

      try {
        // Labels for indicator types come from CreateIndicatorHash and are keyed by reference. A
        // reference without an entry gets the "Unknown Indicator Type" text built from the rule
        // row's own reference.
        Hashtable indicators = CreateIndicatorHash();
        AlfaSql sql = new AlfaCore.AlfaSql("IndicatorTypeComputationRule", "Name,BaseClass,BaseProperty,BaseIndicatorType", "Name");
        AlfaDataSet d = Cntx.GetDataSet(sql);
        for (int i = 0; i < d.Count; i++) {
          AlfaReference r = d.GetReference(i, "BaseIndicatorType");
          // Rules with an empty base indicator type are skipped entirely, as are rules with an
          // empty base class.
          if (!r.IsEmpty) {
            string strIndicatorType = "Unknown Indicator Type for " + d[i].Reference.ToString();
            if (indicators[r] != null) {
              strIndicatorType = (string)indicators[r];
            }
            string ruleName = d.GetString(i, "Name");
            string className = d.GetString(i, "BaseClass");
            string propName = d.GetString(i, "BaseProperty");

            if (className != "") {
              AlfaCore.AlfaClass aClass = ms.FindClassByName(className);
              if (aClass == null) {
                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Values[ds.GetColIndex("Error")].Set(SolTr.Translate("Class not found"));
                row.Values[ds.GetColIndex("IndicatorType")].Set(strIndicatorType);
                row.Values[ds.GetColIndex("Rule")].Set(ruleName);
                row.Values[ds.GetColIndex("BaseClass")].Set(className);
                row.Values[ds.GetColIndex("BaseProperty")].Set(propName);
              } else {
                // An empty property name is not an error. Only a non-empty name that GetProperty
                // cannot resolve on the found class is reported.
                if ((propName != "") && (aClass.GetProperty(propName) == null)) {
                  AlfaDataSetRow row = ds.AddEmptyRow();
                  row.Values[ds.GetColIndex("Error")].Set(SolTr.Translate("Property not found"));
                  row.Values[ds.GetColIndex("IndicatorType")].Set(strIndicatorType);
                  row.Values[ds.GetColIndex("Rule")].Set(ruleName);
                  row.Values[ds.GetColIndex("BaseClass")].Set(className);
                  row.Values[ds.GetColIndex("BaseProperty")].Set(propName);
                }
              }
            }
          }
        }
      } catch (Exception aEx) {
        tracer.WriteLogError(aEx.Message + "\r\n" + aEx.StackTrace);
      } finally {
        if (tracer.LogWriter != null) {
          tracer.LogWriter.Write(AlfaLogEntryType.END, SolTr.Translate("Check Indicator Computation rules: Classes Properties"));
        }
      }
    }

    /// <summary>
    /// Collects all queries with QueryInfoCheck and runs its checks. When DeletedProperties is set,
    /// it also scans native SQL for deleted tables, columns and relations. Groups are then written
    /// as a tree data set of their NATIVE_SQL_FOUND entries.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CheckQueries(AlfaMMDesignHelper aHelper) {
      ms = aHelper.MS;
      vm = ms.ViewManager;
      tracer = aHelper.DesignManager.Tracer;
      AlfaDataSet ds = new AlfaDataSet();
      // Tree mode lets WriteReport nest child query rows under their group rows through
      // CreateSubRow.
      ds.IsTree = true;
      ds.AddColumn("Error", AlfaValueType.String, true);
      ds.AddColumn("Caption", AlfaValueType.String, true);
      ds.AddColumn("Message", AlfaValueType.String, true);
      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo("Error", ds.GetColIndex("Error"));
      ds.Info.CreateColInfo("Caption", ds.GetColIndex("Caption"));
      ds.Info.CreateColInfo("Message", ds.GetColIndex("Message"));

      ds.Name = "CheckQueries";
      ds.Caption = "Queries";

      tracer.UpdateErrors.Errors.Add(ds);

      if (tracer.LogWriter != null) {
        tracer.LogWriter.Write(AlfaLogEntryType.BEGIN, SolTr.Translate("Check Queries") + "...");
      }

      try {
        QueryInfoCheck qic = new QueryInfoCheck();
        qic.FindAllQueries();
        qic.Check();

        // Native SQL scanning depends on a prior run of CreateDeletedPropertiesHashtable or
        // CheckClassModel_forTestOnly. Without one, no row can reach the NATIVE_SQL_FOUND state
        // here.
        if (DeletedProperties != null) {
          for (int i = 0; i < qic.Groups.Count; i++) {
            QueryInfoObject qi = qic.Groups[i];
            CheckNative(qi);
          }
        }

        ds.RemoveDuplications("Message");

        // Each group starts at level 0 with no parent row. WriteReport then recurses into nested
        // infos with a deeper indentation level.
        for (int i = 0; i < qic.Groups.Count; i++) {
          QueryInfoObject qi = qic.Groups[i];
          WriteReport(qi, ds, null, 0);
        }
      } catch (Exception aEx) {
        tracer.WriteLogError(aEx.Message + "\r\n" + aEx.StackTrace);
      } finally {
        if (tracer.LogWriter != null) {
          tracer.LogWriter.Write(AlfaLogEntryType.END, SolTr.Translate("Check Queries"));
        }
      }
    }

    /// <summary>
    /// Builds DeletedProperties by comparing a class model read from ClassModel60.xml, in a
    /// separate model source, with the current model. With writeToLogFile set, it logs removed
    /// classes and, per class, the names of removed own properties. Keys are the classes of the
    /// file model.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CheckClassModel_forTestOnly(AlfaMMDesignHelper aHelper) {
      tracer = aHelper.DesignManager.Tracer;
      DeletedProperties = new Hashtable();
      // The separate model source keeps the file model apart from the helper's live model. Lookups
      // by class name compare the two.
      AlfaModelSource oldMS = new AlfaModelSource(true);
      AlfaCore.AlfaMetaModel mm = new AlfaCore.AlfaMetaModel(oldMS);
      mm.ReadXml("ClassModel60.xml");


      AlfaModelSource newMS = aHelper.MS;
      bool check_properties_in_all_classes = false;
      bool check_properties_only_with_table = true;

      bool writeToLogFile = true;
      StringBuilder sb = new StringBuilder();

      //Check deleted classes
      if (writeToLogFile) {
        AlfaClassArray deletedClasses = new AlfaClassArray();
        for (int i = 0; i < oldMS.Classes.Count; i++) {
          AlfaClass oldClass = oldMS.Classes[i];
          AlfaClass newClass = newMS.FindClassByName(oldClass.Name);
          if (newClass == null) {
            deletedClasses.Add(oldClass);
          }
        }
        if (writeToLogFile) {
          if (deletedClasses.Count > 0) {
            sb.AppendLine(SolTr.Translate("Deleted classes:"));
            for (int i = 0; i < deletedClasses.Count; i++) {
              sb.AppendLine(deletedClasses[i].Name);
            }
            sb.AppendLine();
          }
        }
      }

      // Classes that no longer exist are left out of DeletedProperties, since their properties
      // have no class in the new model to compare against. With the flags as set, only
      // table-backed classes and their own Properties are compared.
      for (int i = 0; i < oldMS.Classes.Count; i++) {
        AlfaClass oldClass = oldMS.Classes[i];
        AlfaClass newClass = newMS.FindClassByName(oldClass.Name);
        if (newClass == null) continue;
        if (check_properties_only_with_table && (!oldClass.HasTable)) continue;

        AlfaPropertyArray deletedProperties = new AlfaPropertyArray();

        AlfaPropertyArray oldProps = null;
        if (check_properties_in_all_classes) {
          oldProps = oldClass.GlobalProperties;
        } else {
          oldProps = oldClass.Properties;
        }

        for (int k = 0; k < oldProps.Count; k++) {
          AlfaProperty oldProp = oldProps[k];
          AlfaProperty newProp = newClass.GetProperty(oldProp.Name);
          if (newProp == null) {
            deletedProperties.Add(oldProp);
          }
        }

        // Only classes with at least one removed property get an entry. Each old class object
        // appears once, so the Add cannot meet a duplicate key.
        if (deletedProperties.Count > 0) {
          DeletedProperties.Add(oldClass, deletedProperties);
          if (writeToLogFile) {
            sb.AppendLine(oldClass.Name);
            for (int j = 0; j < deletedProperties.Count; j++) {
              AlfaProperty aProp = deletedProperties[j];
              sb.AppendLine(string.Format("\t{0}", aProp.Name));
            }
          }
        }
      }

      if (writeToLogFile) {
        if (sb.Length > 0) {
          // The heading is inserted at the front only when something was found, so an unchanged
          // model logs nothing.
          sb.Insert(0, SolTr.Translate("Check deleted classes / properties\r\n"));
          tracer.WriteLogInfo(sb.ToString());
        }
      }

    }

    /// <summary>
    /// Compares the presentation model read from PM60.xml with the current view manager. For every
    /// container group that still exists, it logs the names of named definitions that are no longer
    /// present. Groups missing from the new model are skipped.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CheckPresentationModel(AlfaMMDesignHelper aHelper) {
      ms = aHelper.MS;
      AlfaViewManager newVm = ms.ViewManager;
      tracer = aHelper.DesignManager.Tracer;

      if (tracer.LogWriter != null) {
        tracer.LogWriter.Write(AlfaLogEntryType.BEGIN, "Check PM...");
      }

      try {
        AlfaViewManager oldVm = new AlfaViewManager(ms);
        oldVm.ReadXml("PM60.xml");

        AlfaNameObjectCollection oldAllContainers = oldVm.GetAllContainers();
        AlfaNameObjectCollection newAllContainers = newVm.GetAllContainers();

        // Group and name are combined into one key, so an object counts as present only if the
        // same name exists in the same group of the new model.
        Hashtable nameHashTable = CreateNameObjectHash(newAllContainers);

        int i = oldVm.EditViews.IndexOf(oldVm.EditViews.FindByName("PRJ_CostsEditor"));
        if (i == 0) {
          i++;
        }

        i = newVm.EditViews.IndexOf(newVm.EditViews.FindByName("PRJ_CostsEditor"));
        if (i == 0) {
          i++;
        }

        StringBuilder sb = new StringBuilder();

        for (int i1 = 0; i1 < oldAllContainers.Count; i1++) {
          AlfaObjectArray oldColEntry = (AlfaObjectArray)oldAllContainers[i1];
          string oldKeyName = oldAllContainers.GetKey(i1);
          // The group must exist in the new containers. Otherwise the whole old group is ignored
          // rather than listed as deleted.
          if (((AlfaObjectArray)newAllContainers[oldKeyName]) == null) continue;
          AlfaStrArray deletedNames = new AlfaStrArray();
          for (int j = 0; j < oldColEntry.Count; j++) {
            // Only entries that implement IDefAttributes have a name to compare. Other entries are
            // not counted.
            if ((oldColEntry[j] is IDefAttributes)) {
              IDefAttributes oldAttr = (IDefAttributes)oldColEntry[j];
              string hashKeyName = GetHashKeyName(oldKeyName, oldAttr.Name);
              if (nameHashTable[hashKeyName] == null) {
                deletedNames.Add(oldAttr.Name);
              }
            }
          }
          if (deletedNames.Count > 0) {
            sb.AppendLine(oldKeyName);
            for (int j = 0; j < deletedNames.Count; j++) {
              sb.AppendLine("\t" + deletedNames[j]);
            }
          }
        }

        if (sb.Length > 0) {
          sb.Insert(0, "\r\n");
          tracer.WriteLogInfo(sb.ToString());
        }

      } catch (Exception aEx) {
        tracer.WriteLogError(aEx.Message + "\r\n" + aEx.StackTrace);
      } finally {
        if (tracer.LogWriter != null) {
          tracer.LogWriter.Write(AlfaLogEntryType.END, "Check PM");
        }
      }
    }

    /// <summary>
    /// Indexes every named definition of all groups under its group-qualified key. When a group
    /// holds two definitions with the same name, the later one replaces the earlier in the table.
    /// </summary>
    public Hashtable CreateNameObjectHash(AlfaNameObjectCollection vmArrays) {
      Hashtable hashTable = new Hashtable();
      for (int i1 = 0; i1 < vmArrays.Count; i1++) {
        AlfaObjectArray colEntry = (AlfaObjectArray)vmArrays[i1];
        string keyName = vmArrays.GetKey(i1);
        for (int j = 0; j < colEntry.Count; j++) {
          if (colEntry[j] is IDefAttributes) {
            IDefAttributes namedObj = (IDefAttributes)colEntry[j];
            string hashKeyName = GetHashKeyName(keyName, namedObj.Name);
            hashTable[hashKeyName] = namedObj;
          }
        }
      }
      return hashTable;
    }

    /// <summary>
    /// Example: group "EditViews" and name "PRJ_CostsEditor" give the key
    /// "EditViews_PRJ_CostsEditor".
    /// </summary>
    private string GetHashKeyName(string aGroupName, string aName) {
      return aGroupName + "_" + aName;
    }

    /// <summary>
    /// Runs a single check and turns any exception into an error log entry, so that a sequence of
    /// checks continues. It uses the tracer field, which the caller must have set.
    /// </summary>
    private void RunCheck(Action<AlfaMMDesignHelper> aCheck, AlfaMMDesignHelper aHelper) {
      try {
        aCheck(aHelper);
      } catch (Exception aEx) {
        tracer.WriteLogError(aEx.Message + "\r\n" + aEx.StackTrace);
      }
    }

    /// <summary>
    /// Maps each indicator type reference to a label that combines its evaluation type name and its
    /// own name. Example: evaluation type "Risk" with indicator type "Cost" gives "ET:'Risk'
    /// IT:'Cost'". The inner join drops indicator types without an evaluation type.
    /// </summary>
    private Hashtable CreateIndicatorHash() {
      Hashtable indicators = new Hashtable();
      AlfaSql sql = new AlfaCore.AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
      sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
      AlfaDataSet d = Cntx.GetDataSet(sql);
      int otColIndex = d.GetColIndex("EvaluationType.Name");
      int oitColIndex = d.GetColIndex("IndicatorType.Name");
      for (int i = 0; i < d.Count; i++) {
        AlfaReference r = d[i].Reference;
        // The column indexes are resolved once before the loop and reused for each row.
        string otName = d[i].GetString(otColIndex, false);
        string oitName = d[i].GetString(oitColIndex, false);
        string indicatorType1 = "ET:'" + otName + "' IT:'" + oitName + "'";
        indicators[r] = indicatorType1;
      }
      return indicators;
    }

    /// <summary>
    /// Fills DeletedProperties by comparing the classes of the helper's model with the classes of
    /// the same name in its resource model. For table-backed classes, it records every global
    /// property that the resource class cannot resolve. Keys are the classes of the helper's model,
    /// and classes absent from the resource model are skipped.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CreateDeletedPropertiesHashtable(AlfaMMDesignHelper aHelper) {
      tracer = aHelper.DesignManager.Tracer;
      // A fresh table replaces any earlier content, so results from a previous run are not mixed
      // in.
      DeletedProperties = new Hashtable();
      AlfaModelSource newMS = aHelper.MS;
      AlfaModelSource oldMS = aHelper.ResourceMS;
      bool check_properties_in_all_classes = true;
      bool check_properties_only_with_table = true;
      bool writeToLogFile = false;
      StringBuilder sb = new StringBuilder();

      //Check deleted classes
      if (writeToLogFile) {
        AlfaClassArray deletedClasses = new AlfaClassArray();
        for (int i = 0; i < newMS.Classes.Count; i++) {
          AlfaClass oldClass = newMS.Classes[i];
          AlfaClass newClass = oldMS.FindClassByName(oldClass.Name);
          if (newClass == null) {
            deletedClasses.Add(oldClass);
          }
        }
        if (writeToLogFile) {
          if (deletedClasses.Count > 0) {
            sb.AppendLine(SolTr.Translate("Deleted classes:"));
            for (int i = 0; i < deletedClasses.Count; i++) {
              sb.AppendLine(deletedClasses[i].Name);
            }
            sb.AppendLine();
          }
        }
      }

      for (int i = 0; i < newMS.Classes.Count; i++) {
        AlfaClass oldClass = newMS.Classes[i];
        AlfaClass newClass = oldMS.FindClassByName(oldClass.Name);
        if (newClass == null) continue;
        if (check_properties_only_with_table && (!oldClass.HasTable)) continue;
        AlfaPropertyArray deletedProperties = new AlfaPropertyArray();
        AlfaPropertyArray oldProps = null;
        if (check_properties_in_all_classes) {
          oldProps = oldClass.GlobalProperties;
        } else {
          oldProps = oldClass.Properties;
        }

        // GlobalProperties is used here because check_properties_in_all_classes is true, whereas
        // the file-based variant compares only Properties.
        for (int k = 0; k < oldProps.Count; k++) {
          AlfaProperty oldProp = oldProps[k];
          AlfaProperty newProp = newClass.GetProperty(oldProp.Name);
          if (newProp == null) {
            deletedProperties.Add(oldProp);
          }
        }
        if (deletedProperties.Count > 0) {
          DeletedProperties.Add(oldClass, deletedProperties);
          if (writeToLogFile) {
            sb.AppendLine(oldClass.Name);
            for (int j = 0; j < deletedProperties.Count; j++) {
              AlfaProperty aProp = deletedProperties[j];
              sb.AppendLine(string.Format("\t{0}", aProp.Name));
            }
          }
        }
      }
      if (writeToLogFile) {
        if (sb.Length > 0) {
          sb.Insert(0, SolTr.Translate("Check deleted classes / properties\r\n"));
          tracer.WriteLogInfo(sb.ToString());
        }
      }
    }

    /// <summary>
    /// Applies the native SQL scan to a query tree. A group scans its own query if it has one, then
    /// every child in order. The group takes the first NATIVE_SQL_FOUND it meets, otherwise the
    /// last state seen. It keeps its previous state when the combined state is None.
    /// </summary>
    private void CheckNative(QueryInfo anInfo) {
      if (anInfo is QueryInfoObject) {
        QueryInfoObject qio = (QueryInfoObject)anInfo;
        QueryInfo.ErrorCodes state = QueryInfo.ErrorCodes.None;
        if (qio.Query != "") {
          CheckNativeSql(qio);
          state = qio.State;
        }

        for (int i = 0; i < qio.QueryInfos.Count; i++) {
          QueryInfo qi = qio.QueryInfos[i];
          CheckNative(qi);
          // Once NATIVE_SQL_FOUND is reached it stays. Example: children with states
          // NATIVE_SQL_FOUND then None leave the group at NATIVE_SQL_FOUND, while children with
          // None only give None and leave qio.State untouched.
          if (state != QueryInfo.ErrorCodes.NATIVE_SQL_FOUND) {
            state = qi.State;
          }
        }
        if (state != QueryInfo.ErrorCodes.None) {
          qio.State = state;
        }
      } else {
        CheckNativeSql(anInfo);
      }
    }

    /// <summary>
    /// Marks a query as possibly broken when its text names the table of a class in
    /// DeletedProperties together with a deleted column or relation. Only queries of unknown type
    /// with non-empty text are scanned. Matching is a plain substring test on the query text.
    /// </summary>
    private void CheckNativeSql(QueryInfo anInfo) {
      if (anInfo.Type != QueryInfo.QueryType.Unknown) return;
      if (anInfo.Query == "") return;
      AlfaStrArray columns = new AlfaStrArray();
      AlfaStrArray relations = new AlfaStrArray();
      IDictionaryEnumerator dictEnum = DeletedProperties.GetEnumerator();

      while (dictEnum.MoveNext()) {
        AlfaCore.AlfaClass aClass = (AlfaClass)dictEnum.Key;
        AlfaPropertyArray deletedProperties = (AlfaPropertyArray)dictEnum.Value;
        // The lists are cleared for each class, so each message describes one table. When several
        // classes match, the message of the class enumerated last remains.
        columns.Clear();
        relations.Clear();
        // Deleted properties are looked at only when the table name itself appears in the query.
        if (anInfo.Query.Contains(aClass.DBTableName)) {
          for (int i = 0; i < deletedProperties.Count; i++) {
            AlfaProperty prop = deletedProperties[i];
            // Reference properties are searched by property name. All other properties are
            // searched by their database column name as produced by the class.
            if (prop.Type == AlfaValueType.Reference) {
              string strRelationName = prop.Name;
              if (anInfo.Query.Contains(strRelationName)) {
                relations.Add(strRelationName);
              }
            } else {
              string columnName = aClass.DBFieldName(prop);
              if (anInfo.Query.Contains(columnName)) {
                columns.Add(columnName);
              }
            }
          }
        }

        if (columns.Count > 0 || relations.Count > 0) {
          string err = SolTr.Translate("Possible error:") + " " + SolTr.Translate("Found strings:") + " " + SolTr.Translate("Table:") + aClass.DBTableName;
          if (columns.Count > 0) {
            err += " Columns: " + columns.ToCommaString();
          }
          if (relations.Count > 0) {
            err += "Relations: " + relations.ToCommaString();
          }
          anInfo.ErrCode = QueryInfo.ErrorCodes.NATIVE_SQL_FOUND;
          anInfo.Message = err;

        }
      }
      // The state is derived from the error code after every scan, including scans where nothing
      // was found.
      anInfo.SetStateFromErrorCode();
    }

    /// <summary>
    /// Adds a row for a query info in the NATIVE_SQL_FOUND state, placed at top level or as a
    /// sub-row of its parent, then recurses into child infos one level deeper. Infos in any other
    /// state are skipped along with their children.
    /// </summary>
    private void WriteReport(QueryInfo anInfo, AlfaDataSet errorDS, AlfaDataSetRow parentRow, int aLevel) {
      if (anInfo.State != QueryInfo.ErrorCodes.NATIVE_SQL_FOUND) return;
      AlfaDataSetRow row = null;
      if (parentRow == null) {
        row = errorDS.AddEmptyRow();
      } else {
        row = parentRow.CreateSubRow();
      }
      row.Values[errorDS.GetColIndex("Caption")].Set(anInfo.Caption);
      if (anInfo.Type != QueryInfo.QueryType.Unknown) {
        row.Values[errorDS.GetColIndex("Error")].Set(anInfo.Type);
      }
      if (anInfo.Message != "") {
        string strMessage = anInfo.Message;
        StringBuilder sb = new StringBuilder();
        // Multi-line messages start on a new line, and every line is indented with aLevel plus one
        // tabs. Example: "a\nb" at level 0 becomes "\r\n\ta\n\tb", while a single-line message
        // becomes "\t " followed by the text.
        if (strMessage.Contains('\n')) {
          string[] array = strMessage.Split('\n');
          for (int i = 0; i < array.Length; i++) {
            if (i == 0) {
              sb.Append("\r\n");
            } else {
              sb.Append('\n');
            }
            sb.Append('\t', aLevel + 1);
            sb.Append(array[i]);
          }
        } else {
          sb.Append("\t " + strMessage);
        }

        row.Values[errorDS.GetColIndex("Message")].Set(sb.ToString());
      }

      if (anInfo is QueryInfoObject) {
        QueryInfoObject qio = (QueryInfoObject)anInfo;
        for (int i = 0; i < qio.QueryInfos.Count; i++) {
          QueryInfo qi = qio.QueryInfos[i];
          WriteReport(qi, errorDS, row, aLevel + 1);
        }
      }
    }

    /// <summary>
    /// Reloads the user profiles from the database and validates each profile name with
    /// MMDesignUtils.CheckName. A name is reported when that call throws, with the exception
    /// message as the error. The data set is registered before the loop, so it is listed even when
    /// all names pass.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void CheckObjectNames(AlfaMMDesignHelper aHelper) {
      ms = aHelper.MS;
      tracer = aHelper.DesignManager.Tracer;
      aHelper.DesignManager.Tracer.WriteLogInfo(SolTr.Translate("Validating Meta-Model Object Names") + "...");
      AlfaDataSet ds = new AlfaDataSet();
      ds.AddColumn("Error", AlfaValueType.String, true);
      ds.AddColumn("Type", AlfaValueType.String, true);
      ds.AddColumn("Name", AlfaValueType.String, true);
      ds.AddColumn("Reference", AlfaValueType.String, true);
      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo("Object Type", ds.GetColIndex("Type"));
      ds.Info.CreateColInfo("Object Name", ds.GetColIndex("Name"));
      ds.Info.CreateColInfo("Reference", ds.GetColIndex("Reference"));
      ds.Info.CreateColInfo("Error", ds.GetColIndex("Error"));
      ds.Name = "CheckName";
      ds.Caption = "Meta-Model Object Names";
      tracer.UpdateErrors.Errors.Add(ds);
      // Profiles are read from the database first, so the check sees the stored profiles rather
      // than the ones already in memory.
      ms.UserManager.ReadFromDatabase();
      for (int i = 0; i < ms.UserManager.Profiles.Count; i++) {
        AlfaUserProfile profile = ms.UserManager.Profiles[i];
        try {
          MMDesignUtils.CheckName(profile.Name, false);
        } catch (Exception ex) {
          AlfaDataSetRow row = ds.AddEmptyRow();
          row.Values[ds.GetColIndex("Error")].Set(ex.Message);
          row.Values[ds.GetColIndex("Name")].Set(profile.Name);
          row.Values[ds.GetColIndex("Type")].Set("UserProfile");
          row.Values[ds.GetColIndex("Reference")].Set(profile.Reference);
        }
      }
    }

    /// <summary>
    /// Lists unlocked class settings whose default editor is an object view and which are
    /// referenced by at least one public view scheme. Object views whose profile is in the listed
    /// profile names are left out, while a missing object view still counts. The referencing scheme
    /// names are collected into one text column.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void ReportClassSettingsEditorType(AlfaMMDesignHelper aHelper) {
      ms = aHelper.MS;
      tracer = aHelper.DesignManager.Tracer;
      AlfaDataSet ds = new AlfaDataSet();
      ds.AddColumn("Name", AlfaValueType.String, true);
      ds.AddColumn("Class", AlfaValueType.String, true);
      ds.AddColumn("Stereotype", AlfaValueType.String, true);
      ds.AddColumn("Type", AlfaValueType.String, true);
      ds.AddColumn("ViewSchemes", AlfaValueType.String, true);
      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo("Class Settings", ds.GetColIndex("Name"));
      ds.Info.CreateColInfo("Class", ds.GetColIndex("Class"));
      ds.Info.CreateColInfo("Stereotype", ds.GetColIndex("Stereotype"));
      ds.Info.CreateColInfo("Default Editor Type", ds.GetColIndex("Type"));
      ds.Info.CreateColInfo("Referencing View Schemes", ds.GetColIndex("ViewSchemes"));
      AlfaStrArray profileBlackList = new AlfaStrArray();
      profileBlackList.Add("ASMT_Profile");
      profileBlackList.Add("Simple_No_Edit_Profile");
      profileBlackList.Add("Simple_Profile");
      profileBlackList.Add("SLNDOMP_Profile");
      profileBlackList.Add("SLNPRMD_Profile");
      profileBlackList.Add("StandardPreview");
      profileBlackList.Add("USER_No_Edit_Profile");
      for (int i = 0; i < ms.ViewManager.ClassSettingsArray.Count; i++) {
        AlfaClassSettings aSettings = ms.ViewManager.ClassSettingsArray[i];
        if (aSettings.Accessibility != AlfaAccessibility.Locked) {
          if (aSettings.DefaultEditorType == DefaultEditorType.ObjectView) {
            AlfaObjectViewDef aOvd = ms.ViewManager.GetObjectViewDef(aSettings.ObjectView);
            // A null object view definition passes this test, so settings that point to a view
            // that cannot be found are still reported.
            if (aOvd == null || !profileBlackList.Contains(aOvd.Profile)) {
              AlfaStrArray viewSchemes = new AlfaStrArray();
              for (int j = 0; j < ms.ViewManager.ViewSchemes.Count; j++) {
                AlfaViewScheme viewScheme = ms.ViewManager.ViewSchemes[j];
                if (viewScheme.IsPublic) {
                  // The search stops at the first class entry that names these settings, so each
                  // view scheme is listed at most once per settings object.
                  AlfaClassCstmArray classes = viewScheme.Classes.GetAsArray();
                  for (int k = 0; k < classes.Count; k++) {
                    if (classes[k].ClassSettings.Equals(aSettings.Name)) {
                      viewSchemes.Add(viewScheme.Name);
                      break;
                    }
                  }
                }
              }
              // Settings that no public view scheme references are not reported.
              if (viewSchemes.Count > 0) {
                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Values[ds.GetColIndex("Name")].Set(aSettings.Name);
                row.Values[ds.GetColIndex("Class")].Set(aSettings.ClassName);
                row.Values[ds.GetColIndex("Stereotype")].Set(aSettings.Stereotype);
                row.Values[ds.GetColIndex("Type")].Set(DefaultEditorType.ObjectView);
                row.Values[ds.GetColIndex("ViewSchemes")].Set(viewSchemes.ToText());
              }
            }
          }
        }
      }
      // This data set is named and added only after the loop completes. An exception during the
      // scan therefore leaves no entry for it, and the caller's RunCheck logs the exception.
      ds.Name = "CheckClassSettings";
      ds.Caption = SolTr.Translate("Class Settings Editor Type");
      tracer.UpdateErrors.Errors.Add(ds);
    }
  }
}
