/*
 * Offers type-ahead suggestions for a control by running one query per keystroke prefix and
 * turning the rows into reference/image pairs for the base list. Either factory inspects an
 * AlfaControl after running its presentation event through the view, and builds an instance with
 * either a ready SQL query or a set of class names. CreateNewContent then picks the query path
 * when a query is present and the per-class search path otherwise, and stores the result in
 * listSource. The model source, query text and class list are fixed at construction except that
 * AddClass can extend the class list later.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;
using AlfaCore;
using QuanoLix.Utilities;
using StringExtensions = QuanoLix.Utilities.StringExtensions;

namespace PrideRen
{
    public partial class AutoSuggestSearchList : AutoSuggestList
    {
        /// <summary>
        /// Holds the same name as the history table queried in CreateFromControlPreviousSearchs.
        /// </summary>
        public const string SEARCH_STRINGS_CLASS = "ALFA_SEARCH_STRING_HISTORY";

        private AlfaModelSource ms = null;
        
        /// <summary>
        /// When non-empty this query takes precedence over classNames in CreateNewContent, even if
        /// classes were also given.
        /// </summary>
        private string contentQuery = "";
        /// <summary>
        /// Kept free of duplicates by every path that fills it, so a class is never searched twice.
        /// </summary>
        private List<string> classNames = new List<string>();

        public AutoSuggestSearchList(AlfaModelSource aMS, string aClassName): base()
        {
            ms = aMS;
            // Null or empty names and repeats are ignored, so the list may stay empty.
            if (!StringExtensions.IsEmptyOrNull(aClassName))
                if (!classNames.Contains(aClassName))
                    classNames.Add(aClassName);
        }

        public AutoSuggestSearchList(AlfaModelSource aMS, IEnumerable<string> aClassNames)
            : base()
        {
            ms = aMS;
            if (aClassNames != null)
            {
                // Distinct drops repeated names; a null sequence leaves the list empty.
                classNames.AddRange(aClassNames.Distinct());
            }
        }

        public AutoSuggestSearchList(AlfaModelSource aMS, IEnumerable<string> aClassNames, string aContentQuery)
            : this(aMS, aClassNames)
        {
            contentQuery = aContentQuery;
        }

        private static string EscapeSqlLiteral(string aValue)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g.
            // it's becomes it''s; null passes through unchanged.
            return aValue == null ? null : aValue.Replace("'", "''");
        }
        
        public static AutoSuggestSearchList CreateFromControlPreviousSearchs(AlfaControl aControl)
        {
            AutoSuggestSearchList autoSuggestSearchList = null;

            string contentQuery = "";

            try
            {
                // Returns null when the control already has a suggestor, lacks a definition or has
                // look-ahead typing turned off.
                if (aControl.Suggestor!=null || aControl.ControlDef==null || !aControl.ControlDef.EnableLookAheadTyping) return autoSuggestSearchList;
                if (aControl.View.IsEditor || aControl.View.IsMultiEditor) return autoSuggestSearchList;
                if (aControl.View.ModelSource.UseAria) return autoSuggestSearchList;

                PresentationEvent presentationEvent = null;
                // Only text-valued Edit controls get search history suggestions; any other control
                // returns null here.
                if (aControl.Type == "Edit"
                    && aControl.ControlDef.ValueType == AlfaValueType.Text) 
                {
                    presentationEvent = new PresentationEvent(aControl.View, PresentationEventType.Control_Edit, ButtonOperation.Searching);
                }
                else
                    return autoSuggestSearchList;

                presentationEvent.ButtonId = aControl.Id;
                // The event is preprocessed before the view's selector, base reference and context
                // are read below.
                aControl.View.PreprocessEvent(presentationEvent);

                string baseClass = "";
                // The selector's start class is preferred; otherwise the class of the view's base
                // reference is used, and an empty reference leaves the base class empty.
                if (aControl.View.SelectorInfo != null)
                {
                    baseClass = aControl.View.SelectorInfo.StartClass;
                }
                else
                {
                    if (!aControl.View.BaseReference.IsEmpty)
                    {
                        AlfaClass cl = aControl.View.ModelSource.FindClassById(aControl.View.BaseReference.ClassId);
                        if (cl != null) baseClass = cl.Name;
                    }
                }

                AlfaClass contextClass = null;
                if (aControl.View.ContextInstance != null)
                    contextClass = aControl.View.ContextInstance.Class;

                SolutionOptions solutionOptions = aControl.View.GetSolutionOptions();
                
                contentQuery = "SELECT '0-0-0' AS REFSTR, SEARCH_STRING FROM ALFA_SEARCH_STRING_HISTORY ";
                // Each filter below either matches a value or requires the column to be NULL, so
                // only history rows saved with exactly the same control, view, property, base
                // class and context class qualify.
                contentQuery += " WHERE CONTROL_ID = '" + EscapeSqlLiteral(aControl.Name) + "' ";

                if (solutionOptions != null && solutionOptions.SearchOnlyCurrentUserStrings)
                    contentQuery += " AND A_USER = '" + EscapeSqlLiteral(aControl.View.ModelSource.User.Reference.ToString()) + "'";

                contentQuery += " AND VIEW_NAME = '" + EscapeSqlLiteral(aControl.View.Name) + "' ";

                if (!string.IsNullOrEmpty(aControl.PropertyName))
                    contentQuery += " AND CONTEXT_PROPERTY = '" + EscapeSqlLiteral(aControl.PropertyName) + "' ";
                else contentQuery += " AND CONTEXT_PROPERTY IS NULL ";

                if (!string.IsNullOrEmpty(baseClass))
                {
                    contentQuery += " AND BASE_CLASS = '" + EscapeSqlLiteral(baseClass) + "' ";
                }
                else contentQuery += " AND BASE_CLASS IS NULL ";


                if (contextClass != null)
                {
                    contentQuery += " AND CONTEXT_CLASS = '" + EscapeSqlLiteral(contextClass.Name) + "' ";
                }
                else contentQuery += " AND CONTEXT_CLASS IS NULL ";
                // The culture is compared as its numeric LCID, so it is appended without quotes.
                contentQuery += " AND CULTURE = " + aControl.View.ModelSource.CurrentCulture.LCID.ToString() + " ";
                // The LIKE placeholder prefix depends on the driver: Oracle gets a colon, others
                // an at sign; GetQueryContentDataSet supplies a value under both names.
                if (AlfaRunTimeEnv.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)                
                {
                    contentQuery += " AND SEARCH_STRING LIKE :SEARCH_PATTERN ";
                }
                else
                {
                    contentQuery += " AND SEARCH_STRING LIKE @SEARCH_PATTERN ";
                }
                // Grouping collapses repeated entries of the same search string into one
                // suggestion.
                contentQuery += " GROUP BY SEARCH_STRING ";

                // No class names are passed, so this list always takes the query path in
                // CreateNewContent.
                autoSuggestSearchList = new AutoSuggestSearchList(aControl.View.ModelSource, null, contentQuery);
            }
            catch (Exception e)
            {
                // Any failure is logged at debug level and the method returns null, leaving the
                // control without suggestions.
                LogHelper.WriteDebug(LogSubjects.Data, e.Message, e);
            }

            return autoSuggestSearchList;
        }

        public static AutoSuggestSearchList CreateFromControl(AlfaControl aControl)
        {
            AutoSuggestSearchList autoSuggestSearchList = null;

            try
            {
                PresentationEvent presentationEvent = null;
                // RoleEditSearch controls raise their own event type; every other control raises
                // the plain edit-search event.
                if (aControl.Type == "RoleEditSearch")
                    presentationEvent = new PresentationEvent(aControl.View, PresentationEventType.Control_RoleEditSearch, ButtonOperation.Searching);
                else
                    presentationEvent = new PresentationEvent(aControl.View, PresentationEventType.Control_EditSearch, ButtonOperation.Searching);

                presentationEvent.ButtonId = aControl.Id;
                aControl.View.PreprocessEvent(presentationEvent);

                // The selector info comes from the event's action info after preprocessing has
                // filled it in.
                AlfaSelectorInfo selectorInfo = presentationEvent.ActionInfo.SelectorInfo;

                string contentQuery = "";
                AlfaStrArray classNames = new AlfaStrArray();

                if (selectorInfo != null)
                {
                    if (selectorInfo.SelectorDef != null)
                        contentQuery = selectorInfo.SelectorDef.LookaheadQuery;


                    if (selectorInfo.SelectableClasses.Count > 0)
                        classNames.Set(selectorInfo.SelectableClasses);
                }

                // Falls back to the type info of the bound property on the view's base class when
                // the selector named no classes.
                if (classNames.Count == 0)
                {
                    if ((aControl.PropertyName != "") && !aControl.View.BaseReference.IsEmpty)
                    {
                        AlfaClass cl = aControl.View.ModelSource.FindClassById(aControl.View.BaseReference.ClassId);
                        if (cl != null)
                        {
                            AlfaProperty prop = cl.GetProperty(aControl.PropertyName);
                            if ((prop != null) && (prop.TypeInfo != null) && (prop.TypeInfo.Count > 0)) classNames.Set(prop.TypeInfo);
                        }
                    }
                }

                // A list is returned only if there is something to search, either classes or a
                // query; otherwise the result stays null.
                if ((classNames.Count > 0) || (contentQuery != ""))
                    autoSuggestSearchList = new AutoSuggestSearchList(aControl.View.ModelSource, classNames, contentQuery);
            }
            catch (Exception e) {
                LogHelper.WriteDebug(LogSubjects.Data, e.Message, e);
            }

 	        return autoSuggestSearchList;
        }

        public void AddClass(string aClassName) {
            // Same rule as the single-class constructor: empty names and duplicates are skipped.
            if (!StringExtensions.IsEmptyOrNull(aClassName))
                if (!classNames.Contains(aClassName))
                    classNames.Add(aClassName);
        }

        public override void CreateNewContent(string fromText) {

            // Cleared first so that an empty setup, an empty result or a null data set leaves no
            // stale suggestions.
            listSource = null;

            if (!classNames.Any() && (contentQuery == ""))
             return;
            
            AlfaDataSet ds = null;

            if (contentQuery != "")
                ds = GetQueryContentDataSet(fromText);
            else 
                ds = GetStandardContentDataSet(fromText);

            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;

            object[] newContent = new object[ds.Count];
            for (int i = 0; i < ds.Count; i++)
            {
                // Each row becomes a reference plus a display image whose parts are joined with a
                // space.
                AlfaRefImage info = ds.GetRefImage(i, " ");
                newContent[i] = info;
            }

            listSource = newContent;
        }

        private AlfaDataSet GetQueryContentDataSet(string fromText)
        {
            AlfaDataSet ds = null;

            if (contentQuery == "")
             return ds;

            // The typed text has its quotes doubled and is wrapped as a quoted prefix pattern,
            // e.g. ab becomes 'ab%'.
            fromText = fromText.Replace("'", "''");
            fromText = "'" + fromText + "%'";
            var param = new AlfaNameValueCollection(4);
            // Both placeholder spellings are added so the query matches whichever driver syntax it
            // was built with.
            param.Add(":SEARCH_PATTERN", fromText);
            param.Add("@SEARCH_PATTERN", fromText);

            GeneralQueryExecutor queryExecutor = new GeneralQueryExecutor(ms);
            ds = queryExecutor.ExecuteQuery(contentQuery, "", BaseReference, ContextReference, param);
            
            return ds;
        }

        private AlfaDataSet GetStandardContentDataSet(string fromText)
        {
            AlfaDataSet ds = null;

            if (!classNames.Any())
             return ds;

            bool multiClass = false;

            // Every class's matches are merged into this one data set, which has a single Name
            // column.
            ds = ms.Context.CreateDataSet();

            ds.AddColumn("Name", AlfaValueType.Text, false);
            multiClass = (classNames.Count > 1);
            foreach (string className in classNames)
            {
                try
                {
                    string imageProperties = string.Empty;
                    string searchField = "";

                    //Buscar las propiedades personalizadas
                    AlfaClassSettings classSettings = ms.Solution.GetClassSettings(className);
                    // Search and image properties come from the solution's class settings first;
                    // the view manager defaults only fill what is still empty, and Name is the
                    // last fallback.
                    if (classSettings != null)
                    {
                        searchField = classSettings.SearchProperty;
                        imageProperties = classSettings.ImageProperties;
                    }

                    classSettings = ms.ViewManager.GetDefaultClassSettings(className);
                    if ( searchField=="" && classSettings != null)
                        searchField = classSettings.SearchProperty;
                    if (imageProperties=="" && classSettings != null)
                        imageProperties = classSettings.ImageProperties;

                    if (searchField == "")
                        searchField = "Name";

                    if (imageProperties == "")
                       imageProperties = "Name";

                    string stereotypeName = "";
                    // Splits any stereotype name off the class name; the stereotype then filters
                    // rows only when the class has a Stereotype property.
                    string parsedClassName = AlfaClass.ParseClassName(className, ref stereotypeName);

                    AlfaSql sql = new AlfaSql(parsedClassName, imageProperties, searchField);

                    if (!string.IsNullOrEmpty(stereotypeName))
                    {
                        AlfaClass cl = ms.FindClassByName(parsedClassName);
                        if ( cl!= null && cl.HasProperty("Stereotype"))
                            sql.Where = "Stereotype = '" + EscapeSqlLiteral(stereotypeName) + "'";
                    }

                    if (ms.User != null) sql.Mandates = ms.Context.UserMandateMask;
                    // The 20-row cap applies per class, so three classes can yield up to 60
                    // suggestions.
                    sql.MaxRecCount = 20;

                    string pattern = fromText.Replace("'", "''");

                    //SE NECESITA EL ESCAPE PARA EL UTILIZAR CARACTERES DEL LIKE ESPECIALES
                    pattern = pattern.Replace("\\", "\\\\");
                    pattern = pattern.Replace("_", "\\_");
                    pattern = pattern.Replace("%", "\\%");

                    sql.EscapeChar = '\\';

                    // The search property may list several fields separated by commas, and each
                    // becomes a prefix LIKE clause.
                    AlfaStrArray properties = new AlfaStrArray(searchField, ',');
                    string where = "";

                    for (int i = 0; i < properties.Count; i++)
                    {
                        where += " " + properties[i] + " like '" + pattern + "%'";
                    }

                    // Several fields are joined in prefix OR form, e.g. Name,Code gives (OR  Name
                    // like 'x%' Code like 'x%').
                    if (properties.Count > 1) where = "(OR " + where + ")";
                    
                    // Any stereotype filter set above is kept and combined with the search filter.
                    if (!string.IsNullOrEmpty(sql.Where)) where = "(AND " + sql.Where + " " + where + ")";
                    sql.Where = where;

                    AlfaDataSet dsAux = ms.GetDataSet(sql);
                    if (!AlfaDataSet.IsNullOrEmpty(dsAux))
                    {
                        for (int i = 0; i < dsAux.Count; i++)
                        {
                            AlfaRefImage info = dsAux.GetRefImage(i, " ");

                            int stereotype = dsAux[i].Stereotype;
                            string tag = "";

                            // When several classes are searched, each image gets the stereotype
                            // caption, or else the class caption, in brackets to tell same-named
                            // rows apart.
                            if (multiClass)
                            {
                                AlfaClass cl = ms.FindClassById(info.Reference.ClassId);
                                if (cl != null)
                                {
                                    // A stereotype index of -1 or one past the class's stereotype
                                    // list falls back to the class caption.
                                    if (stereotype != -1 && stereotype < cl.Stereotypes.Count)
                                    {
                                        AlfaStereotype st = cl.Stereotypes[stereotype];
                                        tag = Tr.TranslateMM(st.Caption);
                                    }
                                    else tag = Tr.TranslateMM(cl.Caption);
                                }

                                if (tag != "") info.Image = info.Image + " (" + tag + ")";
                            }

                            AlfaDataSetRow newrow = ds.AddEmptyRow(info.Reference);
                            newrow.Stereotype = stereotype;
                            newrow[0].Set(info.Image);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure for one class is logged and the loop moves on, so other classes
                    // still contribute rows.
                    LogHelper.WriteDebug(LogSubjects.Data, e.Message, e);
                }
            }

            // Sorting by Name interleaves results from all classes alphabetically.
            ds.SortByColumn("Name");

            return ds;
        }
    }
}
