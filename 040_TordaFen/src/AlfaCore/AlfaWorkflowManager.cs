using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using QuanoLix;
using AlfaCore.Events;
using AlfaCore.ModelSource.ModelSourceServices;
using ObdaLix;
using System.Xml.Linq;
using Lucene.Net.Diagnostics;
using System.Linq;

namespace AlfaCore
{
    /// <summary>
    /// Represents the workflow manager. The workflow manager is responsible for managing the set of workflow templates that are available at design-time in the context of a particular model source.
    /// </summary>
    [AlfaClassAttribute(AlfaEvenCodeHandlerBase.EVENCODE_CLASSNAME)]
    public class AlfaWorkflowManager : AlfaExecutable, IAlfaDesignManager, IWorkflowTemplateProviderService
    {
        /// <summary>
        /// Runtime attribute.
        /// </summary>        
        private AlfaModelSource ms;


        /// <summary>
        /// Design-time workflow templates.
        /// </summary>        
        private readonly AlfaWorkflowTemplateArray designTemplates = new AlfaWorkflowTemplateArray();

        /// <summary>
        /// Removed objects.
        /// </summary>        
        private AlfaRefArray removedObjects = new AlfaRefArray();

        /// <summary>
        /// Created objects.
        /// </summary>        
        private AlfaRefArray createdObjects = new AlfaRefArray();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AlfaWorkflowManager()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aModelSource">Model source to use.</param>
        public AlfaWorkflowManager(AlfaModelSource aModelSource)
        {
            // Instance members that load, save or translate reach the database only through ms; an
            // object made with the parameterless constructor has ms null until
            // DoUpdateTemplateEvent or DoUpdateTemplate assigns it from Cntx.
            ms = aModelSource;
        }

        /// <summary>
        /// Clears the manager by resetting all the information collections.
        /// </summary>       
        public void Clear()
        {
            // Clearing removedObjects drops the pending deletions, so a later SaveIntoDatabase no
            // longer deletes those templates from the database; clearing createdObjects means
            // ClearCreatedObjects can no longer reset the references of templates created in an
            // unfinished save.
            designTemplates.Clear();
            removedObjects.Clear();
            createdObjects.Clear();
        }

        /// <summary>
        /// Returns a Boolean value that indicates whether the design templates list is empty or not.
        /// </summary>
        /// <returns>true if the design templates list is empty; otherwise, false.</returns>
        public bool IsEmpty()
        {
            // Counts only the in-memory list, so it is true before ReadFromDatabase has run and
            // also when the workflow base class is missing, because both loaders then leave the
            // list empty.
            return designTemplates.Count == 0;
        }

        /// <summary>
        /// Gets the design-time templates array.
        /// </summary>
        public AlfaWorkflowTemplateArray DesignTimeTemplates
        {
            // Returns the live list, not a copy, so callers that add or remove items change what
            // SaveIntoDatabase and the other members work on; removing an item from it directly
            // does not queue a database delete, which only RemoveObject does.
            get { return designTemplates; }
        }

        /// <summary>
        /// Gets removed objects.
        /// </summary>
        public AlfaRefArray RemovedObjects
        {
            // Holds references of stored templates queued by RemoveObject; SaveIntoDatabase
            // deletes them with cascade and then empties the list.
            get { return removedObjects; }
        }

        /// <summary>
        /// Validates a design-time workflow template.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="aTempl">Instance of a workflow template.</param>
        public static void ValidateTemplate(AlfaModelSource ms, AlfaWorkflowTemplate aTempl)
        {
            // Validation results are cached per template reference in the static
            // ValidatedTemplates dictionary, where an empty message means the template passed; the
            // cache is shared by all callers in the process.
            string errMsg = "";
            if (ValidatedTemplates.ContainsKey(aTempl.Reference))
            {
                // A cached non-blank message is thrown again without re-running Validate, and a
                // cached blank one returns at once, so while caching is on each template is
                // validated at most once.
                errMsg = ValidatedTemplates[aTempl.Reference];
                if (!String.IsNullOrWhiteSpace(errMsg))
                {
                    throw new AlfaSolutionException(errMsg);
                }
                else
                {
                    return;
                }
            }
            AlfaStrArray errorList = new AlfaStrArray();
            // Validate appends one text per problem to errorList; an empty list after the call
            // means the template is accepted.
            aTempl.Validate(ms, errorList);
            if (errorList.Count > 0)
            {
                // The message joins a header naming the template caption, a fixed reason line and
                // the collected errors, separated by line breaks; for two errors the thrown text
                // holds the header, the reason and both error lines.
                errMsg = String.Format(Tr.Translate("An error has occurred during the initialization of the workflow '{0}'."), aTempl.Caption) + "\r\n" + Tr.Translate("Reason: The definition of the workflow template is invalid.") + "\r\n" + errorList.ToText();
            }
            // The batch entry points below switch CollectValidatedTemplates on; without it every
            // call validates again. The key was checked with ContainsKey above, so Add finds no
            // existing entry here.
            if (CollectValidatedTemplates)
            {
                ValidatedTemplates.Add(aTempl.Reference, errMsg);
            }
            // Fresh failures and cached failures end in the same AlfaSolutionException type, and a
            // passing template returns normally.
            if (errMsg != "")
            {
                throw new AlfaSolutionException(errMsg);
            }
        }

        /// <summary>
        /// Translates the specified text using the 'Tr.Translate' method on the specified culture
        /// </summary>
        /// <param name="anOriginal">Original text.</param> 
        /// <param name="iCulture">Culture to use for translation.</param>
        /// <param name="ms">Model source to use.</param>
        public static string Translate(AlfaModelSource ms, string anOriginal, int iCulture)
        {
            return Tr.TranslateMM(anOriginal, iCulture);
        }

        /// <summary>
        /// Gets all translatable strings from all workflow templates.
        /// </summary>
        /// <returns>A string array holding collected translatable strings.</returns>
        public AlfaStrArray GetTranslatableStringsForLocalTranslation()
        {
            AlfaStrArray originals = new AlfaStrArray();
            // Builds the list of source texts that GetLocalTranslations exports: caption and
            // comment of every template and of each of its step templates. Blank entries are not
            // filtered here; GetLocalTranslations skips them. Duplicates are removed afterwards,
            // so a caption shared by two templates appears once.
            for (int iTempl = 0; iTempl < designTemplates.Count; iTempl++)
            {
                GetTranslatableStringsForLocalTranslation(designTemplates[iTempl], originals);
            }
            // Remove duplications.
            originals.RemoveDuplications();

            return originals;
        }

        /// <summary>
        /// Gets all translatable strings from a specified workflow template and its steps.
        /// </summary>
        /// <param name="aTempl">Reference to a workflow template.</param>
        /// <param name="originals">Original text.</param>
        private void GetTranslatableStringsForLocalTranslation(AlfaWorkflowTemplate aTempl, AlfaStrArray originals)
        {
            // Appends caption and comment of the template, then caption and comment of each step
            // template, into the caller's list so all templates end up in one array.
            originals.Add(aTempl.Caption);
            originals.Add(aTempl.Comment);

            for (int iStep = 0; iStep < aTempl.StepTemplates.Count; iStep++)
            {
                originals.Add(aTempl.StepTemplates[iStep].Caption);
                originals.Add(aTempl.StepTemplates[iStep].Comment);
            }
        }


        /// <summary>
        /// Gets all translatable strings from all workflow templates.
        /// </summary>
        /// <returns>A compressed buffer holding the translations of all workflow templates for each data culture.</returns>
        public byte[] GetLocalTranslations()
        {
            // Produces the translation package as a binary buffer: first the number of data
            // cultures, then for each culture its id, the number of pairs, and that many original
            // and translation string pairs. The using block disposes the buffer after its bytes
            // have been copied out and compressed.
            using (AlfaBuffer buff = new AlfaBuffer())
            {
                AlfaIntArray culArray = ms.MultiCultureManager.DataCultures;
                buff.Put(culArray.Count);
                // The texts come from ms.WorkflowManager, the model source's own manager, which
                // need not be this instance.
                AlfaStrArray originals = ms.WorkflowManager.GetTranslatableStringsForLocalTranslation();
                for (int iCul = 0; iCul < culArray.Count; iCul++)
                {
                    buff.Put(culArray[iCul]);
                    // The pair count is unknown until the inner loop ends, so a zero placeholder
                    // is written here and its position kept for patching.
                    long posBeforeCount = buff.Position;
                    int translationCount = 0;
                    buff.Put(translationCount);
                    for (int iOr = 0; iOr < originals.Count; iOr++)
                    {
                        string originalStr = originals[iOr];
                        string translStr = Tr.TranslateMM(originalStr, culArray[iCul]);
                        // A pair is written only when both the original and its translation are
                        // non-blank; for three originals of which one is blank, two pairs are
                        // written and the count becomes 2.
                        if (!String.IsNullOrWhiteSpace(originalStr) && !String.IsNullOrWhiteSpace(translStr))
                        {
                            buff.Put(originalStr);
                            buff.Put(translStr);
                            translationCount++;
                        }
                    }
                    // Jumps back to the placeholder, overwrites it with the real count, and
                    // returns to the end so the next culture is appended after the pairs; without
                    // returning, the next write would overwrite pair data.
                    long posAfter = buff.Position;
                    buff.Position = posBeforeCount;
                    buff.Put(translationCount);
                    buff.Position = posAfter;
                }
                // Rewinds before copying so GetBytes reads the whole buffer from the start, Size
                // bytes in all, before the result is compressed under the entry name
                // WorkflowTranslation.
                buff.Position = 0;
                byte[] bytes = buff.GetBytes((int)(buff.Size));
                bytes = ZipUtils.CompressData("WorkflowTranslation", bytes, "");
                return bytes;
            }            
        }

