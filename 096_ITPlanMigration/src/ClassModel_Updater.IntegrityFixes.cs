using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using AlfaCore;
using QuanoLix;
using ZendeLin;
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace ITPlanMigration {
  public partial class ClassModel_Updater : AlfaExecutable {

    /// <summary>
    /// AIP-5231 : Changes or Imports can create double object with the same name. This has been fixed in AlfaEntityExport version 5303
    /// With that update, all exports version 5.2.3 and beyond will not have those problems again, but in a user's model they could still be there, and would
    /// prevent any update that has objects with the same name in the same container. This script ckecks for that and changes all the duplicated names to
    /// make them unique. The duplicate checks are done in the following QuanoLix.AlfaObjectArray:
    ///   - MessageManager.Messages
    ///   - MessageManager.MessageFolder
    ///   - ValueSetManager.ValueSetCollection
    ///   - ViewManager.NameObjectCollection (contains UIControlArrayDef, ClassSettingArray, UIClassDefCollection, NamedCommand, GuiObjectArray, GuiPageArray, XmlNodeArray, AlfaGuiElementArrayDef,
    ///         MasterPageArray, XmlObjectArray, LogonDefArray, AlfaInheritanceArrayDef, AlfaRuntimeFlagCollection, ... )
    ///   - ReportCollector.Reports : AlfaReports can have the same name even when from class Publication, ADIF, or Report! This was missing until now
    ///   - ADIFSchemeCollector.ADIFSchemes
    ///   - PublicationManager.Publications
    /// But no check in this form, as the task does, are done in :
    ///   - includefilecollector.ClassModels
    ///   - includefilecollector.ProjectConfigclasses
    ///   - externalsourcemanager.ExternalSchemaNodes
    ///   - MultiCultureManager.cultures
    /// so we do not check there either so far
    /// </summary>
    /// <param name="aHelper"></param>
    [AlfaMethod( "ScriptHandler", "OnExecuteDesignScript" )]
    public void EnforceNameUniqueness( AlfaMMDesignHelper aHelper ) {
      AlfaModelSource ms = aHelper.DesignManager.ModelSource;
      AlfaViewManager vm = ms.ViewManager;
      bool changed = false;
      Hashtable hashTable = new Hashtable();

      // Check AlfaObjects stored in the AlfaView Manager
      AlfaNameObjectCollection objArr = vm.GetAllContainers();
      for ( int i=0; i<objArr.Count; i++ ) {
        AlfaObjectArray objColl = ( AlfaObjectArray ) objArr[i];

        // The lookup is cleared per container, so names only have to be unique within one
        // container. The same name in two different containers is left alone.
        hashTable.Clear();
        for ( int j=0; j<objColl.Count; j++ ) {
          AlfaObjectDef objDef = ( AlfaObjectDef ) objColl[j];
          // The first object with a given name keeps it. Only later objects with that name are
          // renamed.
          if ( hashTable.ContainsKey( objDef.Name ) ) {
            string oldName = objDef.Name;

            // The name is cut to 94 characters before the suffix is added, which keeps the renamed
            // name bounded. Shorter names are used whole.
            if ( objDef.Name.Length>94 )
              objDef.Name = objDef.Name.Substring( 0, 94 );

            // A new guid suffix makes the new name differ from every name already recorded for
            // this container.
            objDef.Name = objDef.Name + "_" + AlfaGuid.New();
            // The view manager must be told about each renamed object so the later save writes it.
            vm.ChangeObject( objDef );
            changed = true;
            string typeName = DefTypes.GetDefType( objDef );
            aHelper.DesignManager.Tracer.WriteLogInfo( typeName + "'" + oldName + "' has been renamed to " + objDef.Name );
          }
          // Both kept and renamed names are recorded. Hashtable.Add throws on a duplicate key, so
          // the guid suffix is what keeps this from failing on a renamed object.
          hashTable.Add( objDef.Name, objDef );
        }
      }
      // The view manager is written once, after all containers are processed, and only when a
      // rename happened.
      if ( changed ) vm.SaveIntoDatabase();

      // The reports are reloaded from the database so the check below sees the stored state.
      ms.ReportManager.ReadFromDatabase();

      // Check Reports
      changed = false;
      hashTable.Clear();
      for ( int i=0; i<ms.ReportManager.Reports.Count; i++ ) {
        AlfaReport report = ms.ReportManager.Reports[i];
        if ( hashTable.ContainsKey( report.Name ) ) {
          string oldName = report.Name;

          // Report, folder, publication and scheme names are cut to 31 characters before the
          // suffix.
          if ( report.Name.Length>31 )
            report.Name = report.Name.Substring( 0, 31 );

          report.Name = report.Name + "_" + AlfaGuid.New();
          // Without the Changed flag the renamed report would not be written by the save below.
          report.Changed = true;
          changed = true;
          aHelper.DesignManager.Tracer.WriteLogInfo( "Report '" + oldName + "' has been renamed to " + report.Name );
        }
        hashTable.Add( report.Name, report );
      }

      // check ReportFolders
      hashTable.Clear();
      for ( int i=0; i<ms.ReportManager.ReportFolders.Count; i++ ) {
        AlfaReportFolder folder = ms.ReportManager.ReportFolders[i];
        if ( hashTable.ContainsKey( folder.Name ) ) {
          string oldName = folder.Name;

          if ( folder.Name.Length>31 )
            folder.Name = folder.Name.Substring( 0, 31 );

          folder.Name = folder.Name + "_" + AlfaGuid.New();
          folder.Changed = true;
          changed = true;
          aHelper.DesignManager.Tracer.WriteLogInfo( "Report Folder '" + oldName + "' has been renamed to " + folder.Name );
        }
        hashTable.Add( folder.Name, folder );
      }

      // One flag covers both reports and folders, so a single save writes both kinds of rename.
      if ( changed ) ms.ReportManager.SaveIntoDatabase( false );

      ms.PublicationManager.ReadFromDatabase();

      // Check Publications
      changed = false;
      hashTable.Clear();
      for ( int i=0; i<ms.PublicationManager.Publications.Count; i++ ) {
        AlfaPublicationDef publication = ms.PublicationManager.Publications[i];
        if ( hashTable.ContainsKey( publication.Name ) ) {
          string oldName = publication.Name;

          if ( publication.Name.Length>31 )
            publication.Name = publication.Name.Substring( 0, 31 );

          publication.Name = publication.Name + "_" + AlfaGuid.New();
          publication.Changed = true;
          changed = true;
          aHelper.DesignManager.Tracer.WriteLogInfo( "Publication '" + oldName + "' has been renamed to " + publication.Name );
        }
        hashTable.Add( publication.Name, publication );
      }

      if ( changed ) ms.PublicationManager.SaveIntoDatabase( false );

      // The schemes are read into a local array. Renames here reach the database only through the
      // save call below.
      ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase( ms.Context );

      // Check ADIF Schemes
      changed = false;
      hashTable.Clear();
      for ( int i=0; i<schemes.Count; i++ ) {
        ADIF_Scheme scheme = schemes[i];
        if ( hashTable.ContainsKey( scheme.Name ) ) {
          string oldName = scheme.Name;

          if ( scheme.Name.Length>31 )
            scheme.Name = scheme.Name.Substring( 0, 31 );

          scheme.Name = scheme.Name + "_" + AlfaGuid.New();
          scheme.Changed = true;
          changed = true;
          aHelper.DesignManager.Tracer.WriteLogInfo( "ADIF Scheme '" + oldName + "' has been renamed to " + scheme.Name );
        }
        hashTable.Add( scheme.Name, scheme );
      }

      if ( changed ) ADIF_SchemeManager.SaveIntoDatabase( ms, schemes, true );
    }
    /// <summary>
    /// In some model all references are corrupt. The class <code>RELATIONS</code> is empty, but there are values in the columns, but there is no entry in the log tables of trigger
    /// <code>ins_upd_del_ALFA_RELATIONS</code>
    /// 
    /// </summary>
    /// <param name="aHelper"></param>
    [AlfaMethod( "ScriptHandler", "OnExecuteDesignScript" )]
    public void FixBackRelationProblem( AlfaMMDesignHelper aHelper ) {
      AlfaModelSource ms = this.Cntx.ModelSource;

      // PROJECTNODE tables are never repaired by this method.
      AlfaStrArray skipedTables = new AlfaStrArray( "PROJECTNODE", ',' );

      for ( int i=0; i<ms.Classes.Count; i++ ) {
        AlfaClass cls = ms.Classes[i];
        if ( !cls.HasTable || skipedTables.Contains( cls.Name ) ) continue;

        for ( int j=0; j<cls.GlobalProperties.Count; j++ ) {
          AlfaProperty prop = cls.GlobalProperties[j];
          // Only persistent, non-static reference properties that name a back reference and have
          // reference support are repaired.
          if ( string.IsNullOrEmpty( prop.BackReference ) || prop.IsStatic || !prop.IsPersistent || !prop.IsReference() || !prop.HasRefSupport ) continue;

          if ( prop.Type == AlfaValueType.Reference ) {
            string fieldName = cls.DBFieldName( prop );
            // Only rows whose reference column is filled are examined.
            string sqlCmd = string.Format( "SELECT REFSTR, {0} FROM {1} WHERE {0} IS NOT NULL", fieldName, cls.DBTableName );
            AlfaDataSet ds = ms.GetDataSetSql( sqlCmd );

            for ( int i1=0; i1<ds.Count; i1++ ) {
              AlfaReference fromRef = ds.GetReference( i1, "REFSTR" );
              AlfaReference toRef = ds.GetReference( i1, fieldName );

              AlfaClass classTo = ms.FindClassById( toRef.ClassId );
              // Targets whose class can no longer be found are skipped.
              if ( classTo==null ) continue;

              AlfaProperty propTo = classTo.GetProperty( prop.BackReference );
              if ( propTo==null || !propTo.IsReference() || !prop.HasRefSupport ) continue;

              string backFieldName = classTo.DBFieldName( propTo );
              if ( propTo.Type == AlfaValueType.Reference ) {
                // The target row is read by its own reference. If that row no longer exists,
                // nothing is written for it.
                sqlCmd = string.Format( "SELECT REFSTR, {0} FROM {1} WHERE REFSTR = '{2}'", backFieldName, classTo.DBTableName, SqlValue( toRef ) );
                AlfaDataSet tmpDs = ms.GetDataSetSql( sqlCmd );
                if ( !AlfaDataSet.IsNullOrEmpty( tmpDs ) ) {
                  AlfaReference fromRef1 = tmpDs.GetReference( 0, backFieldName );
                  // The back field is overwritten when it is empty or points at another object.
                  // When several sources point at the same target, the last one processed wins.
                  if ( fromRef1.IsEmpty || !fromRef1.Equals( fromRef ) ) {
                    sqlCmd = string.Format( "UPDATE {0} SET {1} = '{2}' WHERE REFSTR = '{3}'", classTo.DBTableName, backFieldName, SqlValue( fromRef ), SqlValue( toRef ) );
                    ms.ExecuteNativeSqlDirect( sqlCmd, true );
                  }
                }
              } else { // backprop is a backrelation
                // The back relation row is inserted only when it is missing, so running this
                // method again adds no duplicates.
                sqlCmd = string.Format( "SELECT FROMREF,TOREF FROM RELATIONS WHERE FROMREF = '{0}' AND TOREF = '{1}' AND PROPERTY = N'{2}'", SqlValue( toRef ), SqlValue( fromRef ), SqlValue( propTo.Name ) );
                if ( AlfaDataSet.IsNullOrEmpty( ms.GetDataSetSql( sqlCmd ) ) ) {
                  sqlCmd = string.Format( "INSERT INTO RELATIONS (FROMREF,PROPERTY,TOREF) VALUES( '{0}',N'{1}','{2}' )", SqlValue( toRef ), SqlValue( propTo.Name ), SqlValue( fromRef ) );
                  ms.ExecuteNativeSqlDirect( sqlCmd, true );
                }
              } // if backfield is backrelation
            }

          } else { // prop is backRelation
            // This relies on stored references starting with the class id followed by a hyphen.
            // That prefix selects the relation rows this class owns.
            string sqlCmd = string.Format( "SELECT FROMREF,TOREF FROM RELATIONS WHERE FROMREF LIKE '{0}-%' AND PROPERTY = N'{1}'", cls.Id, SqlValue( prop.Name ) );
            AlfaDataSet ds = ms.GetDataSetSql( sqlCmd );

            for ( int i1=0; i1<ds.Count; i1++ ) {
              // Here the relation row is the source, so the back side is repaired the same way as
              // for a plain reference column.
              AlfaReference fromRef = ds.GetReference( i1, "FROMREF" );
              AlfaReference toRef = ds.GetReference( i1, "TOREF" );

              AlfaClass classTo = ms.FindClassById( toRef.ClassId );
              if ( classTo==null ) continue;

              AlfaProperty propTo = classTo.GetProperty( prop.BackReference );
              if ( propTo==null || !propTo.IsReference() || !prop.HasRefSupport ) continue;

              string backFieldName = classTo.DBFieldName( propTo );
              if ( propTo.Type == AlfaValueType.Reference ) {
                sqlCmd = string.Format( "SELECT REFSTR, {0} FROM {1} WHERE REFSTR = '{2}'", backFieldName, classTo.DBTableName, SqlValue( toRef ) );
                AlfaDataSet tmpDs = ms.GetDataSetSql( sqlCmd );
                if ( !AlfaDataSet.IsNullOrEmpty( tmpDs ) ) {
                  AlfaReference fromRef1 = tmpDs.GetReference( 0, backFieldName );
                  if ( fromRef1.IsEmpty || !fromRef1.Equals( fromRef ) ) {
                    sqlCmd = string.Format( "UPDATE {0} SET {1} = '{2}' WHERE REFSTR = '{3}'", classTo.DBTableName, backFieldName, SqlValue( fromRef ), SqlValue( toRef ) );
                    ms.ExecuteNativeSqlDirect( sqlCmd, true );
                  }
                }
              } else { // backprop is a backrelation
                sqlCmd = string.Format( "SELECT FROMREF,TOREF FROM RELATIONS WHERE FROMREF = '{0}' AND TOREF = '{1}' AND PROPERTY = N'{2}'", SqlValue( toRef ), SqlValue( fromRef ), SqlValue( propTo.Name ) );
                if ( AlfaDataSet.IsNullOrEmpty( ms.GetDataSetSql( sqlCmd ) ) ) {
                  sqlCmd = string.Format( "INSERT INTO RELATIONS (FROMREF,PROPERTY,TOREF) VALUES( '{0}',N'{1}','{2}' )", SqlValue( toRef ), SqlValue( propTo.Name ), SqlValue( fromRef ) );
                  ms.ExecuteNativeSqlDirect( sqlCmd, true );
                }
              } // if backfield is backrelation
            }

          } // if prop is reference ...
        } // for j ...
      } // for i ...
    }

    /// <summary>
    /// Single quotes are doubled so the value can be placed inside a quoted SQL literal. Property
    /// names go into N'…' literals for Unicode.
    /// </summary>
    private static string SqlValue( object value ) {
      return Convert.ToString( value ).Replace( "'", "''" );
    }

    /// <summary>
    /// The check returns true when there is no database or the driver is not SQL Server. Otherwise
    /// the server version is compared component by component with 13.0.0.
    /// </summary>
    private bool IsValidDBVersion( AlfaModelSource ms ) {
      string minServerVersion = "13.0.0";

      if ( ms.DB==null )
        return true; // skip test if db is null

      // Only checked for SQL Server
      if ( ms.Alias.DatabaseDriver!=AlfaDbDriverType.SqlServer )
        return true;

      if ( ms.DB.Connection is SqlConnection ) {
        // The version parts are split on dots. Missing parts, or parts that fail to parse, stay 0.
        string[] arr = ( ( SqlConnection ) ms.DB.Connection ).ServerVersion.Split( '.' ), arr1 = minServerVersion.Split( '.' );
        int u = 0, v = 0, w = 0, u1 = 0, v1 = 0, w1 = 0;
        if ( arr1.Length>0 ) int.TryParse( arr1[0], out u );
        if ( arr1.Length>1 ) int.TryParse( arr1[1], out v );
        if ( arr1.Length>2 ) int.TryParse( arr1[2], out w );

        if ( arr.Length>0 ) int.TryParse( arr[0], out u1 );
        if ( arr.Length>1 ) int.TryParse( arr[1], out v1 );
        if ( arr.Length>2 ) int.TryParse( arr[2], out w1 );

        if ( u1<u ) return false;
        if ( v1<v ) return false;
        if ( w1<w ) return false;
      }

      return true;
    }

    [AlfaMethod( "ScriptHandler", "OnExecuteDesignScript" )]
    public void CheckVocabularyStringsSize( AlfaMMDesignHelper aHelper ) {
      AlfaModelSource ms = aHelper.DesignManager.ModelSource;
      StringBuilder outputString = new StringBuilder();

      // Vocabulary originals longer than 850 characters are reported.
      int stringSize = 850;

      string tableName = "ALFA_SYS_VOCABULARY";

      // AIP 16182 - nome da tabela de vocabulário tinha sido errado para versões anteriores à 3.4!
      // leva em consideração este erro
      if ( ms.FindClassByName( tableName )==null ) {
        tableName = "ALFA_SYSTEMVOCABULARY";
      }

      // LEN is the SQL Server function. Oracle needs LENGTH, so the query is replaced for that
      // driver below.
      string query = $"SELECT ORIGINAL, SOURCE, ACCESSIBILITY FROM {tableName} WHERE LEN(ORIGINAL) > {stringSize} ";
      if ( ms.Alias.DatabaseDriver==AlfaDbDriverType.Oracle ) {
        query = $"SELECT ORIGINAL, SOURCE, ACCESSIBILITY FROM {tableName} WHERE LENGTH(ORIGINAL) > {stringSize} ";
      }

      // This text is the error title for every entry reported by this method.
      string testError = string.Format(ITPlanSolution.SolTr.Translate( "Original longer than {0}" ), stringSize );

      var dSet = ms.GetDataSetSql( query );
      if ( dSet.Count>0 ) {
        outputString.AppendLine( string.Format( ITPlanSolution.SolTr.Translate( " {0} originals longer than {1} found in {2}." ), dSet.Count, stringSize, tableName ) );

        // If building one entry fails, the rest of that table's entries are dropped, but the
        // summary line above is already recorded.
        try {
          for ( int i = 0; i < dSet.Count; i++ ) {
            string src = dSet.GetString( i, "SOURCE" );
            string orig = dSet.GetString( i, "ORIGINAL" );
            string accessibilityString = dSet.GetString( i, "ACCESSIBILITY" );
            AlfaVocEntry entry = new AlfaVocEntry();
            entry.Original = orig;
            AlfaAccessibility acc = AlfaAccessibility.Private;
            Enum.TryParse<AlfaAccessibility>( accessibilityString, out acc );
            entry.Accessibility = acc;

            aHelper.DesignManager.Tracer.UpdateErrors.AddTrError( testError, src, entry );
          }

        } catch ( Exception ) {
          // just lost the message for tracebility, not so bad.
        }
      }

      AlfaStrArray vocTables = new AlfaStrArray();
      // lê tabelas de vocabulário
      tableName = "ALFA_VOCABULARIES";
      // Without an ALFA_VOCABULARIES class, the method falls back to one table per base culture.
      // Only tables that exist in the database are checked.
      if ( ms.FindClassByName( tableName )==null ) {
        for ( int i=0; i<ms.MultiCultureManager.MMCultures.Count; i++ ) {
          int cultureID = ms.MultiCultureManager.MMCultures[i].BaseCulture;
          tableName = "ALFA_VOCABULARY_" + cultureID.ToString();
          if ( ms.DB.IsTableInDatabase( tableName ) ) {
            vocTables.Add( tableName );
          }
        }
      } else {
        vocTables.Add( tableName );
      }

      for ( int i = 0; i < vocTables.Count; i++ ) {
        tableName = vocTables[i];
        // The per-culture tables also carry the translation columns, so those are copied into the
        // reported entry.
        query = $"SELECT ORIGINAL, SOURCE, TRANSLATION, CUSTOMER_TRANSLATION, ACCESSIBILITY FROM {tableName} WHERE LEN(ORIGINAL) > {stringSize} ";
        if ( ms.Alias.DatabaseDriver==AlfaDbDriverType.Oracle ) {
          query = $"SELECT ORIGINAL, SOURCE, TRANSLATION, CUSTOMER_TRANSLATION, ACCESSIBILITY FROM {tableName} WHERE LENGTH(ORIGINAL) > {stringSize} ";
        }

        dSet = ms.GetDataSetSql( query );
        if ( dSet.Count > 0 ) {
          outputString.AppendLine( string.Format( ITPlanSolution.SolTr.Translate( " {0} originals longer than {1} found in {2}." ), dSet.Count, stringSize, tableName ) );

          try {
            for ( int j = 0; j < dSet.Count; j++ ) {
              string src = dSet.GetString( j, "SOURCE" );
              string orig = dSet.GetString( j, "ORIGINAL" );
              string trans = dSet.GetString( j, "TRANSLATION" );
              string transCust = dSet.GetString( j, "CUSTOMER_TRANSLATION" );
              string accessibilityString = dSet.GetString( j, "ACCESSIBILITY" );
              AlfaVocEntry entry = new AlfaVocEntry();
              entry.Original = orig;
              entry.Translation = trans;
              entry.CustomerTranslation = transCust;
              AlfaAccessibility acc = AlfaAccessibility.Private;
              Enum.TryParse<AlfaAccessibility>( accessibilityString, out acc );
              entry.Accessibility = acc;

              aHelper.DesignManager.Tracer.UpdateErrors.AddTrError( testError, src, entry );
            }

          } catch ( Exception ) {
            // just lost the message for tracebility, not so bad.
          }
        }
      }


      string outputStringFull = outputString.ToString();
      // A warning is written only when at least one table had long entries.
      if ( !string.IsNullOrEmpty( outputStringFull ) ) {
        try {
          aHelper.DesignManager.Tracer.WriteLogWarning( outputStringFull );
        } catch ( Exception ) {
          // just lost the message for tracebility, not so bad.
        }
      }
    }


    /// <summary>
    /// In some model all references are corrupt. The class <code>RELATIONS</code> is empty, but there are values in the columns, but there is no entry in the sys log tables,
    /// but in the property log tables 
    /// 
    /// </summary>
    /// <param name="aHelper"></param>
    [AlfaMethod( "ScriptHandler", "OnExecuteDesignScript" )]
    public void FixNonRefSupportRelationProblem( AlfaMMDesignHelper aHelper ) {
      AlfaModelSource ms = this.Cntx.ModelSource;

      for ( int i=0; i<ms.Classes.Count; i++ ) {
        AlfaClass cls = ms.Classes[i];
        if ( !cls.HasTable ) continue;

        for ( int j=0; j<cls.GlobalProperties.Count; j++ ) {
          AlfaProperty prop = cls.GlobalProperties[j];
          if ( prop.IsStatic || !prop.IsPersistent || prop.Type != AlfaValueType.Reference || prop.HasRefSupport ) continue;

          // Every relation row of this class is deleted for non-reference-support relation
          // properties, whatever the target is.
          string sqlCmd = string.Format( "DELETE FROM RELATIONS WHERE FROMREF LIKE '{0}-%' AND PROPERTY = N'{1}'", cls.Id, SqlValue( prop.Name ) );
          ms.ExecuteNativeSqlDirect( sqlCmd, true );
        }
      }
    }

    /// <summary>
    /// This is a generic fix for synchronization problem done between 2.3.1c and 2.3.1d, where some automethods, virtual properties, and other property types were not synched.
    /// so we set all visible, non-public simple and text properties to searchable
    /// </summary>
    /// <param name="aHelper"></param>
    [AlfaMethod( "ScriptHandler", "OnExecuteDesignScript" )]
    public void SetProperiesToSearchable( AlfaMMDesignHelper aHelper ) {
      for ( int i = 0; i < this.Cntx.ModelSource.Classes.Count; i++ ) {
        AlfaClass cls = this.Cntx.ModelSource.Classes[i];
        for ( int j = 0; j < cls.Properties.Count; j++ ) {
          AlfaProperty prop = cls.Properties[j];
          // Public and hidden properties keep their current searchable setting.
          if ( prop.IsPublic || !prop.IsVisible ) continue;

          if ( prop.IsSimple() || prop.IsText() ) {
            prop.Searchable = true;
            // The class is marked changed so that SaveMetaModel writes it.
            aHelper.MMManager.SetClassChanged( cls );
          }
        }
      }
      // The meta model is saved once, after all classes are processed.
      aHelper.SaveMetaModel();
    }

    /// <summary>
    /// Note that this done between 2.3.1c and 2.3.1d
    /// </summary>
    /// <param name="aHelper"></param>
    [AlfaMethod( "ScriptHandler", "OnExecuteDesignScript" )]
    public void SetClassKeysToProtected( AlfaMMDesignHelper aHelper ) {
      for ( int i = 0; i < this.Cntx.ModelSource.Classes.Count; i++ ) {
        AlfaClass cls = this.Cntx.ModelSource.Classes[i];
        
        // Keys of private classes are left unchanged.
        if ( cls.IsPrivate ) continue;

        for ( int j=0; j<cls.Keys.Count; j++ ) {
          cls.Keys[j].Accessibility = AlfaAccessibility.Protected;
          aHelper.MMManager.SetClassChanged( cls );
        }
      }

      aHelper.SaveMetaModel();
    }

    /// <summary>
    /// check the ClassSettings in the Viewmanager, and removes settings with invalid class data
    /// </summary>
    /// <param name="aHelper"></param>
    [AlfaMethod( "ScriptHandler", "OnExecuteDesignScript" )]
    public void RemoveInvalidClassSettings( AlfaMMDesignHelper aHelper ) {
      AlfaModelSource ms = aHelper.DesignManager.ModelSource;
      AlfaViewManager vm = ms.ViewManager;

      bool changed = false;
      // The loop runs backwards because settings are removed from the array while it is walked.
      for ( int i = vm.ClassSettingsArray.Count - 1; i >= 0; i-- ) {
        AlfaClassSettings clsSetting = vm.ClassSettingsArray[i];
        AlfaClass cls = ms.FindClassByName( clsSetting.ClassName );
        if ( cls == null ) {
          // A setting is removed both from the array and from the view manager, so the save below
          // deletes it.
          vm.ClassSettingsArray.Remove( clsSetting );
          vm.RemoveObject( clsSetting );
          changed = true;

        } else if ( !string.IsNullOrWhiteSpace( clsSetting.Stereotype ) ) {
          AlfaStereotype stereo = cls.Stereotypes.Find( clsSetting.Stereotype );
          if ( stereo == null ) {
            vm.ClassSettingsArray.Remove( clsSetting );
            vm.RemoveObject( clsSetting );
            changed = true;
          }
        }
      }

      if ( changed ) {
        vm.SaveIntoDatabase();
      }
    }

    /// <summary>
    /// After version 4.1.1.0 all audit triggers were removed from the model. This code attempts to recreate all audit triggers from the classes that declared it
    /// </summary>
    /// <param name="aHelper"></param>
    [AlfaMethod( "ScriptHandler", "OnExecuteDesignScript" )]
    public void RebuildAuditTriggers( AlfaMMDesignHelper aHelper ) {
      AlfaModelSource ms = aHelper.DesignManager.ModelSource;
      // Each trigger is created for the data cultures of the model.
      AlfaIntArray aCultures = ms.MultiCultureManager.DataCultures;

      for ( int i = 0; i < ms.Classes.Count; i++ ) {
        AlfaClass cls = ms.Classes[i];
        // Only classes with a table that have auditing switched on get a trigger.
        if ( !cls.HasTable || !cls.Audit ) continue;

        ms.DB.AuditManager.CreateClassAuditTrigger( cls, aCultures );
      }
    }

    /// <summary>
    /// Due to changes in the Alfa.Entity.Import.exe and AlfaCore, it is necessary to  reimport the Xml resource with the external source definition
    /// </summary>
    /// <param name="aHelper"></param>
    [AlfaMethod( "ScriptHandler", "OnExecuteDesignScript" )]
    public void RescanExternalSourceDefinitions( AlfaMMDesignHelper aHelper ) {
      // Get the managers
      AlfaModelSource ms = aHelper.DesignManager.ModelSource;

      AlfaXmlObject alfaXml = ms.ViewManager.GetXmlObjectDef( "ExternalSourceConfiguration" );
      // if there is such an item in the model's ViewManager
      if ( alfaXml != null ) {
        // try to read it into the Manager
        if ( ms.ExternalSourceManager.ReadManagerDef() ) {
          // if it is valid, then write it back into the xml object
          alfaXml.XmlDef = XmlSerializableUtils.WriteXml( ms.ExternalSourceManager );
          // The Changed flag is what makes the view manager save write this object.
          alfaXml.Changed = true;
          // and save the object into the database
          ms.ViewManager.SaveIntoDatabase();
        }
      }
    }

    /// <summary>
    /// This can be run, it won't hurt the model
    /// </summary>
    /// <param name="aHelper"></param>
    [AlfaMethod( "ScriptHandler", "OnExecuteDesignScript" )]
    public void DeleteGarbageDeputies( AlfaMMDesignHelper aHelper ) {
      AlfaModelSource ms = this.Cntx.ModelSource;
      // Deputy rows missing either side are removed.
      string sqlCmd = "DELETE FROM DEPUTY WHERE DEPUTY IS NULL OR OBJECT IS NULL";

      ms.ExecuteNativeSqlDirect( sqlCmd, true );
    }

    /// <summary>
    /// Bug that created garbage entries in the CONTRACTDELIVERABLE table if the delete on cascade was not configured. since May/2001, but issue was fixed later than that
    /// This can be run, it won't hurt the model
    /// </summary>
    /// <param name="aHelper"></param>
    [AlfaMethod( "ScriptHandler", "OnExecuteDesignScript" )]
    public void DeleteGarbageConractDeliverables( AlfaMMDesignHelper aHelper ) {
      AlfaModelSource ms = this.Cntx.ModelSource;
      // Only rows with no contract are removed.
      string sqlCmd = "DELETE FROM CONTRACTDELIVERABLE WHERE CONTRACT IS NULL";

      ms.ExecuteNativeSqlDirect( sqlCmd, true );
    }

    /// <summary>
    /// After changing to the new infrastructure of the SOAP communication, the Aris communication has been changed
    /// too.That means, that if the name of an API server configuration changes, we can no longer map the nodes.
    /// To give the users a chance to update their model, we write all nodes of the configured APIservers into the
    /// database.This way, the users can update their server names first and then perform the node export
    /// </summary>
    /// <param name="aHelper"></param>
    [AlfaMethod( "ScriptHandler", "OnExecuteDesignScript" )]
    public void UpdateArisApiEnvironment( AlfaMMDesignHelper aHelper ) {
      AlfaModelSource ms = this.Cntx.ModelSource;
      // Models without the ARIS_DBConnection class have nothing to migrate.
      if ( ms.FindClassByName( "ARIS_DBConnection" ) == null )
        return;

      // Get the Xml Resource with the stored configurations
      AlfaXmlObject xml = this.Cntx.ModelSource.ViewManager.GetXmlObjectDef( "ArisApiConfig" );

      // If no config could be found...
      if ( xml == null || xml.XmlDef == "" )
        return;

      // Read the stored data into an APIConfig object
      ITPlanSolution.ArisApiConfig configObj = ITPlanSolution.ArisApiConfig.GetConfig( xml.XmlDef );

      // Without any stored connection there is nothing to migrate.
      if ( configObj.Connections.Count == 0 )
        return;

      AlfaSql instSql = new AlfaSql( "ARIS_DBConnection", "", "" );

      // If any ARIS_DBConnection row already exists, the migration is taken as done, so the method
      // only acts once.
      if ( !AlfaDataSet.IsNullOrEmpty( this.Cntx.GetDataSet( instSql ) ) )
        return;

      // Important: BEGIN_OVERWRITE_MODE
      this.Cntx.StartTransaction();
      // Setting success last means any exception inside the block ends the transaction without
      // success.
      bool success = false;

      try {
        // The config is serialized again and stored back into the xml resource in the ALFA_GUIDEF
        // class.
        string xmlDef = XmlSerializableUtils.WriteXml( configObj );
        xml.Changed = true;
        xml.XmlDef = xmlDef;

        AlfaClass cls = ms.FindClassByName( "ALFA_GUIDEF" );

        this.Cntx.ModelSource.ViewManager.SaveInstance( cls, xml, xml.Name, "XmlObject" );

        // add the old Connection Data to the new Database structure
        ITPlanSolution.ArisApiConnection conn = configObj.Connections[0];


        // The new instance's reference is written into the linked tables below.
        AlfaInstance token = this.Cntx.CreateInstance( "ARIS_DBConnection" );

        token.PutValue( "Name", conn.Name );
        // Name and Connection both start out with the connection name.
        token.PutValue( "Connection", conn.Name );

        // Values that start with "$" are not copied, so those fields stay empty on the new row.
        if ( !conn.Auth_Tenant.StartsWith( "$" ) )
          token.PutValue( "Tenant", conn.Auth_Tenant );

        if ( !conn.ArisDB.StartsWith( "$" ) )
          token.PutValue( "Database", conn.ArisDB );

        if ( !conn.MethodFilter.StartsWith( "$" ) )
          token.PutValue( "MethodFilter", conn.MethodFilter );

        AlfaUpdateSql updatroSql = null;
        updatroSql = new AlfaUpdateSql( "ArisDiagramLink" );
        updatroSql.Update = " ARIS_DBCONNECTION = " + token.Reference.ToSqlString();
        // Only diagram links and process models that carry an Aris guid are pointed at the new
        // connection.
        updatroSql.Where = "ARIS_GUID IS NOT NULL";
        this.Cntx.ModelSource.ExecuteCommandSql( updatroSql );

        updatroSql = new AlfaUpdateSql( "BusinessProcessModel" );
        updatroSql.Update = " ARIS_DBCONNECTION = " + token.Reference.ToSqlString();
        updatroSql.Where = "ARIS_GUID IS NOT NULL";
        this.Cntx.ModelSource.ExecuteCommandSql( updatroSql );

        // This update has no condition, so every solution process model row gets the new
        // connection.
        updatroSql = new AlfaUpdateSql( "SolutionBusinessProcessModel" );
        updatroSql.Update = " ARIS_DBCONNECTION = " + token.Reference.ToSqlString();
        this.Cntx.ModelSource.ExecuteCommandSql( updatroSql );

        success = true;
      } finally {
        // The transaction ends with success only when every step above completed.
        this.Cntx.EndTransaction( success );
      }
    }
  }
}
