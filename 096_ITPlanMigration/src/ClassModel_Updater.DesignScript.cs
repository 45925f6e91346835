/*
 * Runs a set of one-off migration steps against a model, each one a public method tagged as a
 * handler for OnExecuteDesignScript that takes the design helper. The steps rewrite the platform
 * configuration XML, swap class icons, fill vocabulary and auto-vocabulary columns, reset instance
 * translation flags, rename the business function "Capture Data" to "CaptureData" wherever it is
 * referenced, copy enum captions, move DataWorkbench default views and indicator relations, and
 * convert the custom logo. The methods share no fields: they act on Cntx.ModelSource or the helper
 * and persist their own results through SaveIntoDatabase, SaveMetaModel or native SQL. Nothing
 * here fixes the order in which they run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ZendeLin;

using AlfaPropertyArray=AlfaCore.AlfaPropertyArray;
using AlfaClassArray=AlfaCore.AlfaClassArray;
using AlfaExecutable=AlfaCore.AlfaExecutable;
using System.IO;
using System.Xml;
using MibeNor;
using System.Text.RegularExpressions;

namespace ITPlanMigration
{
public partial class ClassModel_Updater: AlfaCore.AlfaExecutable
{

////ISCRIPT_BEGIN

[AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
public void UpdatePlatformConfigurationXml (ZendeLin.AlfaMMDesignHelper aHelper )
{
QuanoLix.AlfaXmlObject aPlatformConfiguration=Cntx.ModelSource.ViewManager.GetXmlObjectDef("PlatformConfiguration");
if (aPlatformConfiguration==null)
    return;
// Only runs while the old attribute name is still in the text; after one run the name is gone, so
// a second run changes nothing.
if (aPlatformConfiguration.XmlDef.IndexOf("ShowPersonalSettingsMenu") > -1)
  {
  // The rename happens before parsing so that ReadXml picks up the old value under the new name
  // ShowUserSettingsMenu.
  aPlatformConfiguration.XmlDef = aPlatformConfiguration.XmlDef.Replace("ShowPersonalSettingsMenu", "ShowUserSettingsMenu");
  AlfaPlatformConfiguration alfaPlatformConfiguration = new AlfaPlatformConfiguration();
  try
    {
    // The XML text is written to a memory stream and rewound to position 0; without the rewind the
    // reader would start at the end of the stream and read nothing.
    MemoryStream tmpMemoryStream = new MemoryStream();
    StreamWriter tmpStreamWriter = new StreamWriter(tmpMemoryStream);
    tmpStreamWriter.Write(aPlatformConfiguration.XmlDef);
    tmpStreamWriter.Flush();
    tmpMemoryStream.Position = 0;
    XmlTextReader reader = new XmlTextReader(tmpMemoryStream);
    // Walks every node and hands the reader to ReadXml on the AlfaPlatformConfiguration element;
    // if parsing throws, the exception is swallowed and the object keeps whatever values its
    // constructor set.
    while (reader.Read())
      {
      switch (reader.NodeType)
        {
        case XmlNodeType.Element:
          if (reader.Name == "AlfaPlatformConfiguration")
            {
            alfaPlatformConfiguration.ReadXml(reader);
            }
          break;
        case XmlNodeType.EndElement:
          break;
        }
      }
    }
  catch (Exception ex)
    {

    }


  // Puts a new attribute before every occurrence of ShowUserSettingsMenu, copying the parsed value
  // in XML form. For example, ShowUserSettingsMenu="true" becomes ShowPersonalInfoMenu = "true",
  // then a line break and tab, then ShowUserSettingsMenu="true".
  aPlatformConfiguration.XmlDef = aPlatformConfiguration.XmlDef.Replace("ShowUserSettingsMenu", "ShowPersonalInfoMenu = \"" + XmlConvert.ToString(alfaPlatformConfiguration.ShowUserSettingsMenu) + "\"\r\n\tShowUserSettingsMenu" );
  // The object is marked as changed first and then saved on its own.
  Cntx.ModelSource.ViewManager.ChangeObject(aPlatformConfiguration);
  Cntx.ModelSource.ViewManager.SaveIntoDatabase(aPlatformConfiguration);
  }

}

[AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
public void UpdateIcons (ZendeLin.AlfaMMDesignHelper aHelper )
{
AlfaViewManager vm = Cntx.ModelSource.ViewManager;
AlfaIconManager aIconManager = Cntx.ModelSource.IconManager;
for (int i = 0;i < vm.ClassSettingsArray.Count; i++)
  {
  AlfaClassSettings aSetting = (vm.ClassSettingsArray[i] as AlfaClassSettings);
  // Only private class settings that already name a picture are considered.
  if ((aSetting.Accessibility == QuanoLix.AlfaAccessibility.Private) && (!String.IsNullOrWhiteSpace(aSetting.Picture)))
    {
    // If the picture is "Customer", the candidate is "Customer_Old"; the setting switches to it
    // only if the icon manager knows an icon by that name.
    String tmpPicName = aSetting.Picture + "_Old";
    if (aIconManager.GetIcon(tmpPicName) != null)
      {
      aSetting.Picture = tmpPicName;
      vm.ChangeObject(aSetting);
      }
    }
  }
// One save after the loop writes every setting changed in it.
vm.SaveIntoDatabase();
}

[AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
public void UpdateComputedColumns ( ZendeLin.AlfaMMDesignHelper aHelper )
{
AlfaModelSource ms = Cntx.ModelSource;
String aSql = "";
// Every row of the table is rewritten, since the statement has no WHERE clause. Oracle turns '_'
// into '%' and other drivers turn '[' into '%', after cutting the text and trimming trailing
// blanks. On SQL Server, start 0 with length 401 yields the first 400 characters.
if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaCore.AlfaDbDriverType.Oracle)
        {
        aSql = "UPDATE ALFA_INSTANCE_VOCABULARY SET COMPUTED_ORIGINAL = RTRIM(REPLACE(SUBSTR(ORIGINAL,0,401),'_','%')),COMPUTED_TRANSLATION = RTRIM(REPLACE(SUBSTR(TRANSLATION,0,401),'_','%'))  ";
        }
else
        {
        aSql = "UPDATE ALFA_INSTANCE_VOCABULARY SET COMPUTED_ORIGINAL = RTRIM(REPLACE(SUBSTRING(ORIGINAL,0,401),'[','%')),COMPUTED_TRANSLATION = RTRIM(REPLACE(SUBSTRING(TRANSLATION,0,401),'[','%')) ";
        }
ms.ExecuteNativeSqlDirect(aSql, true);
}

[AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
public void UpdateComputedColumnsSpecialChars ( ZendeLin.AlfaMMDesignHelper aHelper )
{
AlfaModelSource ms = Cntx.ModelSource;
String aSql = "";
// Applies only the character replacement to the computed columns that already exist, without
// cutting or trimming them again.
if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaCore.AlfaDbDriverType.Oracle)
        {
        aSql = "UPDATE ALFA_INSTANCE_VOCABULARY SET COMPUTED_ORIGINAL = REPLACE(COMPUTED_ORIGINAL,'_','%'),COMPUTED_TRANSLATION = REPLACE(COMPUTED_TRANSLATION,'_','%')  ";
        }
else
        {
        aSql = "UPDATE ALFA_INSTANCE_VOCABULARY SET COMPUTED_ORIGINAL = REPLACE(COMPUTED_ORIGINAL,'[','%'),COMPUTED_TRANSLATION = REPLACE(COMPUTED_TRANSLATION,'[','%')  ";
        }
ms.ExecuteNativeSqlDirect(aSql, true);
}

[AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
public void UpdateClassIdAlfaInstanceVocAuto ( ZendeLin.AlfaMMDesignHelper aHelper )
{
AlfaModelSource ms = Cntx.ModelSource;
String aSql = "";
// Fills A_CLASS_ID with the part of A_REF before the first '-' for rows that have none. On SQL
// Server, A_REF '12-345' gives CHARINDEX 3 and SUBSTRING(A_REF,0,3) = '12'.
if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaCore.AlfaDbDriverType.SqlServer)
        {
        aSql = "UPDATE ALFA_INSTANCE_VOC_AUTO SET A_CLASS_ID = SUBSTRING(A_REF,0,CHARINDEX ('-',A_REF)) WHERE A_CLASS_ID IS NULL";
        }
else
        {
        aSql = "UPDATE ALFA_INSTANCE_VOC_AUTO SET A_CLASS_ID = SUBSTR(A_REF,0,INSTR (A_REF,'-')) WHERE A_CLASS_ID IS NULL";
        }
// A failure here is swallowed, and the instance id phase below still runs.
try
        {
        ms.ExecuteNativeSqlDirect(aSql, true);
        }
catch (Exception Ex)
        {
        }

try
        {
        // Collects the distinct class names of rows whose class id matches a class but whose
        // instance id is still empty.
        String aSqlGetClasses = "SELECT DISTINCT C.CLASSNAME FROM ALFA_INSTANCE_VOC_AUTO A, ALFACLASS C  WHERE A.A_CLASS_ID = C.CLASSID AND A_INSTANCE_ID IS NULL ";
        AlfaStrArray aClassesNames = ms.GetDataSetSql(aSqlGetClasses).GetColumnStrArray("CLASSNAME", false);
        for (int i = 0; i < aClassesNames.Count ; i ++ )
                {
                AlfaClass aClass = aHelper.MS.FindClassByName(aClassesNames[i]);
                // Only classes the model knows and that have a global ID property get an update.
                if ((aClass != null) && (aClass.GlobalProperties.Contains("ID")))
                        {
                        // The correlated update takes the ID of the row in the class table whose
                        // REFSTR equals A_REF; the EXISTS clause limits the update to rows that
                        // have such a match. Any exception ends the loop, so the remaining classes
                        // are skipped.
                        aSql = " UPDATE ALFA_INSTANCE_VOC_AUTO SET A_INSTANCE_ID = (SELECT ID FROM " + aClass.DBTableName + " WHERE REFSTR = ALFA_INSTANCE_VOC_AUTO.A_REF)  WHERE EXISTS (SELECT ID FROM " + aClass.DBTableName + " WHERE REFSTR = ALFA_INSTANCE_VOC_AUTO.A_REF) AND A_INSTANCE_ID IS NULL ";
                        ms.ExecuteNativeSqlDirect(aSql, true);
                        }
                }
        }
catch (Exception Ex)
        {
        }
}

[AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
public void UpdateEnableInstanceTranslation (ZendeLin.AlfaMMDesignHelper aHelper )
{
// Classes that are private or already have translation off are set to false and marked as changed.
// Classes already off count too, so any such class sets ClassChanged and triggers the save.
for (int i =0; i < aHelper.MS.Classes.Count; i = i + 1)
  {
  AlfaClass aClass = (aHelper.MS.Classes[i] as AlfaClass);
  if (aClass.IsPrivate || !aClass.EnableInstanceTranslation)
    {
    aClass.EnableInstanceTranslation = false;
    aClass.Changed = true;
    aHelper.MMManager.ClassChanged = true;
    }
  }
// The meta model is saved only when the flag is set.
if (aHelper.MMManager.ClassChanged)
  {
  aHelper.MMManager.SaveIntoDatabase();
  }
}

[AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
public void UpdateBusinessFunctionCaptureData (ZendeLin.AlfaMMDesignHelper aHelper )
{
// Returns quietly unless the context, model source and view manager are all present.
if (Cntx?.ModelSource?.ViewManager == null)
        {
        return;
        }

// Any error outside the inner cockpit block is logged and rethrown, so none of the three saves at
// the end run.
try
  {
  // update of BusinessFunctions referring to "Capture Data"
  if (Cntx.ModelSource.ViewManager.BusinessFunctions != null)
        {
  for (int i = 0; i < Cntx.ModelSource.ViewManager.BusinessFunctions.Count; i = i + 1)
    {
    AlfaBFunction aFunction = Cntx.ModelSource.ViewManager.BusinessFunctions[i] as AlfaBFunction;
    // The match is exact and case-sensitive; other spellings stay as they are.
    if (aFunction.Name == "Capture Data")
      {
      aFunction.Name = "CaptureData";
      aFunction.Changed = true;
      }
    }
        }

  // update of Cockpit-BusinessFunctions controls referring to "Capture Data"
  if (Cntx.ModelSource.ViewManager.ObjectViews != null)
    {
// Errors in the cockpit scan are logged without rethrowing, so start pages and profiles are still
// processed.
try
{
    for (int i = 0; i < Cntx.ModelSource.ViewManager.ObjectViews.Count; i = i + 1)
      {
      AlfaObjectViewDef aView = Cntx.ModelSource.ViewManager.ObjectViews[i] as AlfaObjectViewDef;
if (aView?.Cockpits != null)
{
      for (int j = 0; j < aView.Cockpits.Count; j = j + 1)
        {
        AlfaObjectCockpitDef aCockpit = aView.Cockpits[j] as AlfaObjectCockpitDef;
if ((aCockpit != null) && (aCockpit.ViewDef != null))
{
        var tmpControls = aCockpit.ViewDef.GetAllControls();
if (tmpControls != null)
{        
        for (int k = 0; k < tmpControls.Count; k = k + 1)
          {
// Writes the index of each control to the info log.
LogHelper.WriteInfo(LogSubjects.General, k.ToString());
          AlfaControlDef aControl = tmpControls[k] as AlfaControlDef;
          if (!String.IsNullOrEmpty(aControl?.Source) && (aControl.Source == "Capture Data"))
            {
            aControl.Source = "CaptureData";
            // The owning view is flagged as changed, since the cockpit and its controls are saved
            // through it.
            aView.Changed = true;
            }
          }
}
}
}
}
}
}
catch (Exception eBF)
{
LogHelper.WriteError(LogSubjects.General, eBF.Message, eBF, false);
}
    }

  // Update of StartPages referring to "Capture Data"
List<AlfaCore.GPProject> tmpAllStartpages = Cntx.ModelSource.GPManager?.GetProjectsForUsageScan();
// GetProjectsForUsageScan is reached through a null-conditional GPManager, so this guard also
// covers a missing manager.
if (tmpAllStartpages != null)
    {
foreach (AlfaCore.GPProject aProject in tmpAllStartpages)
{
  if (aProject?.AllTopics != null)
    {
  for (int j = 0; j < aProject.AllTopics.Count; j = j + 1)
    {
    AlfaCore.GPTopic aTopic = aProject.AllTopics[j];
    if (aTopic?.Links != null)
      {
    for (int k = 0; k < aTopic.Links.Count; k = k + 1)
      {
      AlfaCore.GPAppLink aAppLink = aTopic.Links[k] as AlfaCore.GPAppLink;
      // Only application links of type BusinessFunction are renamed; the owning project is flagged
      // as changed.
      if ((aAppLink != null) && (aAppLink.AppLinkType == QuanoLix.GPAppLinkType.BusinessFunction))
        {
        if (aAppLink.BusinessFunction == ("Capture Data"))
          {
          aAppLink.BusinessFunction = ("CaptureData");
          aProject.Changed = true;
          }
        }
      }
      }
    }
    }
  // Start pages are scanned to two levels: top menu items and their direct sub-items. Deeper items
  // are not visited.
  if (aProject?.StartPages != null)
    {
    foreach (AlfaCore.GPStartPage aStartPage in aProject.StartPages)
      {
      for (int j = 0; j < aStartPage.TopMenu.Items.Count; j = j + 1)
        {
        if (aStartPage.TopMenu.Items[j].AppLinkType == QuanoLix.GPAppLinkType.BusinessFunction)
            {
            if ((!String.IsNullOrEmpty(aStartPage.TopMenu.Items[j].BusinessFunction)) && (aStartPage.TopMenu.Items[j].BusinessFunction == ("Capture Data")))
                {
                aStartPage.TopMenu.Items[j].BusinessFunction = ("CaptureData");
                aProject.Changed = true;
                }
            }
          for (int k = 0; k < aStartPage.TopMenu.Items[j].Items.Count; k = k + 1)
            {
            if (aStartPage.TopMenu.Items[j].Items[k].AppLinkType == QuanoLix.GPAppLinkType.BusinessFunction)
                {
                if ((!String.IsNullOrEmpty(aStartPage.TopMenu.Items[j].Items[k].BusinessFunction)) && (aStartPage.TopMenu.Items[j].Items[k].BusinessFunction == ("Capture Data")))
                    {
                    aStartPage.TopMenu.Items[j].Items[k].BusinessFunction = ("CaptureData");
                    aProject.Changed = true;
                    }
                }
            }
          }
        }
    }

    // Start views get the same two-level scan, with a null check on each item's sub-item array.
    if (aProject != null)
    {
      foreach (AlfaCore.GPStartView aStartPage in aProject.StartViews)
        {
        for (int i = 0; i < aStartPage.TopMenu.Items.Count; i = i + 1)
            {
            if (aStartPage.TopMenu.Items[i].AppLinkType == QuanoLix.GPAppLinkType.BusinessFunction)
                {
                if ((!String.IsNullOrEmpty(aStartPage.TopMenu.Items[i].BusinessFunction)) && (aStartPage.TopMenu.Items[i].BusinessFunction == ("Capture Data")))
                    {
                    aStartPage.TopMenu.Items[i].BusinessFunction = ("CaptureData");
                    aProject.Changed = true;
                    }
                }
            AlfaCore.GPTopMenuItemArray tmpSubItems = aStartPage.TopMenu.Items[i].Items;
            if (tmpSubItems != null)
              {
              for (int k = 0; k < tmpSubItems.Count; k = k + 1)
                  {
                  if (tmpSubItems[k].AppLinkType == QuanoLix.GPAppLinkType.BusinessFunction)
                      {
                      if ((!String.IsNullOrEmpty(tmpSubItems[k].BusinessFunction)) && (tmpSubItems[k].BusinessFunction == ("Capture Data")))
                          {
                          tmpSubItems[k].BusinessFunction = ("CaptureData");
                          aProject.Changed = true;
                          }
                      }
                  }
              }
            }
      }
    }
}
    }

    // Update Profile-MenuItems
    for (int i = 0; i < Cntx.ModelSource.UserManager.Profiles.Count; i = i + 1)
      {
      AlfaCore.AlfaUserProfile aProfile = Cntx.ModelSource.UserManager.Profiles[i] as AlfaCore.AlfaUserProfile;
      // Profile menus are trees, so the items are flattened into one list before the Target values
      // are compared.
      AlfaCore.ProfileMenuItemArray allMenuItems = new ProfileMenuItemArray();
      for (int j = 0; j < aProfile.MenuItems.Count; j = j + 1)
        {
        allMenuItems.Add(aProfile.MenuItems[j]);
        }
      // Passes repeat until one adds nothing new. The loop reads Count each time, so children
      // added during a pass are also scanned in that pass. Contains keeps duplicates out and stops
      // endless passes on cycles. For example, A with child B, which has child C, gets B and C in
      // pass one; pass two adds nothing and ends.
      bool searchOn = allMenuItems.Count > 0;
      while (searchOn)
        {
        searchOn = false;
        for (int j = 0; j < allMenuItems.Count; j = j + 1)
          {
          AlfaCore.ProfileMenuItem aItem = allMenuItems[j];
          if (aItem.Items != null && aItem.Items.Count > 0)
            {
            for (int k = 0; k < aItem.Items.Count; k = k + 1)
              {
              if (!allMenuItems.Contains(aItem.Items[k]))
                {
                allMenuItems.Add(aItem.Items[k]);
                searchOn = true;
                }
              }
            }
          }
        }
      for (int j = 0; j < allMenuItems.Count; j = j + 1)
        {
        AlfaCore.ProfileMenuItem aItem = allMenuItems[j];
        if (aItem.Target == "Capture Data")
          {
          aItem.Target = "CaptureData";
          aProfile.Changed = true;
          }
        }
      }

    // The managers are saved only after every rename, in the order GP, user, view.
    Cntx.ModelSource.GPManager.SaveIntoDatabase();
    Cntx.ModelSource.UserManager.SaveIntoDatabase();
    Cntx.ModelSource.ViewManager.SaveIntoDatabase();
  }
catch (Exception Ex)
  {
  LogHelper.WriteError(LogSubjects.General, Ex.Message, Ex, true);
  throw;
  }
}

[AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
public void UpdateEnumCaptions(ZendeLin.AlfaMMDesignHelper aHelper)
{
// Without a resource meta model there is nothing to copy captions from.
if ((aHelper == null) || (aHelper.ResourceMetaModel == null))
  {
  return;
  }

  for (int i = 0; i < aHelper.MS.EnumManager.Enums.Count; i = i + 1)
    {
    AlfaEnum aEnum = aHelper.MS.EnumManager.Enums[i] as AlfaEnum;
    // Only blank captions are filled, from the enum with the same name in the resource model;
    // existing captions are kept.
    if (String.IsNullOrWhiteSpace(aEnum.Caption))
      {
      AlfaEnum aResEnum = aHelper.ResourceMetaModel.ModelSource.EnumManager.FindEnum(aEnum.Name);
      if ((aResEnum != null) && (!String.IsNullOrWhiteSpace(aResEnum.Caption)))
        {
        aEnum.Caption = aResEnum.Caption;
        aEnum.Changed = true;
        aHelper.MMManager.EnumChanged = true;
        }
      }
    }
  // SaveMetaModel runs only if at least one caption was copied.
  if (aHelper.MMManager.EnumChanged)
    {
    aHelper.SaveMetaModel();
    }
}

[AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
public void MigrateDWBDefaultViewsOwner ( ZendeLin.AlfaMMDesignHelper aHelper )
{
AlfaModelSource ms = Cntx.ModelSource;
// Does nothing unless the model has a class named ALFA_VIEW_CONFIG.
if (ms.Classes.Find(delegate(AlfaClass c){return c.Name == "ALFA_VIEW_CONFIG";}) == null)
    return;


// Deletes a shared, unnamed DataWorkbench default (USER_REF NULL) when a '0-0-0' default for the
// same view has a higher ALFA_INSTID.
String aSql = 
    "DELETE FROM ALFA_VIEW_CONFIG \r\n" +
    " WHERE VIEW_TYPE = 'DataWorkbench' \r\n" +
    " AND USER_REF IS NULL\r\n" +
    " AND CONFIG_NAME IS NULL\r\n" +
    " AND EXISTS (SELECT 1 \r\n" +
    "	 FROM ALFA_VIEW_CONFIG T\r\n" +
    "	 WHERE T.VIEW_TYPE = 'DataWorkbench' \r\n" +
    "	 AND T.USER_REF = '0-0-0'\r\n" +
    "	 AND T.VIEW_NAME = ALFA_VIEW_CONFIG.VIEW_NAME\r\n" +
    "	 AND T.CONFIG_NAME IS NULL \r\n" +
    "	 AND T.ALFA_INSTID > ALFA_VIEW_CONFIG.ALFA_INSTID\r\n" +
    "	 )";

// The delete has to run first: afterwards no shared row blocks the update below. For example,
// shared id 5 and '0-0-0' id 9 leave only row 9, now shared. Shared id 9 and '0-0-0' id 5 leave
// both rows as they were.
ms.ExecuteNativeSqlDirect(aSql, true);    

// Turns the remaining '0-0-0' defaults into shared ones by clearing USER_REF, unless a shared
// default already exists for the same view.
aSql = 
    "UPDATE ALFA_VIEW_CONFIG \r\n" +
    " SET USER_REF = NULL \r\n" +
    " WHERE USER_REF = '0-0-0'\r\n" +
    " AND VIEW_TYPE = 'DataWorkbench' \r\n" +
    " AND CONFIG_NAME IS NULL\r\n" +
    " AND NOT EXISTS (SELECT 1 \r\n" +
    "	 FROM ALFA_VIEW_CONFIG T\r\n" +
    "	 WHERE T.VIEW_TYPE = 'DataWorkbench' \r\n" +
    "	 AND T.USER_REF IS NULL\r\n" +
    "	 AND T.VIEW_NAME = ALFA_VIEW_CONFIG.VIEW_NAME\r\n" +
    "	 AND T.CONFIG_NAME IS NULL \r\n" +
    "	 )";
ms.ExecuteNativeSqlDirect(aSql, true);    
}

[AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
public void MigrateNotRegisteredEvaluationTypeIndicators ( ZendeLin.AlfaMMDesignHelper aHelper )
{
AlfaCore.AlfaModelSource ms = Cntx.ModelSource;

    // Finds indicators whose evaluation type has no RELATIONS row linking the type to the
    // indicator under the property 'Indicators'.
    String aSql = 
    "SELECT I.REFSTR, I.EVALUATIONTYPE \r\n" +
    " FROM INDICATORTYPE I \r\n" +
    " WHERE EVALUATIONTYPE IS NOT NULL\r\n" +
    " AND NOT EXISTS (SELECT 1 FROM RELATIONS WHERE FROMREF = I.EVALUATIONTYPE AND PROPERTY = 'Indicators' AND TOREF = I.REFSTR)";

    AlfaCore.AlfaDataSet tmpData = ms.GetDataSetSql(aSql);
    String aInsert = "";
    for (int i = 0; i < tmpData.Count; i = i + 1)
        {
        QuanoLix.AlfaReference r = tmpData.GetReference(i, "REFSTR");
        QuanoLix.AlfaReference e = tmpData.GetReference(i, "EVALUATIONTYPE");
        // Adds one INSERT per missing link, with single quotes doubled inside each reference
        // string.
        aInsert +=
            $"INSERT INTO RELATIONS (FROMREF,PROPERTY,TOREF,INTEGRITYP) \r\n" +
            $" VALUES ('{e.ToString().Replace("'", "''")}','Indicators','{r.ToString().Replace("'", "''")}',0) \r\n";
        }
    // An empty result builds no SQL, so nothing is executed. Otherwise all inserts go to the
    // database in one BEGIN ... END block.
    if (!String.IsNullOrEmpty(aInsert))
        {
        String aSqlChildOwn =
            "BEGIN \r\n" +
            aInsert +
            " END\r\n";
        ms.ExecuteNativeSqlDirect(aSqlChildOwn, true);
        }
}

[AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
public void UpdateCustomLogo (ZendeLin.AlfaMMDesignHelper aHelper )
{
// Only the first row of the option data set is used.
AlfaSql aSql = new AlfaSql("ALFA_OPTIONS", "NAME", "");
AlfaDataSet dataSet = Cntx.ModelSource.GetDataSet(aSql);
if (!AlfaDataSet.IsNullOrEmpty(dataSet))
	{
	// bCommit becomes true only after a logo was converted, so the finally block discards the
	// transaction when there is no logo or the conversion throws.
	Cntx.ModelSource.StartInMemoryTransaction(true);
	bool bCommit = false;
	try
	  {
	  AlfaInstance instance = Cntx.ModelSource.GetInstanceForUpdate(dataSet[0].Reference);
	  AlfaValue aValue = instance.GetValue("CUSTOM_LOGO");
	  if ((aValue != null) && aValue.Defined())
		{
		// Decodes the stored CUSTOM_LOGO bytes as an image and saves them again as a PNG with
		// transparency into a new buffer.
		using (Image img = Image.FromStream(new AlfaBuffer(((AlfaBufferValue)aValue).Datum)))
		  {
		  AlfaBuffer aBuffer = new AlfaBuffer();
		  QuanoLixImageUtils.SaveTransparentImage(img, aBuffer, ImageFormat.Png);
		  // The buffer is reset after writing and before its bytes are handed to the new picture
		  // value.
		  aBuffer.Reset();

		  AlfaPicValue aPic = new AlfaPicValue(new AlfaImage("CUSTOM_LOGO_PIC.PNG", aBuffer.GetBuffer()));
		  instance.PutValue("CUSTOM_LOGO_PIC", aPic);
		  }
		// Clears the old value, so after commit the logo lives only in CUSTOM_LOGO_PIC. A second
		// run finds the old value undefined and commits nothing.
		aValue.Clear();
		bCommit = true;
		}
	  }
	finally
  	  {
	  Cntx.ModelSource.EndInMemoryTransaction(bCommit);
  	  }
	}
}
///ISCRIPT_END

}
}
