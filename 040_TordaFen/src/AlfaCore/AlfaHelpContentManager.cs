/*
 * Keeps an in-memory cache of help-context entries read from a model class, merges entries from
 * JSON files into that class, and builds display-ready help text for a view. The constructor calls
 * Init, which runs ReadFromDatabase. ReadFromDatabase empties the cache and rebuilds it from each
 * row's serialized ContextContent, attaching the row reference. ProcessHelpContextContents parses
 * every file before SaveIntoDatabase compares entries with the cache, writes creates and updates
 * inside one in-memory transaction, then reloads the cache. GetHelpContentByID reads only the
 * cache, and rewrites image and page-link names into help-server paths under the current culture's
 * two-letter language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Newtonsoft.Json.Linq;
using QuanoLix;
using System.Globalization;

namespace AlfaCore
{
    public class AlfaHelpContentManager
    {
        #region [Constants & fields defination]

        private AlfaModelSource _ms = null;

        /// <summary>
        /// The cache that lookups and create/update decisions read; it is changed only through
        /// Clear and AddObject, called from ReadFromDatabase.
        /// </summary>
        private HelpContextContents _hlpContents = new HelpContextContents();

        public static string HELPCONTEXTCONTENT_Class = "ALFA_HELPCONTEXTCONTENT";

        public static string HELPCONTEXTCONTENT_ContextID = "ContextID";
        private string HELPCONTEXTCONTENT_ContextContent = "ContextContent";
        private string Briritor_DefaultView = "Briritor_DefaultView";
        /// <summary>
        /// Starts with a space and is appended after a closing quote in UpateHelpContent_Links, so
        /// the attributes land after the href value.
        /// </summary>
        private string PageLinkAttribs = @" target=""_blank"" rel=""noopener noreferrer""";
        

        #endregion [Constants & fields defination]

        #region [Public methods ]

        public AlfaHelpContentManager(AlfaModelSource ms)
        {
            _ms = ms;
            // Reading happens during construction, so ms must already be usable and its class list
            // loaded.
            Init();
        }

        public void Init()
        {
            ReadFromDatabase();
        }

        public string ProcessHelpContextContents(List<string> lstFileNames)
        {
            string processedMsg = Tr.Translate("Files could not be processed.");
            HelpContextContents jsonHlpContext = new HelpContextContents();

            foreach (string fileItem in lstFileNames)
            {
                // The top-level JSON of each file has to be an array for the cast to give a value
                // to iterate.
                JArray arrObj = JsonUtils.DeserializeObject(File.ReadAllText(fileItem)) as JArray;
                foreach (JToken item in arrObj)
                {
                    JObject eachObj = (JObject)item;
                    HelpContextContent hlpCntxtContent = new HelpContextContent();
                    hlpCntxtContent = hlpCntxtContent.GetHelpCntxtContent(eachObj);
                    // Entries from files never keep a reference; SaveIntoDatabase assigns one only
                    // when the Context_Id matches a cached entry.
                    hlpCntxtContent.Reference = null;
                    jsonHlpContext.Add(hlpCntxtContent);
                }//End of foreach Token
            }//End of foreach file

            // Any failure while reading or parsing a file is thrown here, before anything is
            // saved.
            return SaveIntoDatabase(jsonHlpContext);
        }

        public string SaveIntoDatabase(HelpContextContents helpContextContents)
        {
            // Returned only when the class is missing; on success it is replaced by the counts
            // message, and an exception skips both.
            string sProcessMsg = string.Format(Tr.Translate("Class {0} not found."), HELPCONTEXTCONTENT_Class);
            AlfaClass hlpContentClass = _ms.FindClassByName(HELPCONTEXTCONTENT_Class);
            if (hlpContentClass == null)
            { return sProcessMsg; }

            HelpContextContents createHlpContextContents = new HelpContextContents();
            HelpContextContents updateHlpContextContents = new HelpContextContents();

            foreach (var item in helpContextContents)
            {
                HelpContextContent alreadyDefItem = _hlpContents.Find(searchitm =>
                {
                    return string.Equals(searchitm.Context_Id, item.Context_Id, StringComparison.OrdinalIgnoreCase);
                });

                // Duplicate checking applies only to the create list. With cache "INTRO" and input
                // "Intro", "intro", "Setup", both Intro variants go to the update list (the later
                // one is written last) and Setup is created once.
                HelpContextContent alreadyInCreateList = createHlpContextContents.Find(searchitm =>
                {
                    return string.Equals(searchitm.Context_Id, item.Context_Id, StringComparison.OrdinalIgnoreCase);
                });

                if (alreadyDefItem != null)
                {
                    //Assign reference, so that the item gets updated.
                    item.Reference = alreadyDefItem.Reference;
                    updateHlpContextContents.Add(item);
                }
                else if (alreadyInCreateList == null)
                {
                    //JSON object to be inserted.
                    createHlpContextContents.Add(item);
                }
            }//End of foreach HlpContextContents item

            bool bSucceeded = false;

            // Creates and updates share this transaction, and bSucceeded becomes true only if both
            // writes return without throwing.
            _ms.StartInMemoryTransaction(true);
            try
            {
                if (createHlpContextContents.Any()) { CreateNewInstanceInDB(hlpContentClass, createHlpContextContents); }
                if (updateHlpContextContents.Any()) { UpdateExistingInstanceInDB(updateHlpContextContents); }

                bSucceeded = true;
                sProcessMsg = string.Format(Tr.Translate("Selected files processed sucessfully. {0} entries created & {1} entries updated."), createHlpContextContents.Count, updateHlpContextContents.Count);
            }
            finally
            {
                _ms.EndInMemoryTransaction(bSucceeded, false);
            }            

            // Runs only when no exception escaped. It picks up the references of new rows and the
            // updated content for later lookups.
            ReadFromDatabase();

            return sProcessMsg;
        }

        public Dictionary<string, string> GetHelpContentByID(string id)
        {
            Dictionary<string, string> dtFoundContexts = new Dictionary<string, string>();
            List<HelpContextContent> foundItems = null;

            if (!string.IsNullOrWhiteSpace(id))
            {                
                // An entry matches when its Context_Views list contains the id, ignoring case.
                foundItems = _hlpContents.FindAll(item => ((item.Context_Views != null) && (item.Context_Views.Any()) && item.Context_Views.Contains(id, StringComparer.OrdinalIgnoreCase)));

                if (foundItems != null && foundItems.Any())
                {
                    // A lower Context_Priority comes first. Because headings are dictionary keys,
                    // the first entry for each heading wins.
                    foundItems = foundItems.OrderBy(ord => ord.Context_Priority).ToList();
                }
            }

            //If the searched item is empty from the HelpContextContent, then append the default view's context
            if (foundItems == null || !foundItems.Any()) { foundItems = _hlpContents.FindAll(item => ((item.Context_Views != null) && (item.Context_Views.Any()) && item.Context_Views.Contains(Briritor_DefaultView, StringComparer.OrdinalIgnoreCase))); }

            // When id is blank or nothing matched, the default-view entries replace the result and
            // keep cache order without sorting.
            foundItems.ForEach(hlpContent =>
            {
                string sHeading = (hlpContent != null && !string.IsNullOrWhiteSpace(hlpContent.Context_Heading)) ? hlpContent.Context_Heading : string.Empty;
                string sContent = (hlpContent != null && !string.IsNullOrWhiteSpace(hlpContent.Context_Content)) ? UpdateHelpContent(hlpContent) : string.Empty;

                // All entries with a blank heading share the empty key, so only the first of them
                // is kept.
                if (!dtFoundContexts.ContainsKey(sHeading)) { dtFoundContexts.Add(sHeading, sContent); }
            });

            // Guarantees callers always receive at least one heading/content pair.
            if (!dtFoundContexts.Any()) { dtFoundContexts.Add(Tr.Translate("No help content found."), Tr.Translate("Contact administrator to initialize help contents.")); }
            return dtFoundContexts;
        }

        public string GetHelpCenterContent(string sHtmlFileName = "index.html")
        {
            string locPrefix = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            // With culture en-US and help server H, the default call builds H/en/index.html.
            string sHelpServerPath = _ms.GetHelpServer() + "/" + locPrefix + "/" + sHtmlFileName;

            return "<a href=\"" + sHelpServerPath + "\" target=\"_blank\" rel=\"noopener noreferrer\">Open Briritor Help Center</a>";
        }

        #endregion [Public methods ]

        #region [Private methods]

        private void Clear()
        {
            _hlpContents.Clear();
        }//End of Clear()

        private void ReadFromDatabase()
        {
            Clear();

            // Without the class the cache stays empty, so GetHelpContentByID returns the
            // placeholder pair.
            if (!_ms.Classes.Contains(AlfaHelpContentManager.HELPCONTEXTCONTENT_Class))
            { return; }

            AlfaSql sql = new AlfaSql(AlfaHelpContentManager.HELPCONTEXTCONTENT_Class, AlfaHelpContentManager.HELPCONTEXTCONTENT_ContextID + "," + HELPCONTEXTCONTENT_ContextContent, AlfaHelpContentManager.HELPCONTEXTCONTENT_ContextID);
            AlfaDataSet ds = _ms.GetDataSet(sql);

            for (int i = 0; i < ds.Count; i++)
            {
                HelpContextContent obj = ReadObject(ds, i);
                if (obj != null)
                {
                    // The row reference, not the JSON, supplies the reference that
                    // SaveIntoDatabase uses to select updates.
                    obj.Reference = ds.Rows[i].Reference;
                    AddObject(obj);
                }
            }//End of for( int i = 0; i < ds.Count; i++ )
        }//End of private void ReadFromDatabase()

        private HelpContextContent ReadObject(AlfaDataSet ds, int iRow)
        {
            new HelpContextContent();
            // Context_Id and all other fields come from the JSON in ContextContent; the ContextID
            // column is not read back here.
            HelpContextContent content = JsonUtils.DeserializeObject<HelpContextContent>(ds.GetString(iRow, HELPCONTEXTCONTENT_ContextContent), false);

            return content;
        }//End of private HelpContextContent ReadObject( AlfaDataSet ds, int iRow )

        private void AddObject(HelpContextContent anHlpContent)
        {
            _hlpContents.Add(anHlpContent);
        }//End of private void AddObject( HelpContextContent anHlpContent )

        #region [Create from JSON file]

        /// <summary>
        /// Creates new instance of the help content in DB.
        /// </summary>
        /// <param name="hlpContentClass"></param>
        /// <param name="helpContextContents"></param>
        private void CreateNewInstanceInDB(AlfaClass hlpContentClass, HelpContextContents helpContextContents)
        {
            // Ids are reserved in blocks of this size. For 250 items, blocks are reserved at the
            // start and after the 100th and 200th items, and the inserts carry 100, 100 and then
            // 50 instances.
            int iBulkInstCount = 100;
            AlfaInstArray insts = new AlfaInstArray();

            int iStartID = _ms.ReserveInstanceId(hlpContentClass.Id, iBulkInstCount);
            int iCounter = 0;

            helpContextContents.ForEach(item =>
            {
                // The post-increment hands each instance the next id in the current reserved
                // block.
                AlfaInstance inst = hlpContentClass.CreateInstance(iStartID++);
                iCounter++;
                PopulateInstance(ref inst, item);

                insts.Add(inst);

                // Flushing at the block size keeps every instance within the ids reserved for it.
                if (iCounter == iBulkInstCount)
                {
                    iCounter = 0;
                    _ms.InsertInstancesIntoDatabase(insts);

                    insts = new AlfaInstArray();
                    iStartID = _ms.ReserveInstanceId(hlpContentClass.Id, iBulkInstCount);
                }
            });

            //If any item still pending in the AlfaInstArray.
            if (insts.Count > 0) { _ms.InsertInstancesIntoDatabase(insts); }
        }

        private void UpdateExistingInstanceInDB(HelpContextContents helpContextContents)
        {
            helpContextContents.ForEach(item =>
            {
                AlfaInstance inst = _ms.GetInstanceForUpdate(item.Reference);
                // Cleared after the instance is fetched, so the object serialized by
                // PopulateInstance no longer carries the reference.
                item.Reference = null;
                PopulateInstance(ref inst, item);
            });
        }

        private void PopulateInstance(ref AlfaInstance inst, HelpContextContent helpContext)
        {
            inst.PutValue(HELPCONTEXTCONTENT_ContextID, helpContext.Context_Id);
            // The whole entry is stored as JSON, and its id is also stored in its own column,
            // which ReadFromDatabase selects.
            string item = JsonUtils.SerializeObject(helpContext, false, false);
            inst.PutValue(HELPCONTEXTCONTENT_ContextContent, item);
        }

        #endregion [Save into Database]

        #region [Process help contents]

        private string UpdateHelpContent(HelpContextContent content)
        {
            string sHlpContent = content.Context_Content;

            // Images are rewritten before links, and each step works on the output of the previous
            // one.
            sHlpContent = UpateHelpContent_Images(sHlpContent, content.Context_Images);
            sHlpContent = UpateHelpContent_Links(sHlpContent, content.Context_Links);

            return sHlpContent;
        }

        private string UpateHelpContent_Images(string sContent, List<string> cntxImages)
        {
            if ((cntxImages == null) || !cntxImages.Any()) { return sContent; }

            // Without Distinct, a repeated name such as a.png would be replaced twice, and the
            // second pass would prefix the already rewritten H/en/a.png again.
            cntxImages = cntxImages.Distinct().ToList();
            string locPrefix = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            string sHelpServerPath = _ms.GetHelpServer();

            cntxImages.ForEach(image =>
            {
                string sCurrImage = string.Empty;

                if (sContent.Contains(image)) { sCurrImage = $"{sHelpServerPath}/{locPrefix}/{image}"; }

                // Replace rewrites every occurrence of the name, including ones that appear inside
                // longer text.
                if (!string.IsNullOrWhiteSpace(sCurrImage)) { sContent = sContent.Replace(image, sCurrImage); }
            });

            return sContent;
        }

        private string UpateHelpContent_Links(string sContent, List<string> cntxLinks)
        {
            if ((cntxLinks == null) || !cntxLinks.Any()) { return sContent; }

            string locPrefix = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            string sHelpServerPath = _ms.GetHelpServer();

            cntxLinks.ForEach(pagelink =>
            {
                string sCurrPagelink = string.Empty;

                if (sContent.Contains(pagelink))
                {
                    // Given content href="p.html">, the result is href="H/en/p.html "
                    // target="_blank" rel="noopener noreferrer">. The link's own closing quote is
                    // replaced, and the closing quote at the end of PageLinkAttribs takes its
                    // place.
                    sCurrPagelink = $"{sHelpServerPath}/{locPrefix}/{pagelink} \"{PageLinkAttribs}";
                }

                // Only a link name directly followed by a quote is replaced. A name that passes
                // the Contains check but appears without a quote is left unchanged.
                if (!string.IsNullOrWhiteSpace(sCurrPagelink)) { sContent = sContent.Replace($"{pagelink}\"", sCurrPagelink); }
            });

            return sContent;
        }//End of UpateHelpContent_Links( string sContent, List<string> cntxLinks )

        #endregion [Process help contents]

        #endregion [Private methods]
    }
}