        /// <summary>
        /// Adds CAPTION_CFG and A_COMMENT_CFG columns to ds and fills them with caption and comment
        /// in the configuration culture, read by a native query on tableName. When the
        /// configuration culture is one of the data cultures the suffixed columns are read, for
        /// culture 42 CAPTION_42 and A_COMMENT_42; otherwise the base CAPTION and A_COMMENT
        /// columns. Any failure is logged at debug level and swallowed, so the caller continues
        /// with whatever cells were filled.
        /// </summary>
        private static void AddConfigTextsToDataSet(AlfaModelSource ms, AlfaDataSet ds, string tableName, AlfaReference aRef)
        {
            try
            {
                int configCulture = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
                string caint = "";
                if (ms.MultiCultureManager.DataCultures.Contains(configCulture))
                {
                    caint = "_"+ configCulture.ToString();
                }
                ds.AddColumn("CAPTION_CFG", AlfaValueType.Text, false);
                ds.AddColumn("A_COMMENT_CFG", AlfaValueType.Text, false);
                string sql = $"SELECT REFSTR, CAPTION{caint} AS CAPTION_CFG, " +
                             $"A_COMMENT{caint} AS A_COMMENT_CFG FROM {tableName} ";
                // A null or empty reference reads the whole table; a given reference restricts the
                // query to that one REFSTR.
                if (!AlfaReference.IsNullOrEmpty(aRef))
                {
                    sql += " WHERE REFSTR = '" + aRef + "'";
                }
                AlfaDataSet ds2 = ms.GetDataSetSql(sql);
                // Uses REFSTR as row reference so each row of ds2 can be matched to the row of ds
                // with the same instance reference; rows without a counterpart in ds are ignored.
                ds2.SetRowReferenceFromColumn("REFSTR");
                for (int i = 0; i < ds2.Count; i++)
                {
                    AlfaReference _aRef = ds2[i].Reference;
                    AlfaDataSetRow iRow = ds.Rows.FindRowByReference(_aRef);
                    if (iRow != null)
                    {
                        string cap = ds2.GetString(i, "CAPTION_CFG");
                        // Empty configuration texts leave the cell untouched instead of writing an
                        // empty string over it.
                        if (!String.IsNullOrEmpty(cap))
                        {
                            int ci = ds.GetColIndex("CAPTION_CFG");
                            // GetColIndex gives -1 for a missing column; the guard keeps a
                            // negative index away from Values.
                            if (ci > -1)
                            {
                                iRow.Values[ci].Set(cap);
                            }
                        }
                        string comment = ds2.GetString(i, "A_COMMENT_CFG");
                        if (!String.IsNullOrEmpty(comment))
                        {
                            int ci = ds.GetColIndex("A_COMMENT_CFG");
                            if (ci > -1)
                            {
                                iRow.Values[ci].Set(comment);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception,Tr.Translate("Error reading publication configuration texts"), ex);
            }
        }

        /// <summary>
        /// Reads the design-time templates from the database.
        /// </summary>
        public void ReadFromDatabase()
        {
            // Reloads from scratch: the list is emptied first, so templates that only existed in
            // memory are discarded.
            designTemplates.Clear();
            // Verificar si la clase WorkflowBase (Base.Workflow.WorkflowBase) existe en el Model Source --> Si no existe --> retorno
            if (ms.FindClassByName(ModelSourceConstants.Workflow.CLASS_NAME_WORKFLOWBASE) == null)
                return;
            // Reads only the XML definition, state and owner attributes; name, caption and the
            // other template data come from deserializing the XML definition.
            AlfaSql sql = new AlfaSql(ModelSourceConstants.WorkflowTemplate.CLASS_NAME,
              $"{ModelSourceConstants.WorkflowTemplate.XMLDEF_ATTRIBUTE_NAME}," +
              $"{ModelSourceConstants.WorkflowTemplate.STATE_ATTRIBUTE_NAME}," +
             $"{ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME}");
            AlfaDataSet ds = ms.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaWorkflowTemplate wfTemplate = new AlfaWorkflowTemplate();
                wfTemplate.Reference = ds[i].Reference;
                string workflowXmlDef = ds.GetString(i, ModelSourceConstants.WorkflowTemplate.XMLDEF_ATTRIBUTE_NAME);
                // A row whose XML cannot be read is logged and skipped, so the list can hold fewer
                // templates than the table has rows.
                try
                {
                    XmlSerializableUtils.ReadXml(wfTemplate, AlfaWorkflowTemplate.XMLTAG_TEMPLATE_INSTANCE, workflowXmlDef);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
                    continue;
                }
                wfTemplate.Owner = ds.GetReference(i, ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME);
                // The state column is optional: an empty value keeps whatever State the template
                // holds after deserialization, and an unknown name makes Enum.Parse throw, which
                // is logged and likewise keeps that State.
                string stateTxt = ds.GetString(i, ModelSourceConstants.WorkflowTemplate.STATE_ATTRIBUTE_NAME, false);
                if (stateTxt != "")
                {
                    try
                    {
                        wfTemplate.State = (AlfaWorkflowTemplate.States)Enum.Parse(typeof(AlfaWorkflowTemplate.States), stateTxt);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
                    }
                }
                // Only rows whose XML was read successfully reach this point.
                designTemplates.Add(wfTemplate);
            }
        }

        /// <summary>
        /// Loads the templates like ReadFromDatabase, then overlays caption and comment read in the
        /// configuration culture. With bOnlyPublic set, only templates that are public and visible
        /// receive the configuration texts; the condition groups as !bOnlyPublic || (public
        /// &amp;&amp; visible), since &amp;&amp; binds tighter than ||.
        /// </summary>
        public void ReadFromDatabaseWithConfig(bool bOnlyPublic)
        {
            designTemplates.Clear();

            // Verificar si la clase WorkflowBase (Base.Workflow.WorkflowBase) existe en el Model Source --> Si no existe --> retorno
            if (ms.FindClassByName(ModelSourceConstants.Workflow.CLASS_NAME_WORKFLOWBASE) == null)
                return;
            AlfaSql sql = new AlfaSql(ModelSourceConstants.WorkflowTemplate.CLASS_NAME,
              $"{ModelSourceConstants.WorkflowTemplate.XMLDEF_ATTRIBUTE_NAME}," +
              $"{ModelSourceConstants.WorkflowTemplate.STATE_ATTRIBUTE_NAME}," +
             $"{ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME}");
            AlfaDataSet ds = ms.GetDataSet(sql);
            // Passing a null reference makes AddConfigTextsToDataSet read every row of the
            // WORKFLOWTEMPLATE table and attach the texts to the matching rows of ds.
            AddConfigTextsToDataSet(ms, ds, "WORKFLOWTEMPLATE", null);

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaWorkflowTemplate wfTemplate = new AlfaWorkflowTemplate();
                wfTemplate.Reference = ds[i].Reference;
                string workflowXmlDef = ds.GetString(i, ModelSourceConstants.WorkflowTemplate.XMLDEF_ATTRIBUTE_NAME);
                try
                {
                    XmlSerializableUtils.ReadXml(wfTemplate, AlfaWorkflowTemplate.XMLTAG_TEMPLATE_INSTANCE, workflowXmlDef);
                    // The overlay runs after ReadXml so the configuration texts replace the values
                    // taken from the XML definition; an exception in either step skips the whole
                    // row.
                    if (!bOnlyPublic || wfTemplate.Accessibility == AlfaAccessibility.Public && wfTemplate.Visibility == Visibility.Visible)
                    {
                        wfTemplate.Comment = ds.GetString(i, "A_COMMENT_CFG");
                        // Writes CaptionRealValue rather than Caption; both values come from the
                        // columns AddConfigTextsToDataSet added to ds.
                        wfTemplate.CaptionRealValue = ds.GetString(i, "CAPTION_CFG");
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
                    continue;
                }
                wfTemplate.Owner = ds.GetReference(i, ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME);
                string stateTxt = ds.GetString(i, ModelSourceConstants.WorkflowTemplate.STATE_ATTRIBUTE_NAME, false);
                if (stateTxt != "")
                {
                    try
                    {
                        wfTemplate.State = (AlfaWorkflowTemplate.States)Enum.Parse(typeof(AlfaWorkflowTemplate.States), stateTxt);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
                    }
                }
                designTemplates.Add(wfTemplate);
            }
        }
        /// <summary>
        /// Gets a workflow template.
        /// </summary>
        /// <param name="wfName">The name of the workflow template to retrieve.</param>
        public AlfaWorkflowTemplate GetWorkflowTemplate(string wfName)
        {
            // Looks in the loaded list first; on a miss it queries the database by name, and that
            // result is returned without being added to designTemplates, so repeated misses query
            // again.
            AlfaWorkflowTemplate wfTemplate = this.designTemplates.FindByName(wfName);
            if (wfTemplate != null)
            {
                return wfTemplate;
            }

            return AlfaWorkflowManager.ReadFromDatabase(this.ms, wfName);
        }

        /// <summary>
        /// Gets a workflow template.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="wfName">The name of the workflow template to retrieve.</param>
        public static AlfaWorkflowTemplate ReadFromDatabase(AlfaModelSource ms, string wfName)
        {
            // Static lookup by name that does not touch any manager's list; the name goes through
            // AlfaSql.GetSqlString before being quoted into the Where clause. No row yields null,
            // and unreadable XML is logged and also yields null, unlike the list loaders, which
            // skip such rows.
            AlfaSql sql = new AlfaSql(ModelSourceConstants.WorkflowTemplate.CLASS_NAME,
              $"{ModelSourceConstants.WorkflowTemplate.XMLDEF_ATTRIBUTE_NAME}," +
              $"{ModelSourceConstants.WorkflowTemplate.STATE_ATTRIBUTE_NAME}," +
              $"{ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME}");
            sql.Where = $"Name = '{AlfaSql.GetSqlString(wfName)}'";
            AlfaDataSet ds = ms.GetDataSet(sql);
            if (ds.Count == 0)
            {
                return null;
            }

            AlfaWorkflowTemplate wfTemplate = new AlfaWorkflowTemplate();
            // With several rows of the same name, only the first returned row is used.
            wfTemplate.Reference = ds[0].Reference;
            string workflowXmlDef = ds.GetString(0, ModelSourceConstants.WorkflowTemplate.XMLDEF_ATTRIBUTE_NAME);
            try
            {
                XmlSerializableUtils.ReadXml(wfTemplate, AlfaWorkflowTemplate.XMLTAG_TEMPLATE_INSTANCE, workflowXmlDef);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
                // Returning null here makes an unreadable definition look the same to callers as a
                // missing template.
                return null;
            }
            wfTemplate.Owner = ds.GetReference(0, ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME);
            string stateTxt = ds.GetString(0, ModelSourceConstants.WorkflowTemplate.STATE_ATTRIBUTE_NAME, false);
            if (stateTxt != "")
            {
                try
                {
                    wfTemplate.State = (AlfaWorkflowTemplate.States)Enum.Parse(typeof(AlfaWorkflowTemplate.States), stateTxt);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
                }
            }
            return wfTemplate;
        }


        /// <summary>
        /// Refreshes the configuration-culture texts of workflow templates and returns an empty
        /// string on success or a translated error text; exceptions are caught and turned into that
        /// text. When fromCulture is given and its base culture differs from the configuration
        /// culture, the base caption and comment columns are first copied into the
        /// configuration-culture columns of three tables.
        /// </summary>
        public string UpdateConfigTexts(AlfaMMCulture fromCulture = null)
        {
            string errStr = "";
            try
            {
                if (fromCulture != null)
                {

                    List<string> tableNames = new List<string>();
                    tableNames.Add("WORKFLOWTEMPLATE");
                    tableNames.Add("WORKFLOW");
                    tableNames.Add("WORKFLOWSTEP");
                    int configure = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
                    if (fromCulture.BaseCulture != configure)
                    {
                        string toStr = "_" + configure.ToString();
                        for (int iTable = 0; iTable < tableNames.Count; iTable++)
                        {
                            // Has no WHERE clause, so every row of the table is updated; for
                            // configuration culture 42 the statement sets CAPTION_42 = CAPTION and
                            // A_COMMENT_42 = A_COMMENT.
                            string sql = $"UPDATE {tableNames[iTable]} SET CAPTION{toStr} = CAPTION, A_COMMENT{toStr} = A_COMMENT ";
                            ms.ExecuteNativeSqlDirect(sql);
                        }
                    }
                }
                bool bOnlyPublic = true;
                // Reloading with the public filter overlays the configuration texts, and the loop
                // below marks exactly the templates that filter touched, so SaveTemplate writes
                // only those back.
                ReadFromDatabaseWithConfig(bOnlyPublic);
                for (int i = 0; i < DesignTimeTemplates.Count; i++)
                {
                    AlfaWorkflowTemplate wfTemplate = DesignTimeTemplates[i];
                    if (!bOnlyPublic || wfTemplate.Accessibility == AlfaAccessibility.Public && wfTemplate.Visibility == Visibility.Visible)
                    {
                        wfTemplate.Changed = true;
                    }
                }
                // Saves without Translate, so the configuration texts go into the instances
                // through PutIntoInstance without per-culture translations being recomputed.
                SaveIntoDatabase(false);
            }
            catch (Exception e)
            {
                errStr = string.Format(Tr.Translate("Error Updating {0} Configuration Texts '{1}'"), ModelSourceConstants.WorkflowTemplate.CLASS_NAME, e.Message);
                LogHelper.WriteDebug(LogSubjects.Exception, errStr, e);
            }
            return errStr;
        }

        /// <summary>
        /// Gets a workflow template.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="wfRef">The instance reference of the workflow template to retrieve.</param>
        public static AlfaWorkflowTemplate ReadFromDatabase(AlfaModelSource ms, AlfaReference wfRef)
        {
            // Same reading and error handling as the name-based overload, but selects the one
            // instance given by wfRef; no row or unreadable XML yields null.
            AlfaSelectSql sql = new AlfaSelectSql(ModelSourceConstants.WorkflowTemplate.CLASS_NAME, wfRef,
              $"{ModelSourceConstants.WorkflowTemplate.XMLDEF_ATTRIBUTE_NAME}," +
              $"{ModelSourceConstants.WorkflowTemplate.STATE_ATTRIBUTE_NAME}," +
              $"{ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME}");
            AlfaDataSet ds = ms.GetDataSet(sql);
            if (ds.Count == 0)
            {
                return null;
            }

            AlfaWorkflowTemplate wfTemplate = new AlfaWorkflowTemplate();
            wfTemplate.Reference = ds[0].Reference;
            string workflowXmlDef = ds.GetString(0, ModelSourceConstants.WorkflowTemplate.XMLDEF_ATTRIBUTE_NAME);
            try
            {
                XmlSerializableUtils.ReadXml(wfTemplate, AlfaWorkflowTemplate.XMLTAG_TEMPLATE_INSTANCE, workflowXmlDef);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
                return null;
            }
            wfTemplate.Owner = ds.GetReference(0, ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME);
            string stateTxt = ds.GetString(0, ModelSourceConstants.WorkflowTemplate.STATE_ATTRIBUTE_NAME, false);
            if (stateTxt != "")
            {
                try
                {
                    wfTemplate.State = (AlfaWorkflowTemplate.States)Enum.Parse(typeof(AlfaWorkflowTemplate.States), stateTxt);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
                }
            }
            return wfTemplate;
        }

        /// <summary>
        /// Stores the design-time templates into the database.
        /// </summary>
        public void SaveIntoDatabase()
        {
            // Default entry point; translation of caption and comment into every data culture is
            // on.
            SaveIntoDatabase(true);
        }

        /// <summary>
        /// Stores the design-time templates into the database.
        /// </summary>
        /// <param name="bTranslate">Sets whether to translate the multilanguage text</param>
        public void SaveIntoDatabase(bool bTranslate)
        {
            // Writes every new or changed template, then deletes queued removals with cascade, all
            // in one in-memory transaction. commit becomes true only when all of these succeed;
            // the finally block then ends the transaction with that flag.
            bool commit = false;

            ms.StartInMemoryTransaction(true);

            try
            {
                for (int i = 0; i < designTemplates.Count; i++)
                {
                    // SaveTemplate skips unchanged templates that already have a reference, so
                    // only new or edited ones cause a database write.
                    SaveTemplate(designTemplates[i], bTranslate);
                }

                for (int i = 0; i < removedObjects.Count; i++)
                {
                    ms.DeleteInstanceCascade(new AlfaInstRef(removedObjects[i]));
                }

                // Emptied once every deletion has been issued, so the next save does not delete
                // the same instances again.
                removedObjects.Clear();
                commit = true;
            }
            finally
            {
                try
                {
                    ms.EndInMemoryTransaction(commit);

                    // After a commit the Changed flags and createdObjects are reset; after a
                    // rollback ClearCreatedObjects wipes the references given to new templates, so
                    // the next save creates their instances again instead of updating instances
                    // that were never stored.
                    if (commit)
                    {
                        ClearChanges();
                    }
                    else
                    {
                        ClearCreatedObjects();
                    }
                }
                catch (Exception e)
                {
                    // When ending the transaction itself fails, the same reset runs before the
                    // exception is rethrown.
                    ClearCreatedObjects();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Save the design-time workflow templates into the XML publication.
        /// </summary>
        /// <param name="xmlWriter">XML writer to use.</param>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Wraps the XML of every template, in list order, in one AlfaWorkflowManager element.
            xmlWriter.WriteStartElement("AlfaWorkflowManager");

            for (int i = 0; i < designTemplates.Count; i++)
            {
                designTemplates[i].WriteXml(xmlWriter);
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Save the design-time workflow templates into a file in XML format.
        /// </summary>
        /// <param name="aFileName">File name of the XML document.</param>
        public void WriteXml(string aFileName)
        {
            AlfaXmlWriter xmlWriter = null;
            try
            {
                // The document is written in UTF-8 with the writer's standard comment; the finally
                // block closes the writer even when writing fails, and skips Close when the
                // constructor itself threw.
                xmlWriter = new AlfaXmlWriter(aFileName, Encoding.UTF8);

                xmlWriter.WriteStartDocument();
                xmlWriter.WriteBriritorComment();

                WriteXml(xmlWriter);

                xmlWriter.WriteEndDocument();
            }
            finally
            {
                if (xmlWriter != null)
                {
                    xmlWriter.Close();
                }
            }
        }

        /// <summary>
        /// Mark the design-time workflow template as changed.
        /// </summary>
        /// <param name="aTempl">Reference to a design-time workflow template.</param>
        public void ChangeObject(AlfaWorkflowTemplate aTempl)
        {
            // Refreshes the template's technical information before flagging it, so the next
            // SaveIntoDatabase writes both the edit and the updated technical data.
            aTempl.ChangeTechInfo();
            aTempl.Changed = true;
        }

        /// <summary>
        /// Clears the collection of changes.
        /// </summary>       
        public void ClearChanges()
        {
            // Called after a successful commit: stored templates are no longer dirty and new ones
            // now have committed instances, so createdObjects no longer needs to remember them.
            for (int i = 0; i < designTemplates.Count; i++)
            {
                designTemplates[i].Changed = false;
            }
            createdObjects.Clear();
        }

        /// <summary>
        /// Removes the collection of created objects.
        /// </summary>       
        public void ClearCreatedObjects()
        {
            // Undo for a failed save: each template whose reference was created during that save
            // gets an empty reference again, so SaveTemplate treats it as new next time. Example:
            // T1 already stored and T2 new, given reference R during the save; after a rollback T2
            // is back to empty and T1 keeps its reference.
            for (int i = 0; i < designTemplates.Count; i++)
            {
                if (createdObjects.Contains(designTemplates[i].Reference))
                {
                    designTemplates[i].Reference = AlfaReference.Empty;
                }
            }
            createdObjects.Clear();
        }

        /// <summary>
        /// Saves information about the design-time templates into the database.
        /// </summary>
        /// <param name="aTempl">Reference to a design-time workflow template.</param>
        /// <param name="bTranslate">Sets whether to translate the multilanguage text</param>
        private bool SaveTemplate(AlfaWorkflowTemplate aTempl, bool bTranslate)
        {
            // Returns true when the template was written. A template is written when it is marked
            // Changed or has no reference yet; an unchanged, already stored template returns false
            // without touching the database.
            bool changed = false;
            if (aTempl.Changed || aTempl.Reference.IsEmpty)
            {
                // The change is logged before the instance is created or fetched, so it is
                // recorded even if a later step throws.
                AlfaMMChangesTracker.LogObjectChanged(aTempl);
                AlfaInstance anInst = null;
                if (aTempl.Reference.IsEmpty)
                {
                    // A new template gets a fresh instance whose reference is recorded in
                    // createdObjects and copied into the template, with the current user as owner,
                    // so a rollback can reset it through ClearCreatedObjects.
                    anInst = ms.Context.CreateInstance(ModelSourceConstants.WorkflowTemplate.CLASS_NAME);
                    createdObjects.Add(anInst.Reference);
                    aTempl.Reference = anInst.Reference;
                    ms.AddRelation(anInst.Reference, ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME, ms.Context.GetCurrentUser().Reference);
                    PersonInfo anOwner = null;
                    try
                    {
                        // The owner's full name becomes the technical author; a failing person
                        // lookup is ignored and leaves the author as it was.
                        anOwner = PersonManager.GetPersonInfo(ms.Context, ms.Context.GetCurrentUser().Reference);
                    }
                    catch (Exception) { }
                    if (anOwner != null)
                    {
                        aTempl.TechInfo.TechAuthor = anOwner.FullName;
                    }
                }
                else
                {
                    // Existing templates are loaded for update so PutIntoInstance can overwrite
                    // their stored attributes.
                    anInst = ms.Context.GetInstanceForUpdate(aTempl.Reference);
                }
                aTempl.PutIntoInstance(anInst);
                if (bTranslate)
                {
                    // Translate runs after PutIntoInstance and writes the per-culture caption and
                    // comment translations onto the same instance.
                    Translate(aTempl, anInst);
                }
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Removes every public template; the loop runs backwards because RemoveObject takes the
        /// item out of designTemplates. Going forwards with public templates at positions 0 and 1
        /// would remove the first, shift the second to 0, move on to 1 and miss it.
        /// </summary>
        public void RemoveConfiguration()
        {
            for (int i = designTemplates.Count-1; i >= 0; i--)
            {
                AlfaWorkflowTemplate aTempl = designTemplates[i];
                if (aTempl.Accessibility == AlfaAccessibility.Public)
                {
                    RemoveObject(aTempl);
                }
            }
        }

        /// <summary>
        /// Merges the real content of a specified workflow template array with the current real content.
        /// </summary>
        /// <param name="srcArray">Source array.</param>
        /// <param name="bReplace">Sets whether the current object content must be overwritten by the object content in the source array.</param>
        /// <param name="bSystem">Sets the the merge operation is done for creating the initial content from the installation.</param>
        /// <param name="updateInfo">The Update information with the information for deleted workflows.</param>
        public void MergeContent(AlfaWorkflowTemplateArray srcArray, bool bReplace, bool bSystem, AlfaMMUpdateObjectInfoArray updateInfo = null)
        {
            // Merges by template name. A source template missing in the target is copied in when
            // bSystem is set or the source is public; an existing one is overwritten when bSystem
            // is set or both sides are public. Copies go through XmlSerializableUtils.Copy and are
            // marked Changed, so the next SaveIntoDatabase stores them.
            for (int i = 0; i < srcArray.Count; i++)
            {
                AlfaWorkflowTemplate tempSrc = srcArray[i];
                AlfaWorkflowTemplate tempTrg = designTemplates.FindByName(tempSrc.Name);
                if (tempTrg == null)
                {
                    if (bSystem || tempSrc.IsPublic)
                    {
                        tempTrg = new AlfaWorkflowTemplate();
                        XmlSerializableUtils.Copy(tempSrc, AlfaWorkflowTemplate.XMLTAG_TEMPLATE_INSTANCE, tempTrg);
                        tempTrg.Changed = true;
                        designTemplates.Add(tempTrg);
                    }
                }
                else
                {
                    // With bSystem false, a template is left unchanged when either the stored copy
                    // or the incoming one is private.
                    if (bSystem || tempTrg.IsPublic && tempSrc.IsPublic)
                    {
                        XmlSerializableUtils.Copy(tempSrc, AlfaWorkflowTemplate.XMLTAG_TEMPLATE_INSTANCE, tempTrg);
                        tempTrg.Changed = true;
                    }
                }
            }
            // With bReplace, target templates absent from the source are removed: a system merge
            // removes only non-public ones, a normal merge only public ones. Example: with bSystem
            // true a missing private A is removed and a missing public B stays; with bSystem false
            // it is the other way round.
            if (bReplace)
            {
                for (int i = designTemplates.Count - 1; i >= 0; i--)
                {
                    AlfaWorkflowTemplate tempTrg = designTemplates[i];
                    if (srcArray.FindByName(tempTrg.Name) == null)
                    {
                        if (bSystem && !tempTrg.IsPublic || !bSystem && tempTrg.IsPublic)
                        {
                            // RemoveAt takes it out of the list and RemoveObject queues its
                            // reference for deletion at the next save; the backward loop keeps the
                            // removal from skipping the next item.
                            designTemplates.RemoveAt(i);
                            RemoveObject(tempTrg);
                        }
                    }
                }
            }
            // Deletions listed in updateInfo act on the model source's own manager,
            // ms.WorkflowManager, which need not be this instance. A template named there is
            // removed when bSystem is set or it is public.
            if (updateInfo != null)
            {
                foreach (AlfaMMUpdateObjectInfo oi in updateInfo.GetInfos("WorkflowTemplate"))
                {
                    if (oi.Mode == AlfaMMUpdateObjectInfo.Modes.Delete)
                    {
                        var deletedTemplate = ms.WorkflowManager.designTemplates.FindByName(oi.Name);
                        if (deletedTemplate != null)
                        {

                            if (bSystem || AlfaDesignLightInfoUtiliies.IsPublic(deletedTemplate))
                            {
                                ms.WorkflowManager.RemoveObject(deletedTemplate);
                                AlfaMMChangesTracker.LogObjectDeleted(deletedTemplate);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the specified workflow template from the design-time collection of workflow templates.
        /// </summary>
        /// <param name="aTempl">Reference to a design-time workflow template.</param>
        public void RemoveObject(AlfaWorkflowTemplate aTempl)
        {
            // Takes the template out of the list at once; the database delete waits for the next
            // SaveIntoDatabase. Templates never saved, with an empty reference, simply disappear,
            // and a reference already queued is not added or logged a second time.
            designTemplates.Remove(aTempl);
            if (!aTempl.Reference.IsEmpty)
            {
                if (!removedObjects.Contains(aTempl.Reference))
                {
                    removedObjects.Add(aTempl.Reference);
                    AlfaMMChangesTracker.LogObjectDeleted(aTempl);
                }
            }
        }

        /// <summary>
        /// Updates workflow templates instances in the database.
        /// </summary>        
        public void UpdateTranslation()
        {
            // Works inside the caller's active transaction when there is one, leaving the commit
            // to the caller, and only opens and ends its own otherwise.
            bool startTransaction = ms.GetActiveTransaction() == null;
            if (startTransaction)
            {
                ms.StartInMemoryTransaction(true);
            }
            bool commit = false;
            try
            {
                for (int i = 0; i < designTemplates.Count; i++)
                {
                    AlfaWorkflowTemplate aTempl = designTemplates[i];
                    // Templates that were never saved, and instances that cannot be loaded for
                    // update, are skipped without a message.
                    if (!aTempl.Reference.IsEmpty)
                    {
                        AlfaInstance anInst = ms.GetInstanceForUpdate(aTempl.Reference);
                        if (anInst != null)
                        {
                            Translate(aTempl, anInst);
                        }
                    }
                }
                commit = true;
            }
            finally
            {
                if (startTransaction)
                {
                    ms.EndInMemoryTransaction(commit);
                }
            }
        }

        /// <summary>
        /// Updates a workflow template instance in the database.
        /// </summary>
        /// <param name="anInst">Workflow template instance.</param>
        /// <param name="aTempl">Reference to a design-time workflow.</param>
        public void Translate(AlfaWorkflowTemplate aTempl, AlfaInstance anInst)
        {
            // Writes caption and comment translations of one template onto its instance. For each
            // data culture the translation is stored when it differs from the original, when the
            // culture is the configuration culture, or when UpdateStandardText asks for it;
            // otherwise that culture's stored translation is cleared. Example: a caption Approval
            // whose translation for culture 42 is also Approval, with 42 not the configuration
            // culture and no standard-text rule, has its 42 translation cleared.
            AlfaIntArray cultures = ms.MultiCultureManager.DataCultures;
            int defCult = ms.MultiCultureManager.DefaultCulture.BaseCulture;
            int configCulture = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
            for (int i = 0; i < cultures.Count; i++)
            {
                string tr = Tr.TranslateMM(aTempl.Caption, cultures[i]);
                if (tr != aTempl.Caption || configCulture == cultures[i] || AlfaMultiCultureManager.UpdateStandardText(cultures[i], aTempl, true))
                    anInst.PutValueTranslation("Caption", tr, cultures[i]);
                else
                    anInst.ClearValueTranslation("Caption", cultures[i]);

                tr = Tr.TranslateMM(aTempl.Comment, cultures[i]);
                if (tr != aTempl.Comment || configCulture == cultures[i] || AlfaMultiCultureManager.UpdateStandardText(cultures[i], aTempl, true))
                    anInst.PutValueTranslation("Comment", tr, cultures[i]);
                else
                    anInst.ClearValueTranslation("Comment", cultures[i]);
            }

            // The base value is replaced by the default culture's translation when the default
            // culture differs from the configuration culture and is not 127, or when
            // UpdateStandardText says so; the && pair binds before ||. An empty translation clears
            // the base value instead.
            if (defCult != configCulture && defCult != 127 || AlfaMultiCultureManager.UpdateStandardText(defCult, aTempl, false))
            {
                string tr = Tr.TranslateMM(aTempl.Caption, defCult);
                if (!String.IsNullOrEmpty(tr))
                    anInst.PutValue("Caption", tr);
                else
                    anInst.ClearValue("Caption");

                tr = Tr.TranslateMM(aTempl.Comment, defCult);
                if (!String.IsNullOrEmpty(tr))
                    anInst.PutValue("Comment", tr);
                else
                    anInst.ClearValue("Comment");
            }
        }

        /// <summary>
        /// Updates workflow instance in the database.
        /// </summary>        
        public void UpdateWorkflowTranslation()
        {
            // Retranslates caption and comment of every workflow instance, and of its steps, whose
            // workflow Name equals the name of a loaded template.
            AlfaIntArray cultures = ms.MultiCultureManager.DataCultures;
            for (int i = 0; i < designTemplates.Count; i++)
            {
                AlfaWorkflowTemplate aTempl = designTemplates[i];
                AlfaSql sql1 = new AlfaSql(ModelSourceConstants.Workflow.CLASS_NAME, $"{ModelSourceConstants.WorkflowStep.CLASS_NAME}.REFSTR");
                // A workflow with several steps appears once per step in the join, and one without
                // steps once, so workflow references repeat across rows.
                sql1.Join = $"LEFTJOIN {ModelSourceConstants.WorkflowStep.CLASS_NAME} ON Workflow.REFSTR = WorkflowStep.Workflow";
                sql1.Where = $"{ModelSourceConstants.Workflow.CLASS_NAME}.Name = '{AlfaSql.GetSqlString(aTempl.Name)}'";
                AlfaDataSet set = ms.GetDataSet(sql1);

                bool startTransaction = ms.GetActiveTransaction() == null;
                if (startTransaction)
                {
                    ms.StartInMemoryTransaction(true);
                }
                bool commit = false;
                try
                {
                    AlfaRefArray refArr = set.GetRowsReferences();
                    // Row references are workflow references and the joined column holds step
                    // references; both go into one list, deduplicated. Example: workflow W with
                    // steps S1 and S2 gives rows W, W and column values S1, S2, which reduce to W,
                    // S1, S2.
                    refArr.AddRange(set.GetColumnRefArray($"{ModelSourceConstants.WorkflowStep.CLASS_NAME}.REFSTR"));
                    refArr.RemoveDuplications();
                    AlfaInstRefArray forUpdate = new AlfaInstRefArray(refArr);
                    // Loads all instances for update in one call; entries whose Instance stays
                    // null are skipped below.
                    ms.GetInstancesForUpdate(forUpdate);
                    for (int j = 0; j < forUpdate.Count; j++)
                    {
                        if (forUpdate[j].Instance != null)
                        {
                            // commit turns true only when some value actually changed, so a
                            // template whose instances are already up to date ends its own
                            // transaction without committing.
                            if (Translate(forUpdate[j].Instance, "Caption", cultures))
                            {
                                commit = true;
                            }
                            if (Translate(forUpdate[j].Instance, "Comment", cultures))
                            {
                                commit = true;
                            }
                        }
                    }                    
                }
                finally
                {
                    // Each template gets its own transaction when none was active; inside a
                    // caller's transaction nothing is ended here.
                    if (startTransaction)
                    {
                        ms.EndInMemoryTransaction(commit);
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a culture counts as standard text for a private or hidden template. With
        /// bIsTrCulture true the check applies only to culture 1033, with false only to cultures
        /// other than 1033. The design template is found through the instance: a step instance via
        /// its Workflow reference and that workflow's Template reference, a workflow instance via
        /// its own Template reference. The result is true only when that template is loaded in
        /// designTemplates and is not public or is hidden; every other case gives false.
        /// </summary>
        private bool IsStandardConfigCulture(AlfaInstance anInst, int culture, bool bIsTrCulture = true)
        {
            int configCulture = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
            if ((bIsTrCulture && culture == 1033) || (!bIsTrCulture && culture != 1033))
            {
                if (anInst != null)
                {
                    AlfaClass aClass = ms.FindClassByName("Workflow");
                    AlfaClass stepClass = ms.FindClassByName("WorkflowStep");
                    AlfaReference aRef = AlfaReference.Empty;
                    if (stepClass.Id == anInst.Reference.ClassId)
                    {
                        AlfaReference wfRef = AlfaReference.Empty;
                        AlfaRefValue refV = anInst.GetRefValue("Workflow");
                        if (refV != null && refV.Defined())
                            wfRef = refV.Datum;
                        refV = ms.GetRefValue(wfRef, "Template");
                        if (refV != null && refV.Defined())
                            aRef = refV.Datum;
                    }
                    else if (aClass.Id == anInst.Reference.ClassId)
                    {
                        AlfaRefValue refV = anInst.GetRefValue("Template");
                        if (refV != null && refV.Defined())
                            aRef = refV.Datum;
                    }
                    if (!AlfaReference.IsNullOrEmpty(aRef))
                    {
                        // The lookup uses the loaded list, so the result depends on a prior
                        // ReadFromDatabase; a template that is not loaded gives false.
                        AlfaWorkflowTemplate aTempl = designTemplates.FindByReference(aRef);
                        if (aTempl != null)
                        {
                            if (aTempl.Accessibility != AlfaAccessibility.Public || aTempl.Visibility == Visibility.Hidden)
                                return true;
                        }
                    }
                }
            }
            return false;            
        }

        /// <summary>
        /// Chooses which stored text serves as translation source for one property. If the default
        /// culture is not 1033, IsStandardConfigCulture holds for 1033 and 1033 is a data culture,
        /// the 1033 translation is used; else, when the default culture equals the configuration
        /// culture or is the multilanguage id, the base value; else the configuration culture's
        /// translation. A missing or undefined value gives an empty string.
        /// </summary>
        private string GetConfigOriginal(AlfaInstance anInst, string aPropName)
        {
            int configCulture = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
            int defCult = ms.MultiCultureManager.DefaultCulture.BaseCulture;
            string s = "";
            AlfaStrValue sv = anInst.GetStrValue(aPropName);
            if (sv != null)
            {
                if (defCult != 1033 && IsStandardConfigCulture(anInst, 1033) && ms.MultiCultureManager.DataCultures.Contains(1033))
                {
                    AlfaTrValue trv = sv.GetTranslation(1033);
                    if (trv != null && trv.Defined())
                        s = trv.Datum;
                }
                else if (defCult == configCulture || defCult == QuanoLix.AlfaLangIds.MULTILANG_LANGID)
                {
                    if (sv.Defined())
                        s = sv.Datum;
                }
                else
                {
                    AlfaTrValue trv = sv.GetTranslation(configCulture);
                    if (trv != null && trv.Defined())
                        s = trv.Datum;
                }
            }
            return s;
        }

        /// <summary>
        /// Translates one property of a workflow or step instance into the given cultures and
        /// returns whether anything was written. The source text comes from GetConfigOriginal; when
        /// it is empty, or the property has no string value, nothing is written.
        /// </summary>
        private bool Translate(AlfaInstance anInst, string aPropName, AlfaIntArray culs)
        {
            bool changed = false;
            int configCulture = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
            int defCult = ms.MultiCultureManager.DefaultCulture.BaseCulture;
            AlfaStrValue sv = anInst.GetStrValue(aPropName);
            string s = GetConfigOriginal(anInst, aPropName);
            for (int iCul = 0; iCul < culs.Count; iCul++)
            {
                if (!String.IsNullOrEmpty(s) && sv != null)
                {
                    AlfaTrValue trv = sv.GetTranslation(culs[iCul]);
                    string tr = Tr.TranslateMM(s, culs[iCul]);
                    // A culture's translation is written when it differs from the source, when the
                    // culture is the configuration culture, or when IsStandardConfigCulture
                    // applies; it is skipped when the stored translation already equals it, which
                    // keeps changed false for instances that are up to date.
                    if (s != tr || configCulture == culs[iCul] || 
                        IsStandardConfigCulture(anInst, culs[iCul])) 
                    {                       
                        if (trv == null || trv.Datum != tr)
                        {
                            anInst.PutValueTranslation(aPropName, tr, culs[iCul]);
                            changed = true;
                        }
                    }
                }
            }

            // The base value is replaced only when the default-culture translation differs from
            // the source and from what is stored. Example: default culture 42, configuration
            // culture 43, source Approval translated to Freigabe for 42; the first clause holds,
            // and the base becomes Freigabe unless it already is.
            if (defCult != configCulture && defCult != 127 ||
                IsStandardConfigCulture(anInst, defCult, false))
            {
                if (!String.IsNullOrEmpty(s) && sv != null)
                {
                    string tr = Tr.TranslateMM(s, defCult);
                    if (s != tr)
                    {
                        if (sv == null || sv.Datum != tr)
                        {
                            anInst.PutValue(aPropName, tr);
                            changed = true;
                        }
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Reads the workflow run-time template referenced by the specified reference.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="aRunTimeRef">Run-Time template instance reference.</param>
        public static AlfaWorkflowTemplate ReadRunTimeTemplate(AlfaModelSource ms, AlfaReference aRunTimeRef)
        {
            // Reads one run-time template by its own reference and takes the owner from the
            // design-time template it points to, through a left join. No row throws; an unreadable
            // XML definition is only logged, and the template is still returned with the run-time
            // reference and owner.
            AlfaSelectSql sql = new AlfaSelectSql(ModelSourceConstants.Workflow.RUN_TIME_TEMPLATE_CLASS_NAME, aRunTimeRef,
              $"{ModelSourceConstants.Workflow.RUN_TIME_TEMPLATE_CLASS_NAME}.{ModelSourceConstants.WorkflowTemplate.XMLDEF_ATTRIBUTE_NAME}," +
             $"{ModelSourceConstants.Workflow.RUN_TIME_TEMPLATE_CLASS_NAME}.{ModelSourceConstants.Workflow.RUN_TIME_TEMPLATE_TEMPLATE_ATTRIBUTE_NAME}," +
             $"{ModelSourceConstants.WorkflowTemplate.CLASS_NAME}.{ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME}");
            sql.Join = $"LEFTJOIN {ModelSourceConstants.WorkflowTemplate.CLASS_NAME} ON {ModelSourceConstants.Workflow.RUN_TIME_TEMPLATE_CLASS_NAME}.{ModelSourceConstants.Workflow.RUN_TIME_TEMPLATE_TEMPLATE_ATTRIBUTE_NAME} = {ModelSourceConstants.WorkflowTemplate.CLASS_NAME}.REFSTR";
            AlfaDataSet ds = ms.GetDataSet(sql);
            if (ds.Count == 0)
            {
                throw new AlfaSolutionException(Tr.Translate("Runtime workflow template not found"));
            }

            AlfaWorkflowTemplate wfTemplate = new AlfaWorkflowTemplate();
            wfTemplate.Reference = ds[0].Reference;
            string workflowXmlDef = ds.GetString(0, $"{ModelSourceConstants.Workflow.RUN_TIME_TEMPLATE_CLASS_NAME}.{ModelSourceConstants.WorkflowTemplate.XMLDEF_ATTRIBUTE_NAME}");
            try
            {
                XmlSerializableUtils.ReadXml(wfTemplate, AlfaWorkflowTemplate.XMLTAG_TEMPLATE_INSTANCE, workflowXmlDef);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
            }
            wfTemplate.Owner = ds.GetReference(0, $"{ModelSourceConstants.WorkflowTemplate.CLASS_NAME}.{ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME}");
            return wfTemplate;
        }

        /// <summary>
        /// Reads the current workflow run-time template for the specified workflow design-time template.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="aDesignTimeRef">Design-Time template instance reference.</param>
        public static AlfaWorkflowTemplate ReadCurrentRunTimeTemplate(AlfaModelSource ms, AlfaReference aDesignTimeRef)
        {
            // Finds the newest run-time snapshot of a design-time template. Returns null when the
            // run-time class or its timestamp property does not exist, or when the template has no
            // snapshot.
            AlfaClass aClass = ms.FindClassByName(ModelSourceConstants.Workflow.RUN_TIME_TEMPLATE_CLASS_NAME);
            if (aClass == null)
            {
                return null;
            }
            AlfaProperty aProp = aClass.GetProperty(ModelSourceConstants.Workflow.RUN_TIME_TIMESTAMP_ATTRIBUTE_NAME);
            if (aProp == null)
            {
                return null;
            }
            string tableName = aClass.DBTableName;
            string fieldName = aClass.DBFieldName(aProp);
            // Native SQL on the class's physical table and field: rows whose timestamp equals the
            // maximum for this template, highest ALFA_INSTID first. Example: snapshots with
            // timestamps T1, T2, T2 and instance ids 5, 6, 7 leave rows 6 and 7, and row 7 is
            // used.
            string sql = $@"SELECT REFSTR, XMLDEF FROM {tableName}
								 WHERE {fieldName} = (SELECT max({fieldName})
															FROM {tableName}
															WHERE TEMPLATE = {aDesignTimeRef.ToSqlString()})
							   AND TEMPLATE = {aDesignTimeRef.ToSqlString()}
								ORDER BY ALFA_INSTID DESC";
            AlfaDataSet ds = ms.GetDataSetSql(sql);
            if (ds.Count == 0)
            {
                return null;
            }

            AlfaWorkflowTemplate wfTemplate = new AlfaWorkflowTemplate();
            // The reference comes from the REFSTR column of the native query, and the owner from
            // the design-time instance rather than from the snapshot.
            wfTemplate.Reference = new AlfaReference(ds.GetString(0, "REFSTR"));
            string workflowXmlDef = ds.GetString(0, "XMLDEF");
            try
            {
                XmlSerializableUtils.ReadXml(wfTemplate, AlfaWorkflowTemplate.XMLTAG_TEMPLATE_INSTANCE, workflowXmlDef);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
            }
            wfTemplate.Owner = ms.Context.GetRefValue(aDesignTimeRef, "Owner");
            return wfTemplate;
        }

        /// <summary>
        /// Reads all workflow templates.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        public static AlfaWorkflowTemplateArray ReadAllTemplates(AlfaModelSource ms)
        {
            // Builds a throwaway manager, so each call reads every template from the database
            // again.
            AlfaWorkflowManager manager = new AlfaWorkflowManager(ms);
            manager.ReadFromDatabase();
            return manager.DesignTimeTemplates;
        }

        /// <summary>
        /// Tests if the user can start a new workflow of a given use case with the current instance as the target object. The method should be applied when we select an object in the data base in order to enable/disable the menu option.
        /// </summary>
        /// <param name="ms">The current model source to work with.</param>
        /// <param name="anUser">The user.</param>
        /// <param name="useCase">A specific use case set on the workflow.</param>
        public static AlfaWorkflowTemplateArray GetUserWorkflowTemplates(AlfaModelSource ms, AlfaUser anUser, MMUseCaseManager.UseCases useCase = MMUseCaseManager.UseCases.Unspecified)
        {
            // Returns the templates the user may start by hand: each must allow manual start, be
            // active, and match the use case category unless the use case is Unspecified. Access
            // is granted when the template lists the user's current profile name, otherwise when
            // the user is a member of at least one of the template's user groups.
            AlfaWorkflowTemplateArray templArr = ReadAllTemplates(ms);
            AlfaWorkflowTemplateArray templ = new AlfaWorkflowTemplateArray();
            for (int i = 0; i < templArr.Count; i++)
            {
                AlfaWorkflowTemplate aTempl = templArr[i];
                if (aTempl.ManualStart == true && aTempl.IsActive)
                {
                    if (useCase == MMUseCaseManager.UseCases.Unspecified ||
                        MMUseCaseManager.CheckWorkflowCategory(ms, useCase, aTempl.Category))
                    {
                        bool profileOK = aTempl.Profiles.Contains(anUser.CurrentProfile.Name);
                        if (profileOK)
                        {
                            templ.Add(aTempl);
                        }
                        else
                        {
                            if (aTempl.UserGroups.Count > 0)
                            {
                                // Builds a query in the prefix notation of AlfaSql: for groups
                                // Sales and QA the Where becomes (AND Persons CONTAINSOR <user
                                // ref> (OR Name LIKE 'Sales' Name LIKE 'QA')), and any returned
                                // row grants access. A template without user groups that does not
                                // list the profile is left out.
                                AlfaSql sql = new AlfaSql("UserGroup", "", "");
                                sql.Where = " (OR";
                                for (int j = 0; j < aTempl.UserGroups.Count; j++)
                                {
                                    sql.Where += $" Name LIKE '{AlfaSql.GetSqlString(aTempl.UserGroups[j])}'";
                                }
                                sql.Where += ")";
                                sql.Where = $"(AND Persons CONTAINSOR {anUser.Reference.ToSqlString()} {sql.Where})";
                                if (ms.GetDataSet(sql).Count > 0)
                                {
                                    templ.Add(aTempl);
                                }
                            }
                        }
                    }
                }
            }

            return templ;            
        }

        /// <summary>
        /// True as soon as one of the user's manually startable templates can start for a new or
        /// for an existing object; false when none can, including when the user has none.
        /// </summary>
        public static bool UserCanStartWorkflows(AlfaModelSource ms, AlfaUser anUser, MMUseCaseManager.UseCases useCase = MMUseCaseManager.UseCases.Unspecified)
        {
            AlfaWorkflowTemplateArray templ = GetUserWorkflowTemplates(ms, anUser, useCase);
            for (int i = 0; i < templ.Count; i++)
            {
                AlfaWorkflowTemplate aTempl = templ[i];
                if (aTempl.CanStartForNewObject)
                {
                    return true;
                }
                else if (aTempl.CanStartForExistingObject)
                {
                    return true;                    
                }
            }

            return false;
        }

        /// <summary>
        /// Checks whether there are denied exclusive edit rights for the specified user and the object.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="objRef">Reference to the object.</param>
        /// <param name="anUserRef">Reference to the user.</param>
        public static bool HasDeniedExclusiveEditRights(AlfaModelSource ms, AlfaReference objRef, AlfaReference anUserRef)
        {
            // True when an open step grants exclusive edit rights on the object and the user is
            // not a pending responsible of it: either not among its sign-on users, or among both
            // sign-on and sign-off users. Open means Pending, Entering, Exiting, Expiring or
            // Refusing. A failing query is logged and reported as false.
            try
            {
                AlfaSql sql = new AlfaSql(ModelSourceConstants.WorkflowStep.CLASS_NAME, "");
                sql.Where = $"(AND {ModelSourceConstants.WorkflowStep.EXCLUSIVE_EDIT_RIGHTS_ATTRIBUTE_NAME} = 1 " +
                    $"{ModelSourceConstants.Workflow.ARTIFACT_ATTRIBUTE_NAME} CONTAINS {objRef.ToSqlString()} " +
                    $"(OR {ModelSourceConstants.Workflow.SIGN_ON_USERS_ATTRIBUTE_NAME} NOT CONTAINS {anUserRef.ToSqlString()} " +
                              $"(AND {ModelSourceConstants.Workflow.SIGN_ON_USERS_ATTRIBUTE_NAME} CONTAINS {anUserRef.ToSqlString()} " +
                                     $"{ModelSourceConstants.Workflow.SIGN_OFF_USERS_ATTRIBUTE_NAME} CONTAINS {anUserRef.ToSqlString()})) " +
                    $"(OR {ModelSourceConstants.WorkflowStep.STATE_ATTRIBUTE_NAME} = '{AlfaWorkflowStep.States.Pending}' " +
                    $"{ModelSourceConstants.WorkflowStep.STATE_ATTRIBUTE_NAME} = '{AlfaWorkflowStep.States.Entering}' " +
                    $"{ModelSourceConstants.WorkflowStep.STATE_ATTRIBUTE_NAME} = '{AlfaWorkflowStep.States.Exiting}' " +
                    $"{ModelSourceConstants.WorkflowStep.STATE_ATTRIBUTE_NAME} = '{AlfaWorkflowStep.States.Expiring}' " +
                    $"{ModelSourceConstants.WorkflowStep.STATE_ATTRIBUTE_NAME} = '{AlfaWorkflowStep.States.Refusing}'))";
                return ms.GetDataSet(sql).Count > 0;
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Workflow, e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Set-based form of the check above. It is an iterator, so nothing runs until the result
        /// is enumerated, and each enumeration runs the queries again. The distinct references are
        /// split by the database layer into IN lists sized for one statement; each chunk is bound
        /// to the named parameter and queried separately, and the row references of the matching
        /// WorkflowStep rows are yielded.
        /// </summary>
        public static IEnumerable<AlfaReference> HasDeniedExclusiveEditRights(AlfaModelSource ms, IEnumerable<AlfaReference> refs, AlfaReference anUserRef)
        {
            var splittedExpr = ms.DB.GetSizeAwareInExpressions(refs.Distinct());
            foreach (var expr in splittedExpr)
            {
                AlfaSql sql = new AlfaSql(ModelSourceConstants.WorkflowStep.CLASS_NAME, string.Empty);
                sql.Where = $"(AND {ModelSourceConstants.WorkflowStep.EXCLUSIVE_EDIT_RIGHTS_ATTRIBUTE_NAME} = 1 " +
                    $"{ModelSourceConstants.Workflow.ARTIFACT_ATTRIBUTE_NAME} IN ({ExtendedDataSetHelper.NonConvertableInExpressionVariableName})" +
                    $" (OR {ModelSourceConstants.Workflow.SIGN_ON_USERS_ATTRIBUTE_NAME} NOT CONTAINS {anUserRef.ToSqlString()}" +
                              $" (AND {ModelSourceConstants.Workflow.SIGN_ON_USERS_ATTRIBUTE_NAME} CONTAINS {anUserRef.ToSqlString()}" +
                                     $" {ModelSourceConstants.Workflow.SIGN_OFF_USERS_ATTRIBUTE_NAME} CONTAINS {anUserRef.ToSqlString()}))" +
                    $" (OR {ModelSourceConstants.WorkflowStep.STATE_ATTRIBUTE_NAME} = '{AlfaWorkflowStep.States.Pending}'" +
                    $" {ModelSourceConstants.WorkflowStep.STATE_ATTRIBUTE_NAME} = '{AlfaWorkflowStep.States.Entering}'" +
                    $" {ModelSourceConstants.WorkflowStep.STATE_ATTRIBUTE_NAME} = '{AlfaWorkflowStep.States.Exiting}'" +
                    $" {ModelSourceConstants.WorkflowStep.STATE_ATTRIBUTE_NAME} = '{AlfaWorkflowStep.States.Expiring}'" +
                    $" {ModelSourceConstants.WorkflowStep.STATE_ATTRIBUTE_NAME} = '{AlfaWorkflowStep.States.Refusing}'))";
                sql.ShouldSplitInOperatorExpression = ExtendedDataSetHelper.ShouldConvertInExpression;
                ExtendedDataSetHelper.SetNonConvertableInExpressionParameter(sql.Parameters, expr);

                AlfaDataSet objs = ms.GetDataSet(sql);
                foreach (var result in objs.Rows.Select(row => row.Reference))
                    yield return result;
            }
        }

        /// <summary>
        /// Native-SQL form of the same rule: the distinct references are loaded into a temporary
        /// table, and sign-on and sign-off users are read from the RELATIONS table, restricted to
        /// rows whose FROMREF starts with the step class id and a dash. Row references come from
        /// ARTIFACT, so the result lists object references, one per matching step in step-reference
        /// order; an object with two matching steps appears twice. The query runs at call time;
        /// only the projection is deferred.
        /// </summary>
        public static IEnumerable<AlfaReference> CheckExclusiveEditRights(AlfaModelSource ms, IEnumerable<AlfaReference> refs, AlfaReference anUserRef)
        {
            AlfaClass stepClass = ms.FindClassByName(ModelSourceConstants.WorkflowStep.CLASS_NAME);
            (string tableName, StringBuilder builder) = ms.DB.GetTemporaryTableQuery(refs.Distinct());
            builder.AppendLine(" SELECT WORKFLOWSTEP.ARTIFACT FROM WORKFLOWSTEP  WHERE (" +
                               "( EXCLUSIVEEDITRIGHTS = 1 " +
                               " AND  ARTIFACT IN (SELECT VALUE FROM " + tableName + ") AND " +
                               $" (WORKFLOWSTEP.REFSTR NOT IN (SELECT FROMREF FROM RELATIONS WHERE FROMREF LIKE '{stepClass.Id}-%' " +
                               $" AND PROPERTY ='SignOnUsers'  AND (TOREF ='{anUserRef}')) OR (WORKFLOWSTEP.REFSTR IN " +
                               $" (SELECT FROMREF FROM RELATIONS WHERE FROMREF LIKE '{stepClass.Id}-%' AND PROPERTY = 'SignOnUsers'  " +
                               $" AND (TOREF = '{anUserRef}')) AND WORKFLOWSTEP.REFSTR IN (SELECT FROMREF FROM RELATIONS WHERE FROMREF " +
                               $" LIKE '{stepClass.Id}-%' AND PROPERTY = 'SignOffUsers'  AND (TOREF = '{anUserRef}')))) " +
                               $" AND ((STATE) = '{AlfaWorkflowStep.States.Pending}' OR (STATE) = '{AlfaWorkflowStep.States.Entering}' OR (STATE) = '{AlfaWorkflowStep.States.Exiting}' " +
                               $" OR (STATE) = '{AlfaWorkflowStep.States.Expiring}' OR (STATE) = '{AlfaWorkflowStep.States.Refusing}'))) ORDER BY REFSTR;");
            var sql = builder.ToString();
            var ds = ms.GetDataSetSql(sql);
            ds.SetRowReferenceFromColumn("ARTIFACT");
            return ds.Rows.Select(row => row.Reference);
        }

        /// <summary>
        /// Sets workflow template as in plan.
        /// </summary>        
        /// <param name="ms">Model source to use.</param>
        /// <param name="aTempl">Reference to a design-time workflow template instance.</param>
        public static void SetStateToPlan(AlfaModelSource ms, AlfaReference aTempl)
        {
            // Loads the template instance for update and stores the Plan state inside its own
            // in-memory transaction, which commits only when both calls succeed.
            // AlfaWorkflowTemplate objects already loaded elsewhere keep their old State.
            bool commit = false;
            ms.StartInMemoryTransaction(true);
            try
            {
                ms.GetInstanceForUpdate(aTempl);
                ms.Context.PutValue(aTempl, ModelSourceConstants.WorkflowTemplate.STATE_ATTRIBUTE_NAME, AlfaWorkflowTemplate.States.Plan.ToString());                
                commit = true;
            }
            finally
            {
                ms.EndInMemoryTransaction(commit);
            }
        }

        /// <summary>
        /// Sets workflow template as retired.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="aTempl">Reference to a design-time workflow template instance.</param>
        public static void SetStateToRetired(AlfaModelSource ms, AlfaReference aTempl)
        {
            // Same pattern as SetStateToPlan, storing the Retired state.
            bool commit = false;
            ms.StartInMemoryTransaction(true);
            try
            {
                ms.GetInstanceForUpdate(aTempl);
                ms.Context.PutValue(aTempl, ModelSourceConstants.WorkflowTemplate.STATE_ATTRIBUTE_NAME, AlfaWorkflowTemplate.States.Retired.ToString());                
                commit = true;
            }
            finally
            {
                ms.EndInMemoryTransaction(commit);
            }
        }

        /// <summary>
        /// Activates a template after all templates it uses, depth first, through
        /// ms.WorkflowManager with validation on. doneTemplates records visited names, so each
        /// template is activated once per call chain and cycles end: if A uses B and B uses A, A is
        /// marked, B is visited, B finds A done and is activated, then A. A used template missing
        /// from designTemplates throws before the caller's template is activated.
        /// </summary>
        public void ActivateWorkflowTemplateWithUsedTemplates(AlfaWorkflowTemplate templ, AlfaStrArray doneTemplates)
        {           
            if (doneTemplates.Contains(templ.Name))
            {
                return;
            }
            doneTemplates.Add(templ.Name);
            AlfaStrArray usedTemplates = new AlfaStrArray();
            templ.GetAllUsedTemplates(usedTemplates);
            for (int i = 0; i < usedTemplates.Count; i++)
            {
                AlfaWorkflowTemplate usedTempl = designTemplates.FindByName(usedTemplates[i]);
                if (usedTempl == null)
                {
                    throw new AlfaSolutionException(Tr.Translate("Workflow template (design template) cannot be found."));
                }
                ActivateWorkflowTemplateWithUsedTemplates(usedTempl, doneTemplates);
            }
            ms.WorkflowManager.ActivateTemplate(templ, true);            
        }

        /// <summary>
        /// Activates the design-time workflow template referenced by specified instance reference.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="baseTemplRef">Reference to a design-time workflow template instance.</param>
        /// <param name="bValidate">Whether to validate the design time template.</param>
        /// <returns>A new instance of AlfaWorkflowTemplate referencing the activated run-time workflow template.</returns>
        public static AlfaWorkflowTemplate ActivateTemplate(AlfaModelSource ms, AlfaReference baseTemplRef, bool bValidate)
        {
            // Loads all templates into a fresh manager, finds the one with the given reference and
            // activates it there; an unknown reference throws.
            AlfaWorkflowManager manager = new AlfaWorkflowManager(ms);
            manager.ReadFromDatabase();
            AlfaWorkflowTemplate aDesignTempl = manager.DesignTimeTemplates.FindByReference(baseTemplRef);
            if (aDesignTempl == null)
            {
                throw new AlfaSolutionException(Tr.Translate("Workflow template (design template) cannot be found."));
            }
            return manager.ActivateTemplate(aDesignTempl, bValidate);
        }


        /// <summary>
        /// Activates the design-time workflow template.
        /// </summary>
        /// <param name="aDesignTempl">Reference to a design-time workflow.</param>
        /// <param name="bValidate">Whether to validate the design time template.</param>
        /// <returns>A new instance of AlfaWorkflowTemplate referencing the activated run-time workflow template.</returns>
        public AlfaWorkflowTemplate ActivateTemplate(AlfaWorkflowTemplate aDesignTempl, bool bValidate)
        {
            // With bValidate, all validation errors are thrown together before anything is
            // written.
            if (bValidate)
            {
                AlfaStrArray errorList = new AlfaStrArray();
                aDesignTempl.Validate(ms, errorList);
                if (errorList.Count > 0)
                {
                    throw new AlfaSolutionException(errorList.ToText());
                }
            }
            // The old state is kept so the in-memory template can be put back when the transaction
            // does not commit.
            AlfaWorkflowTemplate.States oldState = aDesignTempl.State;
            bool commit = false;
            ms.StartInMemoryTransaction(true);
            try
            {
                // The design-time instance is loaded for update before its state is set to Active,
                // both in memory and in the database.
                ms.GetInstanceForUpdate(aDesignTempl.Reference);
                aDesignTempl.State = AlfaWorkflowTemplate.States.Active;
                ms.Context.PutValue(aDesignTempl.Reference, ModelSourceConstants.WorkflowTemplate.STATE_ATTRIBUTE_NAME, AlfaWorkflowTemplate.States.Active.ToString());
                AlfaWorkflowTemplate baseWF=PrepareTemplate(aDesignTempl);
                AlfaWorkflowTemplate existingTempl = ReadCurrentRunTimeTemplate(ms, aDesignTempl.Reference);
                // When the newest snapshot equals the prepared copy, no new snapshot is written
                // and the existing one is returned; the commit still stores the Active state.
                // Reactivating an unchanged template therefore reuses its run-time reference.
                if (existingTempl != null && XmlSerializableUtils.Equals(existingTempl, baseWF))
                {
                    commit = true;
                    return existingTempl;
                }
                // Otherwise a new run-time instance stores name, timestamp, XML and the
                // design-time reference, and the returned copy carries the new run-time reference.
                // The DateTime.Now timestamp is the value whose maximum ReadCurrentRunTimeTemplate
                // later selects.
                AlfaInstance anInst = ms.Context.CreateInstance($"{ModelSourceConstants.Workflow.RUN_TIME_TEMPLATE_CLASS_NAME}");
                baseWF.Reference = anInst.Reference;
                anInst.PutValue(ModelSourceConstants.WorkflowTemplate.NAME_ATTRIBUTE_NAME, baseWF.Name);
                anInst.PutValue(ModelSourceConstants.Workflow.RUN_TIME_TIMESTAMP_ATTRIBUTE_NAME, DateTime.Now);
                string workflowXmlDef = XmlSerializableUtils.WriteXml(baseWF);
                anInst.PutValue(ModelSourceConstants.WorkflowTemplate.XMLDEF_ATTRIBUTE_NAME, workflowXmlDef);
                anInst.PutValue(ModelSourceConstants.Workflow.RUN_TIME_TEMPLATE_TEMPLATE_ATTRIBUTE_NAME, aDesignTempl.Reference.ToString());
                commit = true;
                return baseWF;
            }
            finally
            {
                // Ends the transaction on every path; when an exception left commit false, the
                // in-memory state goes back to its old value.
                ms.EndInMemoryTransaction(commit);
                if (!commit)
                {
                    aDesignTempl.State = oldState;
                }
            }            
        }

        /// <summary>
        /// Builds the run-time version of a design-time template: an XML copy whose step templates
        /// take their notification settings from the template-level notification. The step list is
        /// then cleared and refilled with the same step objects in the same order.
        /// </summary>
        private AlfaWorkflowTemplate PrepareTemplate(AlfaWorkflowTemplate baseWF)
        {
            //Create copy
            AlfaWorkflowTemplate copWF = new AlfaWorkflowTemplate();
            XmlSerializableUtils.Copy(baseWF, AlfaWorkflowTemplate.XMLTAG_TEMPLATE_INSTANCE, copWF);
            //Set notifications
            AlfaWorkflowStepTemplateArray toDelSteps = new AlfaWorkflowStepTemplateArray();
            toDelSteps.AddRange(copWF.StepTemplates);
            for (int i = 0; i < copWF.StepTemplates.Count; i++)
            {
                copWF.StepTemplates[i].Notification.SetFromWorkflow(copWF.Notification);
            }

            copWF.StepTemplates.Clear();
            copWF.StepTemplates.AddRange(toDelSteps);
            return copWF;
        }

      

        /// <summary>
        /// Starts all automatical workflows accordingly to a specified workflow template.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="designTempl">Workflow template with the information to trigger the workflows.</param>
        /// <param name="logWriter">Log writer to write log strings.</param>
        /// <param name="created">The list of created workflows.</param>
        /// <param name="bValidateTrans">Checks whether there is not an active transaction.</param>
        /// <param name="initiatiorRef">Reference to the installation procedure.</param>
        public static void StartAutomaticalWorkflows(AlfaModelSource ms, AlfaWorkflowTemplate designTempl, IAlfaLogWriter logWriter, AlfaRefArray created, bool bValidateTrans = true, AlfaReference initiatiorRef = null)
        {
            // Starts workflows for every object found by the template's queries. An open
            // transaction throws when bValidateTrans is set. For the other checks (automatic start
            // configured, template Active, at least one query), with a log writer a failure is
            // written, as a verbose-only warning for the first two and always as an error for the
            // query, and the method returns; without a writer it throws.
            int auxCount = 0;
            int sourceCount = 0;
            // & evaluates both operands, which for two plain booleans gives the same result as &&.
            if (ms.GetActiveTransaction() != null & bValidateTrans)
            {
                throw new AlfaSolutionException(Tr.Translate("The workflow cannot be started because a transaction is already open."));
            }
            string wftTemplHead = String.Format(Tr.Translate("Workflow Template {0}"), designTempl.Name);
            if (!designTempl.AutomaticalStart)
            {
                string logStr = $"{wftTemplHead}: " + Tr.Translate("The automatic start of workflows has not been configured");
                if (logWriter != null)
                {
                    if (logWriter.IsVerboseMode)
                    {
                        logWriter.WriteWarning(logStr);
                    }
                    return;
                }
                throw new AlfaSolutionException(logStr);
            }

            if (designTempl.State != AlfaWorkflowTemplate.States.Active)
            {
                string logStr = $"{wftTemplHead}: " + String.Format(Tr.Translate("No workflows have been initiated because the workflow template is set to {0}."), designTempl.State);
                if (logWriter != null)
                {
                    if (logWriter.IsVerboseMode)
                    {
                        logWriter.WriteWarning(logStr);
                    }
                    return;
                }
                throw new AlfaSolutionException(logStr);
            }


            if (designTempl.BaseObjectsSql == "" && designTempl.SourceObjectsSql == "")
            {
                string logStr = $"{wftTemplHead}: " + Tr.Translate("A query to find objects has not been configured");
                if (logWriter != null)
                {
                    logWriter.WriteError(logStr);
                    return;
                }
                throw new AlfaSolutionException(logStr);
            }

            
            // Owner precedence is the initiator reference, then the template owner, then the
            // current user: with a null initiator and an empty template owner, the workflows are
            // owned by ms.User.
            AlfaReference owner = AlfaReference.Empty;
            if (!AlfaReference.IsNullOrEmpty(initiatiorRef))
            {
                owner = initiatiorRef;
            }
            if (owner.IsEmpty)
            {
                owner = designTempl.Owner;
            }
            if (owner.IsEmpty)
            {
                owner = ms.User.Reference;
            }
            
            // Objects of the base query become existing target objects of new workflows through
            // CreateForExistingObject; a failure for one object is logged only in verbose mode and
            // does not stop the others.
            if (!String.IsNullOrEmpty(designTempl.BaseObjectsSql))
            {
                AlfaDataSet objects = AlfaWorkflowManager.GetObjectsByQuery(ms, designTempl.BaseObjectsSql);
                if (logWriter != null)
                {
                    if (logWriter.IsVerboseMode)
                    {
                        string logStr = $"{wftTemplHead}: " + String.Format(Tr.Translate("{0} objects found by the base object query."), objects.Count);
                        logWriter.WriteInfo(logStr);
                    }
                }
                for (int i = 0; i < objects.Count; i++)
                {
                    AlfaWorkflow workflow = null;
                    try
                    {
                        workflow = new AlfaWorkflow(ms);
                        workflow.CreateForExistingObject(designTempl, objects[i].Reference, owner, AlfaReference.Empty, true);
                        // The created list belongs to the caller and is only appended to, so one
                        // list can gather workflows from several templates.
                        created.Add(workflow.Reference);
                        auxCount++;
                    }
                    catch (Exception e)
                    {
                        if (logWriter != null)
                        {
                            if (logWriter.IsVerboseMode)
                            {
                                logWriter.WriteError($"{wftTemplHead}: " + e.Message);
                            }
                        }
                    }
                }
                if (logWriter != null)
                {
                    if (logWriter.IsVerboseMode)
                    {
                        string logStr = $"{wftTemplHead}: " + String.Format(Tr.Translate("{0} workflows created by the base object query."), auxCount);
                        logWriter.WriteInfo(logStr);
                    }
                }
            }

            // Objects of the source query start workflows through CreateForNewObject, with the
            // object as source; counting and error handling match the base query.
            if (!String.IsNullOrEmpty(designTempl.SourceObjectsSql))
            {
                AlfaDataSet objects = AlfaWorkflowManager.GetObjectsByQuery(ms, designTempl.SourceObjectsSql);
                if (logWriter != null)
                {
                    if (logWriter.IsVerboseMode)
                    {
                        string logStr = $"{wftTemplHead}: " + String.Format(Tr.Translate("{0} objects found by the source object query."), objects.Count);
                        logWriter.WriteInfo(logStr);
                    }
                }
                for (int i = 0; i < objects.Count; i++)
                {
                    AlfaWorkflow workflow = null;
                    try
                    {
                        workflow = new AlfaWorkflow(ms);
                        workflow.CreateForNewObject(designTempl, objects[i].Reference, AlfaReference.Empty, owner, AlfaReference.Empty, true);
                        created.Add(workflow.Reference);
                        sourceCount++;
                    }
                    catch (Exception e)
                    {
                        if (logWriter != null)
                        {
                            if (logWriter.IsVerboseMode)
                            {
                                logWriter.WriteError($"{wftTemplHead}: " + e.Message);
                            }
                        }
                    }
                }                
                if (logWriter != null)
                {
                    if (logWriter.IsVerboseMode)
                    {
                        string logStr = $"{wftTemplHead}: " + String.Format(Tr.Translate("{0} workflows created by the source object query."), sourceCount);
                        logWriter.WriteInfo(logStr);
                    }
                }
            }
            if (logWriter != null)
            {
                // The total is logged regardless of verbosity: 3 workflows from the base query and
                // 2 from the source query are reported as 5 created.
                string logStr = $"{wftTemplHead}: " + String.Format(Tr.Translate("{0} workflows created"), (auxCount + sourceCount));
                logWriter.WriteInfo(logStr);
            }
        }

        /// <summary>
        /// Cancels all running workflows of a specified workflow template according to a specified rule:
        /// a) workflows that target the same object b) workflows that initiated from the same source c) workflows that was launched by the same owner.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="designTempl">Workflow template with the information about the workflows to cancel.</param>
        /// <param name="aObject">Reference to a workflow target object.</param>
        /// <param name="aOwner">Reference to a workflow operation executor.</param>        
        public static void CancelRunningWorkflowsForExistingObject(AlfaModelSource ms, AlfaWorkflowTemplate designTempl, AlfaReference aObject, AlfaReference aOwner)
        {
            // Withdraws workflows of this template that were started from aObject, restricted to
            // those owned by aOwner when one is given. Any failure is logged and rethrown as
            // AlfaSolutionException carrying only the message.
            try
            {
                AlfaSql sql = new AlfaSql(ModelSourceConstants.Workflow.CLASS_NAME, $"{ModelSourceConstants.Workflow.STATE_ATTRIBUTE_NAME},{ModelSourceConstants.Workflow.ARTIFACT_ATTRIBUTE_NAME}");              
                sql.Where = "(AND ";
                if (!AlfaReference.IsNullOrEmpty(aOwner))
                {
                    sql.Where += $" {ModelSourceConstants.Workflow.OWNER_ATTRIBUTE_NAME}" + " Contains '" + aOwner + "' ";
                }
                // Conditions use prefix form: with an owner the Where reads (AND <owner> Contains
                // '<owner ref>' <source> Contains '<object>' <template> Contains '<template ref>'
                // ), and without one the owner term is left out.
                sql.Where += $"{ModelSourceConstants.Workflow.SOURCE_ARTIFACT_ATTRIBUTE_NAME}" + " Contains '" + aObject + "' " +
                             $"{ModelSourceConstants.Workflow.TEMPLATE_ATTRIBUTE_NAME}" + " Contains '" + designTempl.Reference + "' )";
                int auxCount = 0;
                AlfaDataSet running = ms.GetDataSet(sql);
                if (running.Count > 0)
                {
                    for (int i = 0; i < running.Count; i++)
                    {
                        AlfaReference artifact = running.GetReference(i, ModelSourceConstants.Workflow.ARTIFACT_ATTRIBUTE_NAME);
                        sql = new AlfaSql(ModelSourceConstants.WorkflowStep.CLASS_NAME, $"{ModelSourceConstants.WorkflowStep.NEW_ARTIFACT_ATTRIBUTE_NAME},{ModelSourceConstants.WorkflowStep.START_STEP_ATTRIBUTE_NAME}," +
                            $"{ModelSourceConstants.WorkflowStep.ARTIFACT_ATTRIBUTE_NAME}," +
                                              $"{ModelSourceConstants.WorkflowStep.PREVIOUS_STEP_ATTRIBUTE_NAME},{ModelSourceConstants.Workflow.NAME_ATTRIBUTE_NAME}," +
                                              $"{ModelSourceConstants.WorkflowStep.STATE_ATTRIBUTE_NAME}," +
                                              $"{ModelSourceConstants.WorkflowStep.LAST_ERROR_ATTRIBUTE_NAME}," +
                                              $"{ModelSourceConstants.Workflow.SIGN_ON_USERS_ATTRIBUTE_NAME}," +
                                              $"{ModelSourceConstants.Workflow.SIGN_OFF_USERS_ATTRIBUTE_NAME}," +
                                              $"{ModelSourceConstants.WorkflowStep.CAPTION_ATTRIBUTE_NAME}," +
                                              $"{ModelSourceConstants.WorkflowStep.DUE_DATE_ATTRIBUTE_NAME}," +
                                              $"{ModelSourceConstants.WorkflowStep.REMINDER_FREQUENCE_ATTRIBUTE_NAME}," +
                                              $"{ModelSourceConstants.Workflow.SIGN_ON_USER_GROUPS_ATTRIBUTE_NAME}," +
                                              $"{ModelSourceConstants.Workflow.SIGN_OFF_USER_GROUPS_ATTRIBUTE_NAME}");
                        // Looks for steps of this workflow still in Pending, Error, Entering,
                        // Exiting, Expiring, Refusing, Suspended or Withdrawn.
                        sql.Where = "(AND Workflow" + " CONTAINS " + running[i].Reference.ToSqlString() + " ";
                        //Pregunto si las pasos tine un estado menos final
                        sql.Where += "(OR State" + " = '" + AlfaWorkflowStep.States.Pending + "'" +
                                      " State" + " = '" + AlfaWorkflowStep.States.Error + "'" +
                                      " State" + " = '" + AlfaWorkflowStep.States.Entering + "'" +
                                      " State" + " = '" + AlfaWorkflowStep.States.Exiting + "'" +
                                      " State" + " = '" + AlfaWorkflowStep.States.Expiring + "'" +
                                      " State" + " = '" + AlfaWorkflowStep.States.Refusing + "'" +
                                      " State" + " = '" + AlfaWorkflowStep.States.Suspended + "'" +
                                      " State" + " = '" + AlfaWorkflowStep.States.Withdrawn + "'";
                        sql.Where += "))";

                        AlfaDataSet steps = ms.GetDataSet(sql);
                        // Control que se desea retirar aunque no tenga pasos sin finalizar
                        if (steps.Count <= 0 && running.GetString(i, ModelSourceConstants.Workflow.STATE_ATTRIBUTE_NAME) != AlfaWorkflow.States.Running.ToString())
                        {
                            continue;
                        }

                       
                        // The workflow object is filled from the query results instead of being
                        // read back, with the state forced to Running and the owner set to aOwner,
                        // which can be empty.
                        AlfaWorkflow workflow = new AlfaWorkflow(ms);
                        workflow.Reference = running[i].Reference;
                        workflow.Artifact = artifact;
                        workflow.SourceArtifact = aObject;
                        workflow.Owner = aOwner;
                        workflow.State = AlfaWorkflow.States.Running;
                        workflow.Template = designTempl;

                        workflow.WithdrawWorkflow();
                        auxCount++;
                    }                    
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                throw new AlfaSolutionException(e.Message);
            }
        }

        /// <summary>
        /// Starts a workflow of an specific template for the specified existing object.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="designTempl">Workflow template with the information to trigger the workflow.</param>
        /// <param name="aRef">Reference to a workflow target object.</param>
        /// <param name="aResponsible">Workflow operation executor.</param>        
        public static void StartWorkflowForExistingObject(AlfaModelSource ms, AlfaWorkflowTemplate designTempl, AlfaReference aRef, AlfaReference aResponsible)
        {
            // Starts one workflow for an existing object. An inactive template throws; an empty
            // aRef starts nothing and returns quietly. The owner falls back from aResponsible to
            // the template owner and then to the current user, and a start failure is logged and
            // rethrown with the template header.
            int auxCount = 0;
            string wftTemplHead = String.Format(Tr.Translate("Workflow Template {0}"), designTempl.Name);
            if (designTempl.State != AlfaWorkflowTemplate.States.Active)
            {                
                throw new AlfaSolutionException(wftTemplHead + ": " + String.Format(Tr.Translate("No workflows have been initiated because the workflow template is set to {0}."), designTempl.State));                
            }

            AlfaReference owner = aResponsible;
            if (owner.IsEmpty)
            {
                owner = designTempl.Owner;
            }
            if (owner.IsEmpty)
            {
                owner = ms.User.Reference;
            }

            if (!AlfaReference.IsNullOrEmpty(aRef))
            {
                try
                {
                    AlfaWorkflow workflow = new AlfaWorkflow(ms);
                    workflow.CreateForExistingObject(designTempl, aRef, owner, AlfaReference.Empty, true);
                    auxCount++;
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    throw new AlfaSolutionException(wftTemplHead + ": " + e.Message);
                }
            }           
        }

        /// <summary>
        /// Executes a specific SQL string and returns a result data set.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="aSql">The specific SQL string.</param>
        public static AlfaDataSet GetObjectsByQuery(AlfaModelSource ms, string aSql)
        {
            // Runs a template's object query through GeneralQueryExecutor;
            // StartAutomaticalWorkflows uses each returned row's reference as target or source
            // object.
            GeneralQueryExecutor generalQ = new GeneralQueryExecutor(ms);
            return generalQ.ExecuteQuery(aSql);
        }



        /// <summary>
        /// Automatically closes workflow steps (if applicable) of a specified workflow.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="aWorkflow">Reference to a workflow.</param>
        public static ErrorState AutoExitStep(AlfaModelSource ms, AlfaWorkflow aWorkflow)
        {
            // Closes the current steps of a running workflow when their templates allow automatic
            // closure and their postconditions hold, refusing to run in an open transaction. The
            // returned state describes the last step handled: a lock failure, a step that may not
            // close automatically, or failed postconditions end the method at that step, leaving
            // later steps unprocessed.
            if (ms.GetActiveTransaction() != null)
            {
                throw new AlfaSolutionException(Tr.Translate("Operation cannot be started in an open transaction."));
            }
            ErrorState retVal = new ErrorState();
            if (aWorkflow.State != AlfaWorkflow.States.Running)
            {
                retVal.SetError(Tr.Translate("Workflow is not running"));

                return retVal;
            }

            AlfaWorkflowStepArray steps = aWorkflow.ReadCurrentSteps(false);
            if (steps.Count == 0)
            {
                retVal.SetInfo(Tr.Translate("There are no current workflow steps available that need to be automatically closed."));
                return retVal;
            }
            AlfaReference anUserEx = ms.User.Reference;
            for (int i = 0; i < steps.Count; i++)
            {
                AlfaWorkflowStep step = steps[i];
                string artifactStr = step.Artifact.ToRefString();

                try
                {
                    // Each step is locked for the current user before it is checked; the finally
                    // block below unlocks it on every path, including the early returns.
                    AlfaWorkflow.LockStep(ms, anUserEx, step.Reference, true);
                }
                catch (Exception e)
                {
                    string excMsg = String.Format(Tr.Translate("Workflow {0} workflow step {1} target object {2}: {3}."), aWorkflow.Name, step.Name, artifactStr, e.Message);
                    retVal.SetError(excMsg);
                    return retVal;
                }
                try
                {
                    if (!aWorkflow.Template.StepTemplates.FindByName(step.Name).AllowAutomaticClosure)
                    {
                        retVal.SetInfo(Tr.Translate("Automatic closure of the workflow step is not allowed."));
                        return retVal;
                    }
                    // Postconditions are checked before closing, so a failing check returns its
                    // error without ExitStep being called.
                    retVal = aWorkflow.CheckPostconditions(step);
                    if (retVal.IsError)
                    {
                        return retVal;
                    }
                    string exitMessage = String.Format(Tr.Translate("The workflow {0} with workflow step {1} has been closed automatically."), aWorkflow.Name, step.Name);
                    retVal = aWorkflow.ExitStep(step, exitMessage, true);
                    if (!retVal.IsError)
                    {
                        retVal.SetInfo(exitMessage);
                    }
                }
                catch (Exception e)
                {
                    // An exception is stored in retVal, and the loop moves on to the next step.
                    retVal.Set(e);
                }
                finally
                {
                    AlfaWorkflow.UnlockStep(ms, step.Reference);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Rescans operators responsibility for all current workflow steps of a specified workflow.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="aWorkflowRef">Reference to a workflow.</param>
        /// <param name="iRescannedStepsCount">The list of rescanned workflow steps.</param>
        /// <param name="aMode">Workflow responsibility rescan mode.</param>
        public static ErrorState RescanCurrentStepsResponsibility(AlfaModelSource ms, AlfaReference aWorkflowRef, ref int iRescannedStepsCount, WorkflowRescanModes aMode)
        {
            // Recomputes who is responsible for each current step of one workflow, notifies newly
            // added users, and closes pending steps that are now fully signed. The workflow is
            // locked for the current user throughout and unlocked in the outer finally; a lock
            // failure returns an error before anything else happens.
            ErrorState retVal = new ErrorState();
            AlfaReference anUserEx = ms.User.Reference;
            AlfaWorkflow aWorkflow;
            try
            {
                AlfaWorkflow.LockWorkflow(ms, anUserEx, aWorkflowRef, AlfaWorkflow.States.None);
            }
            catch (Exception e)
            {
                retVal.SetError($"Workflow {aWorkflowRef}: " + e.Message);
                return retVal;
            }

            try
            {
                bool bCommit = false;

                aWorkflow = AlfaWorkflow.ReadWorkflow(ms.Context, aWorkflowRef);
                //lista de pasos actuales
                AlfaWorkflowStepArray steps = aWorkflow.ReadCurrentSteps(true);

                // All rescans share one in-memory transaction. bCommit turns true after each
                // successful rescan call, so when a later step throws, the error is returned but
                // the earlier rescans are still committed.
                ms.StartInMemoryTransaction(true);
                try
                {
                    // The count reported back is the number of current steps, set before any
                    // rescan and independent of how many succeed.
                    iRescannedStepsCount = steps.Count;
                    for (int i = 0; i < steps.Count; i++)
                    {
                        AlfaWorkflowStep step = steps[i];
                        AlfaRefArray added = new AlfaRefArray();
                        AlfaRefArray removed = new AlfaRefArray();
                        AlfaRefArray deniedToDoExRights = new AlfaRefArray();
                        aWorkflow.RescanStepResponsibility(step, removed, deniedToDoExRights, added, aMode);
                        bCommit = true;
                        int notificationsCount = 0;
                        if (added.Count > 0)
                        {
                            // Steps entered from a refusal use the refuse-specific e-mail template
                            // when one is set, otherwise the normal enter-step template.
                            string notificationEmailTmpl = step.Template.EMailTemplateByEnterStep;
                            if (step.enterFromRefuse && step.Template.EMailTemplateByEnterStepFromRefuse != "")
                                notificationEmailTmpl = step.Template.EMailTemplateByEnterStepFromRefuse;
                            EMailInfoArray notifications = aWorkflow.CreateNotifications(step, AlfaReference.Empty, added, null, null,
                                                                                                                                    "", notificationEmailTmpl);
                            notificationsCount = notifications.Count;
                            if (notifications.Count > 0)
                            {
                                aWorkflow.SendEMails(notifications);
                            }
                            // NOTIFICACIONES A CC,BCC
                            for (int ii = 0; ii < step.Template.Actions.Count; ii++)
                            {
                                // Each notification action on StepEntered sends one more set of
                                // mails: its query supplies recipients, limited to users just
                                // added, and its CC and BCC queries supply copy recipients.
                                // ccUsers holds e-mail addresses of added users that also appear
                                // among the action query's e-mail values.
                                AlfaWorkflowStepAction action = step.Template.Actions[ii];
                                if (action.Type == AlfaWorkflowStepAction.Types.Notification &&
                                    action.EventType == AlfaWorkflowEvent.Types.StepEntered)
                                {
                                    AlfaDataSet ccTo = aWorkflow.ExecuteQuery(action.Sql, step.Artifact, step);
                                    AlfaRefArray dest = ccTo.GetRowsReferences();
                                    dest = dest.Intersection(added);
                                    AlfaStrArray destEmail = ccTo.GetAllEmailValues();
                                    AlfaStrArray ccUsers = new AlfaStrArray();
                                    // SI algún usuario no tiene email, intentamos con el email del cc,bcc
                                    if (destEmail != null && destEmail.Count > 0)
                                    {
                                        for (int j = 0; j < added.Count; j++)
                                        {
                                            AlfaUser aux = ms.UserManager.ReadUser(added[j]);
                                            if (!String.IsNullOrEmpty(aux.EMail) && destEmail.Contains(aux.EMail))
                                                ccUsers.Add(aux.EMail);
                                        }
                                    }
                                    // CC
                                    AlfaDataSet ccCc = aWorkflow.ExecuteQuery(action.CcSql, step.Artifact, step);
                                    AlfaRefArray ccCcs = ccCc.GetRowsReferences();
                                    AlfaStrArray ccCcsEmails = ccCc.GetAllEmailValues();
                                    // BCC
                                    AlfaDataSet ccBcc = aWorkflow.ExecuteQuery(action.BccSql, step.Artifact, step);
                                    AlfaRefArray ccBccs = ccBcc.GetRowsReferences();
                                    AlfaStrArray ccBccsEmails = ccBcc.GetAllEmailValues();
                                    notifications = aWorkflow.CreateNotifications(step, AlfaReference.Empty,
                                    dest, ccCcs, ccBccs, "", notificationEmailTmpl, ccUsers,
                                    ccCcsEmails, ccBccsEmails);
                                    notificationsCount += notifications.Count;
                                    if (notifications.Count > 0)
                                    {
                                        aWorkflow.SendEMails(notifications);
                                    }
                                }
                            }

                            string targetArtifact = step.Artifact.ToRefString();
                            string infoStr = String.Format(Tr.Translate("The responsibilities for the workflow {0} workflow step {1} target object {2} have been rescanned: {3} users added, {4} users removed, {5} notifications generated."), aWorkflow.Name, step.Name, targetArtifact, removed.Count, deniedToDoExRights.Count, notificationsCount);
                            retVal.SetInfo(infoStr);
                        }
                    }
                }
                catch (Exception e)
                {
                    retVal.SetError($"Workflow {aWorkflowRef}: " + e.Message + "\r\n" + e.StackTrace);
                }
                finally
                {
                    ms.EndInMemoryTransaction(bCommit);
                }

                //Se chequea por si alguno que tiene respondable se puede mover de estado
                steps = aWorkflow.ReadCurrentSteps(true);
                for (int i = 0; i < steps.Count; i++)
                {
                    //se controla solo los de estado pending no migrated ni abiertos, solo para estos se puede saber si se puede Entrar o seguir al paso siguiente
                    AlfaWorkflowStep aux = steps[i];
                    if (aux.State == AlfaWorkflowStep.States.Pending)
                    {
                        bool bCanClose = false;
                        // Only the two confirmation types below can close a step; any other type
                        // leaves bCanClose false.
                        switch (aux.Template.ConfirmationType)
                        {
                            //confirmation type allusers : confirma que todos los responsables firmen
                            case AlfaWorkflowStepTemplate.ConfirmTypes.AllUsers:
                                // Example: sign-on users A and B with only A signed off leave B in
                                // the difference, so the step stays open.
                                bCanClose = aux.SignOnUsers.Difference(aux.SignOffUsers).Count == 0;
                                break;
                            case AlfaWorkflowStepTemplate.ConfirmTypes.SingleUserOfEachUserGroup:
                                //porque al menos firma alguien de cada grupo de responsables. (y ningún usuario responsable directo falta firmar)
                                //controlar que no haya grupos de responsables sin firmar y que no haya firmas de usuarios que no pertenescan a grupos de responsables
                                //por los usuarios, los usuarios responsables directos deben estar todos firmados
                                bCanClose = aux.SignOnUserGroups.Difference(aux.SignOffUserGroups).Count == 0 &&
                                                          aux.SignOnUsers.Difference(aux.SignOffUsers).Count == 0;
                                break;
                        }
                        // A closable step is exited only if its postconditions still pass;
                        // otherwise it is left as it is.
                        if (bCanClose)
                        {
                            // control de pasos a cerrar, puede que se haya pasado a error
                            if (!aWorkflow.CheckPostconditions(steps[i]).IsError)
                                aWorkflow.ExitStep(steps[i], "", true);
                        }
                    }
                }
                   
            }
            finally
            {
                AlfaWorkflow.UnlockWorkflow(ms, aWorkflowRef);
            }

            return retVal;
        }


        /// <summary>
        /// Checks the compliance of workflows with respect to expiration dates and generates notifications (if configured) related to reminds and expiration dates.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        public static ErrorState CheckPerformanceDuration(AlfaModelSource ms, AlfaWorkflow aWorkflow)
        {
            // Checks one running workflow's current steps against their due dates: steps not yet
            // due may get a reminder today, overdue steps are expired. It refuses to run inside an
            // open transaction and returns an error for a workflow that is not running or has no
            // current steps.
            AlfaWorkflowTemplate templ = aWorkflow.Template;
            ErrorState retVal = new ErrorState();
            if (ms.GetActiveTransaction() != null)
            {
                throw new AlfaSolutionException(Tr.Translate("The workflow cannot be started because a transaction is already open."));
            }
            if (aWorkflow.State != AlfaWorkflow.States.Running)
            {
                string erroMsg = Tr.Translate("Workflow is not running");
                retVal.SetError(erroMsg);
                return retVal;
            }
            AlfaWorkflowStepArray steps = aWorkflow.ReadCurrentSteps(true);
            if (steps.Count == 0)
            {
                retVal.SetError(Tr.Translate("There are no current workflow steps available in order to check performance."));
                return retVal;
            }
            for (int i = 0; i < steps.Count; i++)
            {
                AlfaWorkflowStep step = steps[i];
                // DateTime.Today has no time part, and the reminder dates below are truncated with
                // .Date, so equality compares calendar days.
                DateTime now = DateTime.Today;
                string artifactStr = ms.Context.GetInstanceImage(step.Artifact);
                bool sentNotifications = false;
                // Comprobación de recordatorios 
                if (now <= step.DueDate || step.DueDate == DateTime.MinValue)
                {
                    //Si la recurrencia de recordatorios es valida avanzo comprobando si ya es momento del primer recordatorio
                    if (step.ReminderFrequence != Int32.MinValue)
                    {
                        string aux = "";
                        AlfaWorkflowStepTemplate stepTempl = templ.StepTemplates.FindByName(step.Name);
                        if (stepTempl == null)
                        {
                            retVal.SetError(String.Format(Tr.Translate("The workflow template {0} has not been found."), step.Name));
                            return retVal;
                        }
                        // Reminders need a reminder e-mail template, a positive start offset and a
                        // positive frequency in the step template, and at least one responsible
                        // user who has not signed off yet.
                        if (stepTempl.EMailTemplateByReminder != "" && stepTempl.ReminderStart > 0 &&
                                stepTempl.ReminderFrequence > 0)
                        {
                            AlfaRefArray signOnUsers = new AlfaRefArray(step.SignOnUsers);
                            AlfaRefArray signOffUsers = new AlfaRefArray(step.SignOffUsers);
                            AlfaRefArray r = signOnUsers.Difference(signOffUsers);
                            if (r.Count > 0)
                            {
                                DateTime start = ms.Context.GetDateTimeValue(step.Reference, "Start").Date;
                                DateTime dueDate = ms.Context.GetDateTimeValue(step.Reference, "DueDate").Date;
                                DateTime reminder = start.AddDays(stepTempl.ReminderStart).Date;
                                // Walks the reminder schedule, start plus ReminderStart and then
                                // every ReminderFrequence days, while not past today and within
                                // the due date, or without limit when the step has no due date.
                                // Example: start day 0, offset 2, frequency 3 gives days 2, 5, 8;
                                // today day 8 with due day 10 sends on day 8, while today day 7
                                // sends nothing.
                                while (now >= reminder && (reminder <= dueDate || (step.DueDate == DateTime.MinValue)))
                                {
                                    if (now == reminder)
                                    {
                                        EMailInfoArray notifications = aWorkflow.CreateNotifications(step, AlfaReference.Empty, r, null, null, "", stepTempl.EMailTemplateByReminder);
                                        if (notifications.Count > 0)
                                        {
                                            aWorkflow.SendEMails(notifications);
                                            sentNotifications = true;
                                        }
                                        // Besides the pending users, the workflow owner and
                                        // initiator get the reminder alert template; the loop then
                                        // stops, since at most one schedule date can equal today.
                                        AlfaRefArray toWho = new AlfaRefArray();
                                        toWho.Add(aWorkflow.Owner);
                                        toWho.Adjoin(aWorkflow.Initiator);
                                        notifications = aWorkflow.CreateNotifications(step, AlfaReference.Empty, toWho, null, null, "", stepTempl.EMailTemplateByReminderAlert);
                                        if (notifications.Count > 0)
                                        {
                                            aWorkflow.SendEMails(notifications);
                                            sentNotifications = true;
                                        }
                                        break;
                                    }
                                    reminder = reminder.AddDays(stepTempl.ReminderFrequence);
                                }
                            }
                        }

                        // An info line is added for every step that has a reminder frequency,
                        // saying whether a reminder was sent.
                        if (sentNotifications)
                        {
                            aux = String.Format(Tr.Translate("Reminder notification for workflow {0} workflow step {1} target object {2} has been generated."), aWorkflow.Name, step.Name, artifactStr);
                        }
                        else
                        {
                            aux = String.Format(Tr.Translate("The reminder notification for workflow {0} workflow step {1} target object {2} has not been generated."), aWorkflow.Name, step.Name, artifactStr);
                        }
                        retVal.SetInfo(aux);
                    }
                }
                else
                {
                    // Overdue steps are locked before expiring; a lock failure returns an error
                    // and leaves the remaining steps unchecked.
                    AlfaReference anUserEx = ms.User.Reference;
                    string errStr = "";
                    try
                    {
                        AlfaWorkflow.LockStep(ms, anUserEx, step.Reference, true);
                    }
                    catch (Exception e)
                    {
                        errStr = String.Format(Tr.Translate("Workflow {0} workflow step {1} target object {2}: {3}."), aWorkflow.Name, step.Name, artifactStr, e.Message);
                        retVal.SetError(errStr);
                        return retVal;
                    }
                    try
                    {
                        errStr = String.Format(Tr.Translate("Workflow {0} workflow step {1} target object {2} has expired."), aWorkflow.Name, step.Name, artifactStr);
                        aWorkflow.ExpireStep(step);
                        // continue inside try still runs the finally block, so the expiry message
                        // is recorded and the step unlocked before the next step.
                        continue;
                    }
                    catch (Exception e)
                    {
                        // On failure the message reads as expired followed by the exception text;
                        // both paths report it as info.
                        errStr = errStr + " " + e.Message;
                    }
                    finally
                    {
                        retVal.SetInfo(errStr);
                        AlfaWorkflow.UnlockStep(ms, step.Reference);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sends the collected e-mails.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        public static void SendCollectedEMais(AlfaModelSource ms)
        {
            // Sends what was collected, then switches collection off and empties the list, so the
            // next batch starts clean.
            SendEMails(ms, CollectedEMails);
            CollectEMails = false;
            CollectedEMails.Clear();
        }

        /// <summary>
        /// Sends a specified list of e-mails.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="emails">The e-mail list to send.</param>
        public static void SendEMails(AlfaModelSource ms, EMailInfoArray emails)
        {
            // Groups mails by recipient and merges each group with GetConsolidatedEMails, then
            // adds every mail without a To person, each merged on its own. All results go out in a
            // single SendMail call; an error there is only written to the context log writer, when
            // one exists.
            if (emails.Count == 0)
            {
                return;
            }
            LogHelper.WriteDebug(LogSubjects.Workflow, $"Send {emails.Count} Emails");
            EMailInfoArray consolidated = new EMailInfoArray(1000);
            PersonInfoArray toUsers = emails.GetAllTo();
            for (int i = 0; i < toUsers.Count; i++)
            {
                EMailInfoArray emailsForIUser = emails.GetByTo(toUsers[i].Reference);
                if (emailsForIUser.Count == 0)
                    continue;
                EMailInfoArray emailsConsolidated = AlfaWorkflowManager.GetConsolidatedEMails(emailsForIUser);
                consolidated.AddRange(emailsConsolidated);
            }
            for (int i = 0; i < emails.Count; i++)
            {
                if (emails[i].To == null)
                {
                    EMailInfoArray tempEmails = new EMailInfoArray();
                    tempEmails.Add(emails[i]);
                    EMailInfoArray emailsConsolidated = AlfaWorkflowManager.GetConsolidatedEMails(tempEmails);
                    consolidated.AddRange(emailsConsolidated);
                }
            }
            try
            {
                ms.SendMail("", consolidated);
            }
            catch (Exception e)
            {
                if (ms.Context.LogWriter != null)
                {
                    ms.Context.LogWriter.WriteError(Tr.Translate("An error has occurred registering the email: ") + e.Message);
                }
            }
        }

        /// <summary>
        /// Merges a given E-Mail list into the list of consolidated e-mails. Such list will be ready to be sent
        /// </summary>
        /// <param name="anEmails">Reference to existing consolidated e-mails.</param>
        /// <remarks>Runtime attribute.</remarks>
        private static EMailInfoArray GetConsolidatedEMails(EMailInfoArray anEmails)
        {
            // Merges one recipient's mails. Mails without a WorkflowEmail tag or run-time
            // template, and those of templates with NoConsolidation, pass through as they are. The
            // others are grouped by key, per template (WORKFLOW_<ref>), per template and step
            // (WORKFLOW_<ref>:STEP_<step>), or per template and text template
            // (WORKFLOW_<ref>:<text template>), and each group becomes one mail through
            // CreateConsolidatedEMail.
            EMailInfoArray retVal = new EMailInfoArray(1000);
            System.Collections.Hashtable consolidations = new Hashtable();
            System.Collections.Hashtable consolidationsByStep = new Hashtable();
            System.Collections.Hashtable consolidationsByText = new Hashtable();
            for (int i = 0; i < anEmails.Count; i++)
            {
                EMailInfo src = anEmails[i];
                if (!(src.Tag is WorkflowEmail))
                {
                    retVal.Add(src);
                    continue;
                }
                WorkflowEmail wfMail = (WorkflowEmail)src.Tag;
                if (wfMail.RuntimeWorkflowTemplate == null)
                {
                    retVal.Add(src);
                    continue;
                }
                switch (wfMail.RuntimeWorkflowTemplate.NotificationType)
                {
                    case AlfaWorkflowTemplate.NotificationTypes.NoConsolidation:
                        retVal.Add(src);
                        break;
                    case AlfaWorkflowTemplate.NotificationTypes.ConsolidateAllMessages:
                        String key = "WORKFLOW_" + wfMail.RuntimeWorkflowTemplate.Reference;
                        EMailInfoArray wfEmails = (EMailInfoArray)consolidations[key];
                        if (wfEmails == null)
                        {
                            wfEmails = new EMailInfoArray(1000);
                            consolidations[key] = wfEmails;
                        }
                        wfEmails.Add(src);
                        break;
                    case AlfaWorkflowTemplate.NotificationTypes.ConsolidateMessagesByStep:
                        String stepKey = "WORKFLOW_" + wfMail.RuntimeWorkflowTemplate.Reference + ":" + "STEP_" + wfMail.Step;
                        EMailInfoArray stepEmails = (EMailInfoArray)consolidationsByStep[stepKey];
                        if (stepEmails == null)
                        {
                            stepEmails = new EMailInfoArray(1000);
                            consolidationsByStep[stepKey] = stepEmails;
                        }
                        stepEmails.Add(src);
                        break;
                    case AlfaWorkflowTemplate.NotificationTypes.ConsolidateMessagesByTextTemplate:
                        String richKey = "WORKFLOW_" + wfMail.RuntimeWorkflowTemplate.Reference + ":" + wfMail.TextTemplate;
                        EMailInfoArray richEmails = (EMailInfoArray)consolidationsByText[richKey];
                        if (richEmails == null)
                        {
                            richEmails = new EMailInfoArray(1000);
                            consolidationsByText[richKey] = richEmails;
                        }
                        richEmails.Add(src);
                        break;
                }
            }
            // Merged mails are added after all pass-through mails; Hashtable enumeration order is
            // unspecified, so merged mails of different groups come out in no fixed order.
            ArrayList arr = new ArrayList(consolidations.Values);
            for (int i = 0; i < arr.Count; i++)
            {
                EMailInfo mail = CreateConsolidatedEMail((EMailInfoArray)arr[i]);
                if (mail != null)
                {
                    retVal.Add(mail);
                }
            }
            arr = new ArrayList(consolidationsByStep.Values);
            for (int i = 0; i < arr.Count; i++)
            {
                EMailInfo mail = CreateConsolidatedEMail((EMailInfoArray)arr[i]);
                if (mail != null)
                {
                    retVal.Add(mail);
                }
            }
            arr = new ArrayList(consolidationsByText.Values);
            for (int i = 0; i < arr.Count; i++)
            {
                EMailInfo mail = CreateConsolidatedEMail((EMailInfoArray)arr[i]);
                if (mail != null)
                {
                    retVal.Add(mail);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Create consolidated e-mail
        /// </summary>
        /// <param name="srcEMails">Source e-mails.</param>
        /// <remarks>Runtime attribute.</remarks>
        private static EMailInfo CreateConsolidatedEMail(EMailInfoArray srcEMails)
        {
            // Null or empty input gives null, a single mail is returned as is, and a first mail
            // without a WorkflowEmail tag is returned alone. Otherwise the new mail takes
            // recipient, sender and addresses from the first mail, gathers the no-e-mail recipient
            // lists of all mails, and merges CC and BCC addresses without duplicates.
            if (srcEMails == null || srcEMails.Count == 0)
            {
                return null;
            }
            if (srcEMails.Count == 1)
            {
                return srcEMails[0];
            }
            if (!(srcEMails[0].Tag is WorkflowEmail))
            {
                return srcEMails[0];
            }
            WorkflowEmail wfMail = (WorkflowEmail)srcEMails[0].Tag;
            AlfaWorkflowTemplate templ = wfMail.RuntimeWorkflowTemplate;
            // The step template is looked up by the first mail's step name and may be null; it is
            // used only for the step caption placeholder.
            AlfaWorkflowStepTemplate stepTempl = templ.StepTemplates.FindByName(wfMail.Step);

            EMailInfo consolidatedEMail = new EMailInfo();

            consolidatedEMail.To = srcEMails[0].To;
            consolidatedEMail.ToRefstr = srcEMails[0].ToRefstr;
            consolidatedEMail.ToUser = srcEMails[0].ToUser;

            AlfaRefArray toRefs = new AlfaRefArray();
            for (int i = 0; i < srcEMails.Count; i++)
            {
                if (srcEMails[i].ToRefsNoEMail != null)
                {
                    toRefs.Add(srcEMails[i].ToRefsNoEMail);
                }
            }
            consolidatedEMail.ToRefsNoEMail = toRefs;

            AlfaStrArray toUsersNoEMail = new AlfaStrArray();
            for (int i = 0; i < srcEMails.Count; i++)
            {
                if (srcEMails[i].ToUsersNoEmail != null)
                {
                    toUsersNoEMail.Add(srcEMails[i].ToUsersNoEmail);
                }
            }
            consolidatedEMail.ToUsersNoEmail = toUsersNoEMail;

            consolidatedEMail.From = srcEMails[0].From;
            consolidatedEMail.ToEMail = srcEMails[0].ToEMail;
            consolidatedEMail.FromEMail = srcEMails[0].FromEMail;
            // The subject starts as the template's translated notification subject; the switch
            // below fills its caption placeholders or, for text-template consolidation, replaces
            // it with the first mail's subject.
            consolidatedEMail.Subject = Tr.TranslateMM(templ.NotificationSubject);

            // Html en alguno?
            bool isHtml = false;
            // A single HTML mail makes the whole merged mail HTML.
            for (int i = 0; i < srcEMails.Count; i++)
            {
                if (srcEMails[i].IsHtml)
                {
                    isHtml = true;
                    break;
                }
            }
            consolidatedEMail.IsHtml = isHtml;

            AlfaStrArray bccEmails = new AlfaStrArray();
            for (int i = 0; i < srcEMails.Count; i++)
            {
                if (srcEMails[i].BccEMails != null)
                {
                    bccEmails.Add(srcEMails[i].BccEMails);
                }
            }
            bccEmails.RemoveDuplications();
            consolidatedEMail.BccEMails = bccEmails;

            AlfaStrArray ccEmails = new AlfaStrArray();
            for (int i = 0; i < srcEMails.Count; i++)
            {
                if (srcEMails[i].CcEMails != null)
                {
                    ccEmails.Add(srcEMails[i].CcEMails);
                }
            }
            ccEmails.RemoveDuplications();
            consolidatedEMail.CcEMails = ccEmails;

            consolidatedEMail.Tag = wfMail;
            switch (templ.NotificationType)
            {
                case AlfaWorkflowTemplate.NotificationTypes.ConsolidateAllMessages:
                    consolidatedEMail.Subject = consolidatedEMail.Subject.Replace(ModelSourceConstants.EventContext.EMAIL_SUBJECT_WORKFLOW_CAPTION, Tr.TranslateMM(templ.Caption));
                    break;
                case AlfaWorkflowTemplate.NotificationTypes.ConsolidateMessagesByStep:
                    consolidatedEMail.Subject = consolidatedEMail.Subject.Replace(ModelSourceConstants.EventContext.EMAIL_SUBJECT_WORKFLOW_CAPTION, Tr.TranslateMM(templ.Caption));
                    if (stepTempl != null)
                    {
                        consolidatedEMail.Subject = consolidatedEMail.Subject.Replace(ModelSourceConstants.EventContext.EMAIL_SUBJECT_WORKFLOW_STEP_CAPTION, Tr.TranslateMM(stepTempl.Caption));
                    }
                    break;
                case AlfaWorkflowTemplate.NotificationTypes.ConsolidateMessagesByTextTemplate:
                    consolidatedEMail.Subject = srcEMails[0].Subject;
                    break;
            }

            // Body
            for (int i = 0; i < srcEMails.Count; i++)
            {
                // Plain bodies are joined with a dashed separator line: bodies A and B give A,
                // separator, B, separator. In HTML mode plain bodies are wrapped in html and body
                // tags, and every body is followed by a separator wrapped the same way.
                if (!isHtml)
                {
                    consolidatedEMail.Body = consolidatedEMail.Body + srcEMails[i].Body + "----------------------------------------------------\r\n";
                }
                else
                {
                    if (srcEMails[i].IsHtml)
                    {
                        consolidatedEMail.Body = consolidatedEMail.Body + srcEMails[i].Body;
                    }
                    else
                    {
                        consolidatedEMail.Body = consolidatedEMail.Body + "<html><body>" + srcEMails[i].Body + "</body></html>";
                    }
                    consolidatedEMail.Body = consolidatedEMail.Body + "<html><body>----------------------------------------------------\r\n</body></html>";
                }
            }

            return consolidatedEMail;
        }

        /// <summary>
        /// Changes the owner of a specified workflow template.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="aTemplRef">Reference to a workflow template.</param>
        /// <param name="anAdmin">Operation executor.</param>
        /// <param name="newOwner">Reference to new workflow template owner.</param>
        public static void ChangeTemplateOwner(AlfaModelSource ms, AlfaReference aTemplRef, AlfaReference anAdmin, AlfaReference newOwner)
        {
            // Loads all templates into a fresh manager; a template found there gets the new owner,
            // author name and Changed flag and is written through SaveTemplate directly, without
            // the transaction SaveIntoDatabase opens. A reference not in the list only gets a new
            // owner relation.
            AlfaWorkflowManager manager = new AlfaWorkflowManager(ms);
            manager.ReadFromDatabase();
            AlfaWorkflowTemplateArray templates = manager.DesignTimeTemplates;
            // The new owner's person info is read before the template lookup, for both branches.
            PersonInfo newOwnerInf = PersonManager.GetPersonInfo(ms.Context, newOwner);
            AlfaWorkflowTemplate aTempl = templates.FindByReference(aTemplRef);
            if (aTempl != null)
            {
                aTempl.Owner = newOwner;
                aTempl.TechInfo.TechAuthor = newOwnerInf.FullName;
                aTempl.Changed = true;                
                manager.SaveTemplate(aTempl, false);
            }
            else
            {
                ms.Context.AddRelation(aTemplRef, ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME, newOwner);
            }
        }       

        /// <summary>
        /// Changes the owner of a specified workflow instance.
        /// </summary>
        /// <param name="ms">Model source to use.</param>
        /// <param name="aWorkflowRef">Reference to a workflow instance.</param>
        /// <param name="anAdmin">Operation executor.</param>
        /// <param name="newOwner">Reference to new workflow owner.</param>
        public static void ChangeWorkflowOwner(AlfaModelSource ms, AlfaReference aWorkflowRef, AlfaReference anAdmin, AlfaReference newOwner)
        {
            // Sets the new owner relation on the workflow instance, then sends one notification to
            // the administrator, the old owner and the new owner, with a comment naming both
            // owners, using the template's change-owner e-mail template.
            AlfaWorkflow workflow = AlfaWorkflow.ReadWorkflow(ms.Context, aWorkflowRef);
            AlfaWorkflowTemplate aTempl = workflow.Template;
            AlfaReference oldOwner = workflow.Owner;


            ms.Context.AddRelation(aWorkflowRef, ModelSourceConstants.WorkflowTemplate.OWNER_ATTRIBUTE_NAME, newOwner);


            AlfaRefArray toRefs = new AlfaRefArray();
            toRefs.Add(anAdmin);
            toRefs.Add(oldOwner);
            toRefs.Add(newOwner);

            PersonInfo oldOwnerinf = PersonManager.GetPersonInfo(ms.Context, oldOwner);
            PersonInfo newOwnerinf = PersonManager.GetPersonInfo(ms.Context, newOwner);

            string aComment = $"{Tr.Translate("Previous Owner:")} " + oldOwnerinf.FirstName + "  " + oldOwnerinf.Name + "\r\n" +
                              $"{Tr.Translate("New Owner:")} " + newOwnerinf.FirstName + " " + newOwnerinf.Name;

            EMailInfoArray notifications = workflow.CreateNotifications(null, anAdmin, toRefs, null, null, aComment, aTempl.Notification.EMailTemplateByChangeOwner);

            SendEMails(ms, notifications);
        }

        /// <summary>
        /// Updates specified workflow instances accordingly to a specified workflow update information.
        /// </summary>
        /// <param name="workflowRef">The reference of a specific workflow.</param>
        /// <param name="trgTempl">The target workflow template.</param>
        /// <param name="updateInfo">Update information.</param>
        private ErrorState UpdateTemplate(AlfaReference workflowRef, AlfaWorkflowTemplate trgTempl, AlfaWorkflowTemplateUpdateInfo updateInfo)
        {
            // Moves one workflow instance to the target design-time template and its newest
            // run-time snapshot. It refuses to run in an open transaction and returns an error
            // when the target has no run-time snapshot.
            if (ms.GetActiveTransaction() != null)
            {
                throw new AlfaSolutionException(Tr.Translate("Operation cannot be started in an open transaction."));
            }
            ErrorState txtResult = new ErrorState();
            AlfaWorkflowTemplate oldRunTempl = ReadCurrentRunTimeTemplate(ms, trgTempl.Reference);
            if (oldRunTempl == null)
            {
                txtResult.SetError(Tr.Translate("Runtime workflow template not found"));
                return txtResult;
            }
            string txtLog = "";
            bool commit = false;
            AlfaWorkflow workflow = null;
            AlfaWorkflowStepArray currentSteps = new AlfaWorkflowStepArray();
            AlfaWorkflowStepTemplateArray targetSteps = new AlfaWorkflowStepTemplateArray();
            try
            {
                // Header attributes, step renames, event entries and state changes all happen in
                // one in-memory transaction; any exception rolls it back and the collected log
                // text is returned as an error.
                ms.StartInMemoryTransaction(true);

                workflow = AlfaWorkflow.ReadWorkflow(ms.Context, workflowRef);

                currentSteps = workflow.ReadCurrentSteps(false);

                AlfaWorkflow.States oldState = workflow.State;

                txtLog+= workflow.GetWorkflowTechImage() + ": ";
                AlfaInstance anInst = ms.GetInstanceForUpdate(workflowRef);
                if (anInst == null)
                {
                    // Returning here passes through the finally block with commit false, so the
                    // transaction is rolled back.
                    ErrorState retErr = new ErrorState();
                    retErr.SetError(txtLog+Tr.Translate("Workflow instance has not been found."));
                    return retErr;
                }
                anInst.PutValue(ModelSourceConstants.Workflow.NAME_ATTRIBUTE_NAME, trgTempl.Name);
                anInst.PutValue(ModelSourceConstants.Workflow.CAPTION_ATTRIBUTE_NAME, trgTempl.Caption);
                anInst.PutValue(ModelSourceConstants.Workflow.COMMENT_ATTRIBUTE_NAME, trgTempl.Comment);
                anInst.PutValue(ModelSourceConstants.Workflow.TECH_COMMENT_ATTRIBUTE_NAME, trgTempl.TechComment);
                anInst.PutValue(ModelSourceConstants.Workflow.START_BASE_CLASS_ATTRIBUTE_NAME, trgTempl.StartBaseClass);
                anInst.PutValue(ModelSourceConstants.Workflow.TEMPLATE_ATTRIBUTE_NAME, trgTempl.Reference);
                // The workflow points to the design-time template and to its current run-time
                // template, which also becomes workflow.Template before Translate runs.
                anInst.PutValue(ModelSourceConstants.Workflow.RUNTIME_TEMPLATE_ATTRIBUTE_NAME, oldRunTempl.Reference);
                workflow.Template = oldRunTempl;
                workflow.Translate(anInst);

                AlfaSql sql = new AlfaSql(ModelSourceConstants.WorkflowStep.CLASS_NAME, "Name", "");
                sql.Where = $"{ModelSourceConstants.WorkflowStep.WORKFLOW_ATTRIBUTE_NAME} CONTAINS " + workflow.Reference.ToSqlString();
                AlfaDataSet aux = ms.GetDataSet(sql);
                for (int i = 0; i < aux.Count; i++)
                {
                    string oldName = aux.GetString(i, ModelSourceConstants.WorkflowStep.NAME_ATTRIBUTE_NAME);
                    //Get the target step - change in step
                    string newName = updateInfo.GetTargetStep(oldName);
                    // Every step instance, not only the current ones, is renamed when the mapping
                    // gives a non-empty, different name: with Review mapped to Check, a Review
                    // step becomes Check; an unmapped or unchanged name stays.
                    if (newName != "" && oldName != newName)
                    {
                        AlfaInstance auxInst = ms.Context.GetInstanceForUpdate(aux[i].Reference);
                        if (auxInst != null)
                        {
                            auxInst.PutValue(ModelSourceConstants.Workflow.NAME_ATTRIBUTE_NAME, newName);
                        }
                    }
                }

                workflow.AddEventEntry(AlfaWorkflowEvent.Types.WorkflowUpdated, DateTime.Now, txtLog);
                for (int i = 0; i < currentSteps.Count; i++)
                {
                    AlfaWorkflowStep current = currentSteps[i];
                    // Current steps must be Pending, Error, Suspended or Withdrawn; any other
                    // state, a missing mapping, or a mapped name absent from the target template
                    // aborts the whole update.
                    if (current.State != AlfaWorkflowStep.States.Pending && current.State != AlfaWorkflowStep.States.Error
                        && current.State != AlfaWorkflowStep.States.Suspended && current.State != AlfaWorkflowStep.States.Withdrawn)
                    {
                        throw new AlfaSolutionException(String.Format(Tr.Translate("A current workflow step {0} is waiting for one or more triggered workflows to finish."), current.Name));
                    }
                    string targetStepName = updateInfo.GetTargetStep(current.Name);
                    if (targetStepName == "")
                    {
                        throw new AlfaSolutionException(String.Format(Tr.Translate("The target workflow step has not been defined for the current workflow step {0}."), current.Name));
                    }
                    AlfaWorkflowStepTemplate targetTempl = trgTempl.StepTemplates.FindByName(targetStepName);
                    if (targetTempl == null)
                    {
                        throw new AlfaSolutionException(String.Format(Tr.Translate("The target workflow step {0} for the current workflow step {1} has not been found."), targetStepName, current.Name));
                    }
                    txtLog = txtLog + " " + String.Format(Tr.Translate("The current workflow step {0} has been updated."), current.Name);
                    // Each current step is marked Migrated and logged as canceled; its target step
                    // template is collected in the same order so MigrateSteps can pair them.
                    current.UpdateState(AlfaWorkflowStep.States.Migrated);
                    workflow.AddEventEntry(current.Reference, ms.User.Reference, AlfaWorkflowEvent.Types.StepCanceled, DateTime.Now, Tr.Translate("The workflow step has been updated."));
                    targetSteps.Add(targetTempl);
                }
                txtLog = txtLog + " " + Tr.Translate("The workflow template has been updated.");
                // The workflow's state is set back to the value read before the update.
                workflow.UpdateState(oldState);
                commit = true;
            }
            catch (Exception e)
            {
                txtLog = txtLog + " " + e.Message;
            }
            finally
            {
                ms.EndInMemoryTransaction(commit);
            }

            if (!commit)
            {
                txtResult.SetError(txtLog);
                return txtResult;
            }

            // Migration runs after the transaction has committed; each current step added one
            // target step or threw, so the counts match whenever commit is true.
            if (commit && currentSteps.Count == targetSteps.Count)
            {
                //Actualizamos los pasos para versiones previas
                workflow.MigrateSteps(currentSteps, targetSteps);
                txtLog = txtLog + " " + Tr.Translate("The current workflow steps have been updated.");
            }
            txtResult.SetInfo(txtLog);
            return txtResult;
        }

        /// <summary>
        /// Updates a specific workflow template instance accordingly to a specified workflow update information.
        /// </summary>
        /// <param name="updateInfo">Workflow update information.</param>
        /// <param name="updated">The list of updated workflows.</param>
        /// <param name="errors">The list of not updated workflows.</param>
        public ErrorState UpdateTemplate(AlfaWorkflowTemplateUpdateInfo updateInfo, AlfaRefArray updated, AlfaRefArray errors)
        {
            // Moves every unfinished workflow named after the source template to the target
            // template, which must be in designTemplates. Each workflow is locked, updated through
            // the private overload and unlocked in finally; successes go to updated, failed
            // updates to errors. A workflow that cannot be locked only adds its message text and
            // appears in neither list.
            try
            {

                if (ms.GetActiveTransaction() != null)
                {
                    throw new AlfaSolutionException(Tr.Translate("Operation cannot be started in an open transaction."));
                }
                AlfaWorkflowTemplate trgTempl = designTemplates.FindByName(updateInfo.TargetTemplate);
                if (trgTempl != null)
                {
                    AlfaSql sql = new AlfaSql(ModelSourceConstants.Workflow.CLASS_NAME, "");
                    // Selects by workflow Name and excludes the Finished state with NOT LIKE.
                    sql.Where = $"(AND {ModelSourceConstants.Workflow.NAME_ATTRIBUTE_NAME} = '{AlfaSql.GetSqlString(updateInfo.SourceTemplate)}' " +
                                $"{ModelSourceConstants.Workflow.STATE_ATTRIBUTE_NAME} NOT LIKE '{AlfaWorkflow.States.Finished}')";
                    AlfaDataSet aux = ms.GetDataSet(sql);
                    string msgInfo = "";
                    for (int i = 0; i < aux.Count; i++)
                    {
                        try
                        {
                            AlfaWorkflow.LockWorkflow(ms, ms.User.Reference, aux[i].Reference, AlfaWorkflow.States.None);
                            try
                            {
                                ErrorState result = UpdateTemplate(aux[i].Reference, trgTempl, updateInfo);
                                if (!result.IsError)
                                {
                                    updated.Add(aux[i].Reference);
                                }
                                else
                                {
                                    errors.Add(aux[i].Reference);
                                }

                                msgInfo += result.Message + "\r\n";
                            }
                            finally
                            {
                                AlfaWorkflow.UnlockWorkflow(ms, aux[i].Reference);
                            }
                        }
                        catch (Exception e)
                        {
                            msgInfo += e.Message;
                        }                        
                    }
                    ErrorState info = new ErrorState();
                    info.SetInfo(msgInfo);
                    return info;
                }
                else
                {
                    throw new AlfaSolutionException(String.Format(Tr.Translate("The target workflow template {0} does not exist."), updateInfo.TargetTemplate));
                }
            }
            catch (Exception e)
            {
                ErrorState err = new ErrorState();
                // Any other failure, including an open transaction or an unknown target, is
                // returned as an error with stack trace instead of being thrown.
                err.SetError(e.Message + "\r\n" + e.StackTrace);
                return err;
            }

        }

        /// <summary>
        /// Register a specified information update task for migrating old workflow versions
        /// </summary>
        /// <param name="anInfo">Workflow template update information.</param>
        /// <remarks>It is a runtime business event.</remarks>
        public void RegisterUpdateTemlateJob(AlfaWorkflowTemplateUpdateInfo anInfo)
        {
            // Serialises the update information to XML and registers a task that calls this class
            // through the configured on-execute method, passing the XML as the content-body
            // parameter. The task is set to exclusive database access and finishes after its
            // callback.
            string content = XmlSerializableUtils.WriteXml(anInfo);
            AEMF_TaskEventTemplate taskTempl = new AEMF_TaskEventTemplate();
            taskTempl.Name = ModelSourceConstants.Workflow.BUSINESS_EVENT_UPDATECONFIGURATION_NAME;
            taskTempl.AssemblyClass = "AlfaCore.AlfaWorkflowManager";
            taskTempl.AssemblyName = "AlfaCore";
            taskTempl.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;
            taskTempl.AddOnExecuteMethod(ModelSourceConstants.Workflow.BUSINESS_EVENT_UPDATECONFIGURATION_EXECUTING_METHOD_NAME);
            taskTempl.FinishingMode = AEMF_EventTemplate.FinishingModes.FinishAfterCallback;
            taskTempl.State = DefStates.Active;
            taskTempl.Priority = TaskPriorityLevel.NORMAL;
            taskTempl.ExclusiveDbAccess = true;
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.Add(ModelSourceConstants.Workflow.BUSINESS_EVENT_CONTENTBODY_NAME, content);

            ms.EventManager.RegisterEvent(taskTempl, null, null, null, parms, "", new DateTime(), 0, EventTriggerTypes.BRIRITOR, "", "", false);
        }

        /// <summary>
        /// Executes a specified information update task for migrating old workflow versions
        /// </summary>
        /// <param name="arg">Task event argument context.</param>
        /// <remarks>It is a runtime business event.</remarks>
        [AlfaMethod(AlfaEvenCodeHandlerBase.EVENCODE_CLASSNAME, AlfaEvenCodeHandlerBase.EVENCODE_METHODNAME_ONEXECUTE)]
        public ErrorState DoUpdateTemplateEvent(AEMF_TaskEventArg arg)
        {
            // Takes the model source from Cntx first, since ReadFromDatabase and everything after
            // it use ms. A missing content parameter or any failure becomes an error state instead
            // of an exception; success returns an info state with an empty message.
            ms = Cntx.ModelSource;
            ErrorState state = new ErrorState();
            try
            {
                if (!arg.Parameters.TryGetValue(ModelSourceConstants.Workflow.BUSINESS_EVENT_CONTENTBODY_NAME, out string content))
                {
                    throw new AlfaSystemException(Tr.Translate("Execution failed with an invalid 'Content' attribute."));
                }
                AlfaWorkflowTemplateUpdateInfo anInfo = new AlfaWorkflowTemplateUpdateInfo();
                XmlSerializableUtils.ReadXml(anInfo, AlfaWorkflowTemplateUpdateInfo.XMLTAG, content);
                ExecuteUpdateTemplateJob(anInfo);
                state.SetInfo("");
            }
            catch (Exception e)
            {
                state.SetError(e.Message);
            }

            return state;
        }

        /// <summary>
        /// Executes workflow template update task
        /// </summary>
        /// <param name="aRPC">Remote procedure invoked from client side.</param>
        public void DoUpdateTemplate(RemoteProcedureCall aRPC)
        {
            // RPC variant: the XML arrives in aRPC.Arg, and exceptions propagate to the caller.
            ms = Cntx.ModelSource;
            AlfaWorkflowTemplateUpdateInfo anInfo = new AlfaWorkflowTemplateUpdateInfo();
            XmlSerializableUtils.ReadXml(anInfo, AlfaWorkflowTemplateUpdateInfo.XMLTAG, aRPC.Arg);
            ExecuteUpdateTemplateJob(anInfo);
        }

        /// <summary>
        /// Execute a specified information update job.
        /// </summary>
        /// <param name="info">Workflow template update information.</param>
        private void ExecuteUpdateTemplateJob(AlfaWorkflowTemplateUpdateInfo info)
        {
            // Reloads the design-time templates so the target lookup in UpdateTemplate works on
            // the stored list.
            ReadFromDatabase();
            AlfaRefArray updateds = new AlfaRefArray();
            AlfaRefArray errors = new AlfaRefArray();
            UpdateTemplate(info, updateds, errors);
        }

        /// <summary>
        /// Renames a specified object in all design-time templates.
        /// </summary>
        /// <param name="aDef">Definition attributes.</param>
        /// <param name="aContName">Container's name.</param>
        /// <param name="anOldName">Original object name.</param>
        /// <param name="aNewName">New object name.</param>
        public void RenameObject(IDefAttributes aDef, string aContName, string anOldName, string aNewName)
        {
            // Applies the rename to every loaded template in memory; it reaches the database only
            // when the templates are saved.
            for (int i = 0; i < designTemplates.Count; i++)
            {
                designTemplates[i].RenameObject(aDef, aContName, anOldName, aNewName);
            }
        }

        /// <summary>
        /// Renames a specified class.
        /// </summary>
        /// <param name="anOldName">Original object name.</param>
        /// <param name="aNewName">New object name.</param>
        public void RenameClass(string anOldName, string aNewName)
        {
            // Same as RenameObject, for class renames, passing ms so each template can resolve
            // classes.
            for (int i = 0; i < designTemplates.Count; i++)
            {
                designTemplates[i].RenameClass(ms, anOldName, aNewName);
            }
        }

        #region IWorkflowTemplateProviderService Members
        /// <summary>
        /// Starts specified workflow templates automatically.
        /// </summary>
        /// <param name="workflows">The list of workflow template names, directed to start automatically. '*' symbol stands for all installed workflow templates.</param>
        public void StartAutomaticalWorkflows(string workflows)
        {
            // Batch entry point. The comma list is split into names, and a single * means all
            // loaded templates: A,B gives two names, * gives an empty filter, while A,* gives the
            // names A and *, and * is then reported as unknown. Unknown names are logged and the
            // run continues.
            ms.Context.LogWriter.WriteInfo("BEGIN: Start Automatic Workflows");

            AlfaRefArray createdWorkflows = new AlfaRefArray();

            try
            {
                AlfaStrArray allWfToStart = new AlfaStrArray(workflows, ',');
                if (allWfToStart.Count == 1 && allWfToStart[0].Equals("*"))
                {
                    allWfToStart.Clear();
                }
                for (int i = 0; i < allWfToStart.Count; i++)
                {
                    if (!DesignTimeTemplates.Contains(allWfToStart[i]))
                    {
                        ms.Context.LogWriter.WriteError(String.Format(Tr.Translate("Specified workflow template {0} does not exist."), allWfToStart[i]));
                    }
                }
                // The flags are set before the loop, so validation results are cached across
                // templates and the collected mail is sent once at the end.
                CollectEMails = true;
                CollectValidatedTemplates = true;
                for (int i = 0; i < DesignTimeTemplates.Count; i++)
                {
                    AlfaWorkflowTemplate aTempl = DesignTimeTemplates[i];
                    if (allWfToStart.Count == 0 || allWfToStart.Contains(aTempl.Name))
                    {
                        try
                        {
                            // Each template runs with the log writer and the shared created list;
                            // because a writer is passed, configuration problems are logged
                            // instead of thrown, and an exception from one template is logged
                            // without stopping the others.
                            AlfaWorkflowManager.StartAutomaticalWorkflows(ms, aTempl, ms.Context.LogWriter, createdWorkflows, true);
                        }
                        catch (Exception e)
                        {
                            string displayMessage = e.Message + "\r\n" + e.StackTrace;
                            ms.Context.LogWriter.WriteError(displayMessage);
                        }
                    }
                }
                AlfaWorkflowManager.SendCollectedEMais(ms);
            }
            catch (Exception e)
            {
                string displayMessage = e.Message + "\r\n" + e.StackTrace;
                ms.Context.LogWriter.WriteError(displayMessage);
                return;
            }
            finally
            {
                string displayMessage = "END: Start Automatic Workflows.";
                ms.Context.LogWriter.WriteInfo(displayMessage);
            }
        }

        /// <summary>
        /// Checks duration time of all workflows with specified input names and sends expiration alerts if is configured
        /// </summary>
        /// <param name="workflows">The list of workflow template names. '*' symbol stands for all installed workflow templates.</param>
        public void CheckPerformance(string workflows)
        {
            // Checks due dates and reminders of running workflows. Names are parsed and checked as
            // in StartAutomaticalWorkflows, and the static flags are set before the query runs.
            IAlfaLogWriter writer = ms.Context.LogWriter;
            writer.WriteInfo("BEGIN: Check Performance Duration");
            AlfaStrArray allWfToStart = new AlfaStrArray(workflows, ',');
            if (allWfToStart.Count == 1 && allWfToStart[0].Equals("*"))
            {
                allWfToStart.Clear();
            }
            for (int i = 0; i < allWfToStart.Count; i++)
            {
                if (!DesignTimeTemplates.Contains(allWfToStart[i]))
                {
                    writer.WriteError(String.Format(Tr.Translate("Specified workflow template {0} does not exist."), allWfToStart[i]));
                }
            }

            CollectEMails = true;
            CollectValidatedTemplates = true;

            int notificationSent = 0;
            try
            {
                DateTime now = DateTime.Today;

                AlfaSql sql = new AlfaSql(ModelSourceConstants.Workflow.CLASS_NAME,
                  $"{ModelSourceConstants.Workflow.CLASS_NAME}.{ModelSourceConstants.Workflow.NAME_ATTRIBUTE_NAME},{ModelSourceConstants.WorkflowStep.CLASS_NAME}.{ModelSourceConstants.WorkflowStep.DUE_DATE_ATTRIBUTE_NAME}," +
                  $"{ModelSourceConstants.WorkflowStep.CLASS_NAME}.{ModelSourceConstants.WorkflowStep.REMINDER_FREQUENCE_ATTRIBUTE_NAME}", "");
                sql.Join = $"INNERJOIN {ModelSourceConstants.WorkflowStep.CLASS_NAME} ON {ModelSourceConstants.WorkflowStep.CLASS_NAME}.Workflow = {ModelSourceConstants.Workflow.CLASS_NAME}.RefStr";
                // This selects running workflows with pending steps that have no due date, a due
                // date before today, or a reminder frequency.
                sql.Where = "(AND " + ModelSourceConstants.Workflow.CLASS_NAME + ".State" + " LIKE '" + AlfaWorkflow.States.Running + "' " +
                             ModelSourceConstants.WorkflowStep.CLASS_NAME + ".State" + " LIKE '" + AlfaWorkflowStep.States.Pending + "'" +
                             GetWhereByNameSql(workflows, true) + " (OR ";
                sql.Where += " " + ModelSourceConstants.WorkflowStep.CLASS_NAME + ".DueDate" + " IS NULL " + " " + ModelSourceConstants.WorkflowStep.CLASS_NAME + ".DueDate" +
                   " < " + AlfaSql.GetDateSql(now, ms.DatabaseDriver) + " " + ModelSourceConstants.WorkflowStep.CLASS_NAME + ".ReminderFrequence" + " IS NOT NULL" + ") )";

                AlfaDataSet initialDs = ms.GetDataSet(sql);
                if (initialDs.Count == 0)
                {
                    // With no rows, collected mail is still sent before returning, and the finally
                    // block reports zero notifications.
                    AlfaWorkflowManager.SendCollectedEMais(ms);
                    return;
                }

                int iStart = 0;

                if (writer.IsVerboseMode)
                {
                    writer.WriteInfo(string.Format(Tr.Translate("{0} workflows have been checked."), initialDs.Count));
                }
                do
                {
                    // Control de workflows a verificar
                    AlfaRefArray refs = new AlfaRefArray();
                    // Rows are processed 500 at a time: 1200 rows give batches of 500, 500 and
                    // 200. A row is skipped when its due date is not yet reached and it has no
                    // reminder frequency, since it needs neither a reminder nor expiry.
                    int dsLengthEval = Math.Min(initialDs.Count - iStart, 500);
                    for (int i = iStart; i < iStart + dsLengthEval; i++)
                    {
                        DateTime DueDate = initialDs.GetDate(i, $"{ModelSourceConstants.WorkflowStep.CLASS_NAME}.{ModelSourceConstants.WorkflowStep.DUE_DATE_ATTRIBUTE_NAME}");
                        int ReminderFrequence = initialDs.GetInt(i, $"{ModelSourceConstants.WorkflowStep.CLASS_NAME}.{ModelSourceConstants.WorkflowStep.REMINDER_FREQUENCE_ATTRIBUTE_NAME}");
                        if (now <= DueDate && ReminderFrequence == Int32.MinValue)
                            continue;
                        refs.Add(initialDs[i].Reference);
                    }

                    iStart += dsLengthEval;
                    if (refs.Count != 0)
                    {
                        //Se completan los datos de los workflows
                        string attrs = AlfaWorkflow.GetAttributes(ms);
                        // Full workflow attributes are read per batch with one select, and each
                        // workflow is checked through CheckPerformanceDuration; results are logged
                        // in verbose mode or on error.
                        sql = new AlfaSelectSql(ModelSourceConstants.Workflow.CLASS_NAME, refs, attrs);
                        AlfaDataSet ds = ms.GetDataSet(sql);
                        for (int i = 0; i < ds.Count; i++)
                        {
                            AlfaDataSetRow aux = ds.Rows[i];
                            AlfaWorkflow workflow = new AlfaWorkflow(ms);
                            workflow.SetAttributes(ds, i);
                            ErrorState result = AlfaWorkflowManager.CheckPerformanceDuration(ms, workflow);
                            if (writer.IsVerboseMode || result.IsError)
                            {
                                writer.WriteInfo(result.Message);
                            }
                        }
                    }
                } while (iStart < initialDs.Count);

                // Counted before sending because SendCollectedEMais empties the list.
                notificationSent = CollectedEMails.Count;
                AlfaWorkflowManager.SendCollectedEMais(ms);
            }
            catch (Exception e)
            {
                string displayMessage = e.Message + "\r\n" + e.StackTrace;
                writer.WriteError(displayMessage);
            }
            finally
            {
                string displayMessage = "END: Check Performance Duration. " + string.Format(Tr.Translate("{0} Notification(s) generated."), notificationSent);
                writer.WriteInfo(displayMessage);
            }
        }

        /// <summary>
        /// Retrieves an SQL command with specified workflow instance names.
        /// </summary>
        /// <param name="workflows">The list of workflow template names where '*' stands for all workflow templates.</param>
        /// <param name="bAddClass">Whether to add SQL command class name.</param>
        private string GetWhereByNameSql(string workflows, bool bAddClass)
        {
            // Returns an empty filter for an empty list or one starting with *, so *,A also means
            // all here. Otherwise it builds an OR of name comparisons, for A,B with the class
            // prefix (OR <class>.Name = 'A' <class>.Name = 'B' ), which callers place inside their
            // own (AND ...).
            if (workflows == "" || workflows.IndexOf("*") == 0)
            {
                return "";
            }
            AlfaStrArray wfArr = new AlfaStrArray(workflows, ',');
            string whereStr = "(OR ";
            for (int i = 0; i < wfArr.Count; i++)
            {
                if (bAddClass)
                    whereStr += $"{ModelSourceConstants.Workflow.CLASS_NAME}.Name = '{AlfaSql.GetSqlString(wfArr[i])}' ";
                else
                    whereStr += $"Name = '{AlfaSql.GetSqlString(wfArr[i])}' ";
            }
            whereStr += ")";
            return whereStr;
        }

        /// <summary>
        /// Automatically closes all applicable workflow steps
        /// </summary>
        /// <param name="workflows">The list of workflow template names. '*' symbol stands for all installed workflow templates.</param>
        public void AutoCloseStep(string workflows)
        {
            // Auto-closes steps of running workflows with pending steps. The join yields one row
            // per pending step, so a workflow can appear several times; rows are handled 500 at a
            // time, and each workflow is loaded with full attributes and passed to AutoExitStep,
            // whose result is logged as info or error.
            IAlfaLogWriter writer = ms.Context.LogWriter;
            writer.WriteInfo("BEGIN: Auto Step Closure");
            try
            {
                int i = 0;
                //Control que todos los workflows en parámetro existan
                AlfaStrArray allWfToStart = new AlfaStrArray(workflows, ',');
                if (allWfToStart.Count == 1 && allWfToStart[0].Equals("*"))
                {
                    allWfToStart.Clear();
                }
                for (i = 0; i < allWfToStart.Count; i++)
                {
                    if (!DesignTimeTemplates.Contains(allWfToStart[i]))
                    {
                        writer.WriteError(String.Format(Tr.Translate("Specified workflow template {0} does not exist."), allWfToStart[i]));
                    }
                }

                //Se leen todos los pasos que se deben cerrar automáticamente
                AlfaSql sql = new AlfaSql(ModelSourceConstants.Workflow.CLASS_NAME, $"{ModelSourceConstants.Workflow.NAME_ATTRIBUTE_NAME}",
                  $"{ModelSourceConstants.Workflow.NAME_ATTRIBUTE_NAME}");
                sql.Join = $"INNERJOIN {ModelSourceConstants.WorkflowStep.CLASS_NAME} ON {ModelSourceConstants.WorkflowStep.CLASS_NAME}.Workflow = {ModelSourceConstants.Workflow.CLASS_NAME}.RefStr";
                sql.Where = "(AND " + ModelSourceConstants.Workflow.CLASS_NAME + $".{ModelSourceConstants.Workflow.STATE_ATTRIBUTE_NAME}" + " LIKE '" + $"{AlfaWorkflow.States.Running}" + "' " +
                             ModelSourceConstants.WorkflowStep.CLASS_NAME + $".{ModelSourceConstants.WorkflowStep.STATE_ATTRIBUTE_NAME}" + " LIKE '" + $"{AlfaWorkflowStep.States.Pending}" + "'" +
                             GetWhereByNameSql(workflows, true) + ")";
                AlfaDataSet ds = ms.GetDataSet(sql);
                if (writer.IsVerboseMode)
                {
                    string displayMessage = String.Format(Tr.Translate("{0} workflow step(s) found to be checked"), ds.Count);
                    writer.WriteInfo(displayMessage);
                }
                if (ds.Count == 0)
                {
                    // Returning here, before the flags are set, leaves collection untouched; the
                    // finally block still writes the END line.
                    return;
                }
                i = 0;
                CollectEMails = true;
                CollectValidatedTemplates = true;
                while (i < ds.Count)
                {
                    // Control de workflow steps a verificar
                    AlfaRefArray refs = new AlfaRefArray();
                    int dsLengthEval = Math.Min(ds.Count - i, 500);
                    for (int j = i; j < i + dsLengthEval; j++)
                    {
                        refs.Add(ds[j].Reference);
                    }

                    i += dsLengthEval;
                    if (refs.Count != 0)
                    {
                        //Se completan los datos de los workflows
                        string attrs = AlfaWorkflow.GetAttributes(ms);
                        sql = new AlfaSelectSql(ModelSourceConstants.Workflow.CLASS_NAME, refs, attrs);
                        AlfaDataSet ds2 = ms.GetDataSet(sql);
                        for (int j = 0; j < ds2.Count; j++)
                        {
                            _ = ds2.Rows[j];
                            AlfaWorkflow workflow = new AlfaWorkflow(ms);
                            workflow.SetAttributes(ds2, j);
                            try
                            {
                                ErrorState result = AlfaWorkflowManager.AutoExitStep(ms, workflow);
                                if (result.IsError)
                                {
                                    writer.WriteError(result.Message);
                                }
                                else
                                {
                                    writer.WriteInfo(result.Message);
                                }
                            }
                            catch (Exception e)
                            {
                                writer.WriteError(e);
                            }

                        }
                    }
                }
                AlfaWorkflowManager.SendCollectedEMais(ms);
            }
            catch (Exception e)
            {
                string displayMessage = e.Message + "\r\n" + e.StackTrace;
                writer.WriteError(displayMessage);
                System.Console.WriteLine(displayMessage);
            }
            finally
            {
                writer.WriteInfo("END: Auto Step Closure");
            }
        }

        /// <summary>
        /// Deletes finished workflows
        /// </summary>
        /// <param name="workflows">The list of workflow template names. '*' symbol stands for all installed workflow templates.</param>
        public void DeleteFinished(string workflows)
        {
            // Deletes finished workflows, their steps and their event records with direct SQL
            // delete statements, 100 workflows per round. Each statement commits on its own when
            // no database transaction is open; inside one, the caller's transaction decides.
            IAlfaLogWriter writer = ms.Context.LogWriter;
            writer.WriteInfo("BEGIN: Delete finished Worklows");
            int totalDelete = 0;
            try
            {
                int i = 0;
                //Control que todos los workflows en parámetro existan
                AlfaStrArray allWfToStart = new AlfaStrArray(workflows, ',');
                if (allWfToStart.Count == 1 && allWfToStart[0].Equals("*"))
                {
                    allWfToStart.Clear();
                }
                for (i = 0; i < allWfToStart.Count; i++)
                {
                    if (!DesignTimeTemplates.Contains(allWfToStart[i]))
                    {
                        writer.WriteError(String.Format(Tr.Translate("Specified workflow template {0} does not exist."), allWfToStart[i]));
                    }
                }

                //Se leen todos los workflows finalizados
                AlfaSql sql = new AlfaSql(ModelSourceConstants.Workflow.CLASS_NAME, "", "");
                sql.Where = "(AND " + $"{ModelSourceConstants.Workflow.STATE_ATTRIBUTE_NAME}" + " = '" + $"{AlfaWorkflow.States.Finished}" + "' " +
                             GetWhereByNameSql(workflows, false) + ")";
                AlfaDataSet ds = ms.GetDataSet(sql);

                i = 0;
                while (i < ds.Count)
                {
                    //Control de workflows a borrar
                    int iLenghtEval = Math.Min(ds.Count - i, 100);
                    string whereStr = "";
                    for (int j = i; j < i + iLenghtEval; j++)
                    {
                        if (whereStr == "")
                        {
                            whereStr = "(OR";
                        }
                        whereStr += $" {ModelSourceConstants.Generic.REFSTR_ATTRIBUTE_NAME} = " + ds[j].Reference.ToSqlString();
                    }
                    if (whereStr == "")
                        break;
                    whereStr += ")";
                    bool toCommit = !ms.DB.IsInTransaction;
                    //Se borra primero la cabecera
                    AlfaDeleteSql deleteSql = new AlfaDeleteSql(ModelSourceConstants.Workflow.CLASS_NAME);
                    deleteSql.Where = whereStr;
                    ms.ExecuteCommandSqlDirect(deleteSql, toCommit);
                    // The same OR list is reused for steps and events by replacing the literal
                    // text REFSTR = with the workflow attribute and CONTAINS, so it relies on the
                    // generic REFSTR attribute name rendering as REFSTR.
                    whereStr = whereStr.Replace("REFSTR = ", ModelSourceConstants.Workflow.WORKFLOW_ATTRIBUTE_NAME + " CONTAINS");
                    //Se borran pasos
                    deleteSql = new AlfaDeleteSql(ModelSourceConstants.WorkflowStep.CLASS_NAME);
                    deleteSql.Where = whereStr;
                    ms.ExecuteCommandSqlDirect(deleteSql, toCommit);
                    //Se borra la tabla de eventos
                    deleteSql = new AlfaDeleteSql(ModelSourceConstants.Workflow.EVENT_TABLE_CLASS_NAME);
                    deleteSql.Where = whereStr;
                    ms.ExecuteCommandSqlDirect(deleteSql, toCommit);
                    // The count adds the batch size, the number of selected workflows, not the
                    // rows actually deleted.
                    totalDelete += iLenghtEval;
                    i += iLenghtEval;
                }
            }
            catch (Exception e)
            {
                string displayMessage = e.Message + "\r\n" + e.StackTrace;
                writer.WriteError(displayMessage);
                System.Console.WriteLine(displayMessage);
            }
            finally
            {
                writer.WriteInfo(string.Format("{0} Workflows have been deleted", totalDelete));
                writer.WriteInfo("END: Delete finished Worklows");
            }
        }

        /// <summary>
        /// Performs  performance rescanning mode for a set of workflow instances.
        /// </summary>
        /// <param name="workflows">The list of workflow template names. '*' symbol stands for all installed workflow templates.</param>
        /// <param name="aMode">Workflow responsibility rescan mode.</param>
        public void RescanResponsibility(string workflows, WorkflowRescanModes aMode)
        {
            // Rescans responsibilities of every running workflow matching the names. Each workflow
            // goes through RescanCurrentStepsResponsibility; errors are logged and the loop
            // continues, rescanned steps are summed, and the summary reports that sum with the
            // collected mail count before the mail is sent.
            IAlfaLogWriter writer = ms.Context.LogWriter;
            writer.WriteInfo("BEGIN: Rescan Responsibility");

            try
            {
                AlfaStrArray allWfToStart = new AlfaStrArray(workflows, ',');
                if (allWfToStart.Count == 1 && allWfToStart[0].Equals("*"))
                {
                    allWfToStart.Clear();
                }
                for (int i = 0; i < allWfToStart.Count; i++)
                {
                    if (!DesignTimeTemplates.Contains(allWfToStart[i]))
                    {
                        writer.WriteError(String.Format(Tr.Translate("Specified workflow template {0} does not exist."), allWfToStart[i]));
                    }
                }

                //Se leen todos los pasos que se desean rescanear (se solicita campo attribute = Name pues tiene índice para evitar Table Scan, y siempre devuelve algo
                AlfaSql sql = new AlfaSql(ModelSourceConstants.Workflow.CLASS_NAME, "Name", "Name");
                sql.Where = "(AND " + ModelSourceConstants.Workflow.STATE_ATTRIBUTE_NAME + " LIKE '" + $"{AlfaWorkflow.States.Running}" + "'" +
                             GetWhereByNameSql(workflows, false) + ")";

                AlfaDataSet wfSet = ms.GetDataSet(sql);
                if (writer.IsVerboseMode)
                {
                    writer.WriteInfo(string.Format(Tr.Translate("{0} workflows have been checked."), wfSet.Count));
                }
                if (wfSet.Count == 0)
                {
                    return;
                }
                CollectEMails = true;
                CollectValidatedTemplates = true;
                int stepCount = 0;
                for (int i = 0; i < wfSet.Count; i++)
                {
                    try
                    {
                        int iRescannedSteps = 0;
                        ErrorState result = AlfaWorkflowManager.RescanCurrentStepsResponsibility(ms, wfSet[i].Reference, ref iRescannedSteps, aMode);
                        if (result.IsError)
                        {
                            writer.WriteError(result.Message);
                        }
                        else
                        {
                            if (writer.IsVerboseMode)
                            {
                                writer.WriteInfo(result.Message);
                            }
                        }
                        stepCount += iRescannedSteps;
                    }
                    catch (Exception e)
                    {
                        writer.WriteError(e);
                    }
                }
                string info = string.Format(Tr.Translate("{0} workflow steps rescanned"), stepCount) + ", " + string.Format(Tr.Translate("{0} notifications are being created"), CollectedEMails.Count);
                writer.WriteInfo(info);
                AlfaWorkflowManager.SendCollectedEMais(ms);
            }
            catch (Exception e)
            {
                string displayMessage = e.Message + "\r\n" + e.StackTrace;
                writer.WriteError(displayMessage);
                return;
            }
            finally
            {
                writer.WriteInfo("END: Rescan Responsibility");
            }
        }
        #endregion

        public static string OBJECT_DETAILS_PROPERTY_GROUP_NAME = "Object Details";
        public static string WORKFLOW_DB_TABLE_NAME = "WORKFLOW";
        public static string WORKFLOWSTEP_DB_TABLE_NAME = "WORKFLOWSTEP";
        /// <summary>
        /// Static, so shared by every manager in the process: when true, ValidateTemplate stores
        /// each outcome in ValidatedTemplates. The batch entry points switch it on.
        /// </summary>
        public static bool CollectValidatedTemplates = false;
        public static Dictionary<string, string> LocalTranslations = new Dictionary<string, string>();
        /// <summary>
        /// Static switch for mail collection; the batch entry points set it and SendCollectedEMais
        /// resets it after sending CollectedEMails, the pending mail list shared by all managers in
        /// the process.
        /// </summary>
        public static bool CollectEMails = false;
        public static EMailInfoArray CollectedEMails = new EMailInfoArray(1000);
        //Validación
        public static Dictionary<AlfaReference, string> ValidatedTemplates = new Dictionary<AlfaReference, string>();
    }
}
