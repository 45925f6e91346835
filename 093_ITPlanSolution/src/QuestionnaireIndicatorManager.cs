/*
 * Manages questionnaire indicators through static helpers over a model source or context, with the
 * data kept in database tables and model instances. It reads the per-reference JSON setting that
 * chooses which QuestionaryIndicator properties can be edited, and maps each property type to the
 * editor controls it allows. It copies the question, set and category hierarchy into runtime-copy
 * instances inside one in-memory transaction. It keeps the ordering keys SortNumber and
 * SortNumberNum, where a child's SortNumberNum begins with its parent's. It decides indicator
 * relevance from Including and Excluding question dependencies, and computes set and then category
 * scores through temporary tables. ComputeQuestionIndicatorScores runs the set step first because
 * the category step reads QUESTIONSETSCORE.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ITPlanSolution
{
    /// <summary>
    /// Every member is static or a nested type, so no state is kept between calls; each method
    /// works only through the model source or context it is given.
    /// </summary>
    public class QuestionnaireIndicatorManager
    {

        /// <summary>
        /// One entry of the JSON list stored in the string value EditableCustomProperties; Json.NET
        /// maps the public fields to JSON keys of the same names, so renaming a field changes which
        /// stored key it reads.
        /// </summary>
        public class QI_EditableCustomProperties
        {
            /// <summary>
            /// Name of a QuestionaryIndicator property; GetQuestionCustomProps returns these names
            /// for the included entries, in the order the JSON lists them.
            /// </summary>
            public string PropertyName = "";
            /// <summary>
            /// Only entries with true here are returned by GetQuestionCustomProps, while
            /// GetQuestionCustomPropsConfig returns every entry whatever this value is.
            /// </summary>
            public bool Included = false;
            /// <summary>
            /// Editor chosen for the property; it stays None when the JSON omits the key. The
            /// allowed choices for a property come from GetControlTypes.
            /// </summary>
            public ControlType ControlType = ControlType.None;
            /// <summary>
            /// Free text with no checks on it; for comparison, GetControlTypes produces "Enum" or
            /// an empty string as the subtype of a property.
            /// </summary>
            public string Subtype = "";

            /// <summary>
            /// Returns an empty list when the reference is null or empty, when the stored string is
            /// empty, or when the JSON is the literal null. A malformed JSON string is not caught
            /// here and throws from DeserializeObject, unlike GetQuestionCustomPropsConfig, which
            /// logs it.
            /// </summary>
            public static List<string> GetQuestionCustomProps(AlfaReference aRef, AlfaModelSource ms)
            {
                List<string> ret = new List<string>();
                if (!AlfaReference.IsNullOrEmpty(aRef))
                {
                    // The whole configuration is one JSON array held in this string value of the
                    // given reference.
                    string jsonQECP = ms.Context.GetStrValue(aRef, "EditableCustomProperties");
                    if (!string.IsNullOrEmpty(jsonQECP))
                    {
                        List<QI_EditableCustomProperties> QE_CPlist = JsonConvert.DeserializeObject<List<QI_EditableCustomProperties>>(jsonQECP);
                        // DeserializeObject gives null for the JSON literal null, which this check
                        // covers.
                        if (QE_CPlist != null)
                        {
                            // FindAll returns an empty list, not null, when no entry is included,
                            // and the loop then adds nothing.
                            List<QI_EditableCustomProperties> includedProps = QE_CPlist.FindAll(p => p.Included);
                            if (includedProps != null)
                            {
                                for (int i = 0; i < includedProps.Count; i++)
                                {
                                    ret.Add(includedProps[i].PropertyName);
                                }
                            }
                        }
                    }
                }
                return ret;
            }


            /// <summary>
            /// Returns every configured entry, included or not. Any exception, such as malformed
            /// JSON, is logged at debug level and swallowed, so the caller gets an empty list
            /// instead.
            /// </summary>
            public static List<QI_EditableCustomProperties> GetQuestionCustomPropsConfig(AlfaReference aRef, AlfaModelSource ms)
            {
                List<QI_EditableCustomProperties> ret = new List<QI_EditableCustomProperties>();
                try
                {
                    if (!AlfaReference.IsNullOrEmpty(aRef))
                    {
                        string jsonQECP = ms.Context.GetStrValue(aRef, "EditableCustomProperties");
                        if (!string.IsNullOrEmpty(jsonQECP))
                        {
                            ret = JsonConvert.DeserializeObject<List<QI_EditableCustomProperties>>(jsonQECP);
                        }
                    }
                }
                catch (Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
                }
                finally
                {
                    // Deserializing the literal null sets ret to null, so this step keeps the
                    // result non-null in every path, including the failing one.
                    if (ret == null)
                        ret = new List<QI_EditableCustomProperties>();
                }
                return ret;
            }

            /// <summary>
            /// Lists the QuestionaryIndicator properties that may be offered for editing: public,
            /// visible by both flags, named in PublicPropertyNames, and of a supported type.
            /// References must target exactly one class that has a Selector setting, and EnumSet
            /// needs EnumInfo. The list is empty when the class is not found.
            /// </summary>
            public static List<AlfaProperty> GetQuestionaryIndicatorCustomProperties(AlfaModelSource ms)
            {
                List<AlfaProperty> retProp = new List<AlfaProperty>();

                AlfaClass aClass = ms.FindClassByName("QuestionaryIndicator");
                if (aClass != null)
                {
                    AlfaPropertyArray alfaProps = aClass.Properties;
                    AlfaStrArray pubProps = aClass.PublicPropertyNames;
                    for (int i = 0; i < alfaProps.Count; i++)
                    {
                        AlfaProperty prop = alfaProps[i];
                        // All four checks must pass; a property that is public but missing from
                        // PublicPropertyNames is still skipped.
                        if ((prop.Accessibility == AlfaAccessibility.Public) && (prop.Visibility == Visibility.Visible) &&
                            prop.IsVisible && pubProps.Contains(prop.Name))
                        {

                            // Only these nine types pass; a property of any other type, such as
                            // MLString or ReferenceArray, is skipped here even though
                            // GetControlTypes gives controls for it.
                            if (prop.Type == AlfaValueType.Boolean ||
                                prop.Type == AlfaValueType.String ||
                                prop.Type == AlfaValueType.Integer ||
                                prop.Type == AlfaValueType.Real ||
                                prop.Type == AlfaValueType.Money ||
                                prop.Type == AlfaValueType.Enum ||
                                prop.Type == AlfaValueType.Text ||
                                prop.Type == AlfaValueType.EnumSet ||
                                prop.Type == AlfaValueType.Reference)
                            {

                                if (prop.Type == AlfaValueType.Reference || prop.Type == AlfaValueType.ReferenceArray)
                                {
                                    // A reference whose TypeInfo is null or lists several classes
                                    // is skipped, because one target class is needed to look up
                                    // its Selector.
                                    if (prop.TypeInfo == null || prop.TypeInfo.Count != 1)
                                    {
                                        continue; //# ja neaplūkot atsauces ar vairākām klasēm
                                    }
                                    // refClass is null when the type name does not resolve to a
                                    // class, and such a property is skipped just as one without a
                                    // Selector is.
                                    AlfaClass refClass = ms.FindClassByName(prop.TypeInfoAsString);
                                    if (refClass == null || string.IsNullOrEmpty(ms.Solution.GetClassSettings(refClass.Name, false).Selector))
                                    {
                                        continue; // # ja nav Selector iestatīts, tad nerādīt kā pieejamu vērtību
                                    }
                                }

                                // An EnumSet without EnumInfo has no list of options to pick from,
                                // so it is not offered.
                                if (prop.Type == AlfaValueType.EnumSet && string.IsNullOrEmpty(prop.EnumInfo))
                                {
                                    continue;
                                }

                                retProp.Add(prop);
                            }
                        }
                    }
                }


                return retProp;
            }

            /// <summary>
            /// Maps a property type to the controls allowed for it, with the first entry listed
            /// first, and sets subtype to "Enum" when values come from an enum list. For example,
            /// an Enum with EnumInfo gives ComboBox and RadioButtonGroup with "Enum", a String with
            /// EnumInfo gives only ComboBox, and an Integer without EnumInfo gives Edit. Types with
            /// no editor give an empty list.
            /// </summary>
            public static List<ControlType> GetControlTypes(AlfaProperty aProp, out string subtype, AlfaModelSource ms)
            {
                List<ControlType> ctList = new List<ControlType>();
                subtype = "";
                switch (aProp.Type)
                {
                    case AlfaValueType.String:
                    case AlfaValueType.Enum:
                    case AlfaValueType.Integer:
                    case AlfaValueType.Real:
                    case AlfaValueType.Money:
                    case AlfaValueType.MLString:
                        // An empty EnumInfo means free entry, so a plain edit box; otherwise the
                        // value is picked from the enum list.
                        if (aProp.EnumInfo == "")
                        {
                            ctList.Add(ControlType.Edit);
                        }
                        else
                        {
                            ctList.Add(ControlType.ComboBox);
                            // Only a true Enum also allows a radio group; String or numeric types
                            // with an enum list get the combo box alone.
                            if (aProp.Type == AlfaValueType.Enum)
                            {
                                ctList.Add(ControlType.RadioButtonGroup);
                            }
                            subtype = "Enum";
                        }
                        break;
                    case AlfaValueType.Text:
                        ctList.Add(ControlType.Memo);
                        break;
                    case AlfaValueType.Boolean:
                        ctList.Add(ControlType.Checkbox);
                        break;
                    case AlfaValueType.Reference:
                        ctList.Add(ControlType.EditSearch);
                        break;
                    case AlfaValueType.ReferenceArray:
                    case AlfaValueType.EnumSet:
                        // multiple options that apply in AlfaValueType.EnumColl and AlfaValueType.Class
                        if (aProp.Type == AlfaValueType.EnumSet)
                        {
                            // An EnumSet with no EnumInfo leaves the list empty and subtype as an
                            // empty string.
                            if (!string.IsNullOrEmpty(aProp.EnumInfo))
                            {
                                ctList.Add(ControlType.CheckedComboBox);
                                ctList.Add(ControlType.CheckedListBox);
                                subtype = "Enum";
                            }
                        }
                        else
                        {
                            // A ReferenceArray gets a checked list only when it targets a single
                            // class that has a Selector, which is the same rule
                            // GetQuestionaryIndicatorCustomProperties applies to references;
                            // otherwise the list is empty.
                            if (aProp.TypeInfo != null && aProp.TypeInfo.Count == 1)
                            {
                                AlfaClass refClass = ms.FindClassByName(aProp.TypeInfo[0]);
                                if (refClass != null && !string.IsNullOrEmpty(ms.Solution.GetClassSettings(refClass.Name, false).Selector))
                                {
                                    ctList.Add(ControlType.CheckedListBox);
                                }
                            }
                        }
                        break;
                    // These types, and any type not named, produce an empty list, meaning no
                    // editor is offered.
                    case AlfaValueType.InstanceCollection:
                        break;
                    case AlfaValueType.DataSet:
                        break;
                    case AlfaValueType.Custom:
                        break;
                    case AlfaValueType.Unknown:
                        break;
                    default:
                        break;
                }

                return ctList;
            }

        }

        /// <summary>
        /// Class names that GenerateRuntimeCopy looks up with FindClassByName; each copy instance
        /// stores the original in A_REF and the questionnaire in Questionnaire.
        /// </summary>
        public const string CLASS_QuestionRuntimeCopy = "QuestionRuntimeCopy";
        public const string CLASS_AnswerSetCategoryRuntimeCopy = "AnswerSetCategoryRuntimeCopy";
        public const string CLASS_QuestionSetRuntimeCopy = "QuestionSetRuntimeCopy";
        public const string CLASS_QuestionSetCategoryRuntimeCopy = "QuestionSetCategoryRuntimeCopy";

        /// <summary>
        /// Values of RELATIONS.PROPERTY on a QUESTIONDEPENDENCY row, whose TOREF rows list the
        /// source answers that exclude or include the target question.
        /// </summary>
        public const string PROP_TargetExcludingAnswers = "TargetExcludingAnswers";
        public const string PROP_TargetIncludingAnswers = "TargetIncludingAnswers";

        /// <summary>
        /// HTML hex color strings for the background and foreground of dependent-question rows.
        /// </summary>
        public const string DEPENDENTQUESTIONS_ROW_BGCOLOR_HTML = "#eee8aa";
        public const string DEPENDENTQUESTIONS_ROW_FGCOLOR_HTML = "#000000";

        /// <summary>
        /// The dependency SQL compares DEPENDENCYTYPE with ToString() of these members, so the
        /// column holds the names "Including" or "Excluding", not the numbers. Renaming a member
        /// would stop matching stored rows.
        /// </summary>
        public enum QuestionDependencyTypes
        {
            Including = 1, //Saskaņā
            Excluding = 2 //Neietver
        }

        public enum CustomEvReportSortType
        {
            QuestionSet_Object_Question = 1,
            QuestionSet_Question_Object = 2
        }

        /// <summary>
        /// The numbers are given explicitly because Json.NET writes enums as integers by default,
        /// so the stored EditableCustomProperties JSON keeps these values; renumbering would change
        /// what saved settings mean.
        /// </summary>
        public enum ControlType : int
        {
            None = 0,
            Edit = 1,
            Memo = 2,
            Checkbox = 3,
            ComboBox = 4,
            EditSearch = 5,
            CheckedListBox = 6,
            RadioButtonGroup = 7,
            CheckedComboBox = 8
        }

        /// <summary>
        /// Returns the translated label for each named control type. A value outside the enum, such
        /// as (ControlType)9, falls through to TranslateMM on its ToString(), which for an
        /// undefined value is the digits "9".
        /// </summary>
        public static string GetControlTypeTranslation(ControlType aType)
        {
            if (aType == ControlType.Edit)
            {
                return SolTr.Translate("Edit Control");
            }
            else if (aType == ControlType.Memo)
            {
                return SolTr.Translate("Memo Control");
            }
            else if (aType == ControlType.Checkbox)
            {
                return SolTr.Translate("Check Box Control");
            }
            else if (aType == ControlType.ComboBox)
            {
                return SolTr.Translate("Combo Box Control");
            }
            else if (aType == ControlType.EditSearch)
            {
                return SolTr.Translate("Edit Search Control");
            }
            else if (aType == ControlType.CheckedListBox)
            {
                return SolTr.Translate("Checked List Box Control");
            }
            else if (aType == ControlType.RadioButtonGroup)
            {
                return SolTr.Translate("Radio Button Group Control");
            }
            else if (aType == ControlType.CheckedComboBox)
            {
                return SolTr.Translate("Checked Combo Box Control");
            }
            else if (aType == ControlType.None)
            {
                return SolTr.Translate("Not Defined");
            }

            return Tr.TranslateMM(aType.ToString());
        }

        /// <summary>
        /// For each question row, it creates copy instances of the question, its set and the set's
        /// category, each once, and links the copies to each other and to aQuestionary. All
        /// creation happens in one in-memory transaction, which is ended in finally. Within one
        /// row, the category is copied before the set and the set before the question, because each
        /// child copy looks up its parent copy's reference in the tables filled before it.
        /// </summary>
        public static void GenerateRuntimeCopy(AlfaModelSource ms, AlfaReference aQuestionary, AlfaDataSet questionsDS, AlfaDatabase instCountDB = null)
        {
            bool inMemoryTrans = false;
            try
            {
                // questions and question sets are in 1 to M relation. Question instances are standing alone. Because of that we need to make sequence
                List<AlfaClass> aClassOrder = new List<AlfaClass>();
                // The three copy classes are found by name; aClassQSCReport, aClassQSReport and
                // aClassQReport are the classes used by CreateInstance below.
                AlfaClass aClassQReport = ms.FindClassByName(QuestionnaireIndicatorManager.CLASS_QuestionRuntimeCopy);
                aClassOrder.Add(aClassQReport);

                AlfaClass aClassQSReport = ms.FindClassByName(QuestionnaireIndicatorManager.CLASS_QuestionSetRuntimeCopy);
                aClassOrder.Add(aClassQSReport);

                AlfaClass aClassQSCReport = ms.FindClassByName(QuestionnaireIndicatorManager.CLASS_QuestionSetCategoryRuntimeCopy);
                aClassOrder.Add(aClassQSCReport);

                // The transaction starts before any copy is created. The finally passes
                // inMemoryTrans to EndInMemoryTransaction, and that flag is true only when the
                // whole loop finished without throwing.
                ms.StartInMemoryTransaction(true);

                // make copy
                Hashtable addedQuestions = new Hashtable(); // mapping between question ref and copy question ref
                // The three tables are keyed by the original reference and hold the copy's
                // reference. They stop duplicate copies: three questions of one set give three
                // question copies but one set copy and one category copy.
                Hashtable addedQuestionSets = new Hashtable(); // mapping between question set ref and copy question set ref
                Hashtable addedQuestionSetsCategories = new Hashtable(); // mapping between question set category ref and copy question set category ref

                for (int i = 0; i < questionsDS.Count; i++)
                {
                    // The row reference of questionsDS is taken as the question's reference.
                    AlfaReference aQRef = questionsDS[i].Reference;
                    AlfaRefValue aRef = null;

                    AlfaInstance question = ms.GetInstance(aQRef);
                    AlfaInstance questionSet = null;
                    AlfaInstance questionSetCategory = null;

                    if (question != null)
                    {
                        aRef = question.GetRefValue("QuestionSet");
                        // When QuestionSet is undefined or its instance is not found, questionSet
                        // stays null, so no set or category copy is made for this row.
                        if (aRef != null && aRef.Defined())
                        {
                            questionSet = ms.GetInstance(aRef.Datum);
                        }
                    }

                    if (questionSet != null)
                    {
                        aRef = questionSet.GetRefValue("QuestionSetCategory");
                        if (aRef != null && aRef.Defined())
                        {
                            questionSetCategory = ms.GetInstance(aRef.Datum);
                        }
                    }

                    // first take care about QUESTIONSETCATEGORY
                    AlfaInstance qscCopy = null;



                    AlfaInstance qsCopy = null;

                    AlfaInstance qCopy = null;


                    // The ContainsKey test makes the category copy once per original category,
                    // however many questions reach it.
                    if (questionSetCategory != null && !addedQuestionSetsCategories.ContainsKey(questionSetCategory.Reference))
                    {
                        // there is no copy instance for category so add it
                        if (instCountDB != null)
                        {
                            // When instCountDB is given, each copy's ID is reserved one at a time
                            // from that database for its class; otherwise CreateInstance assigns
                            // the ID.
                            int nextID = instCountDB.ReserveInstanceId(aClassQSCReport.Id, 1);
                            qscCopy = ms.CreateInstance(aClassQSCReport, nextID);
                        }
                        else
                        {
                            qscCopy = ms.CreateInstance(aClassQSCReport);
                        }
                        qscCopy.PutValue("A_REF", questionSetCategory.Reference);
                        qscCopy.PutValue("Questionnaire", aQuestionary);
                        addedQuestionSetsCategories[questionSetCategory.Reference] = qscCopy.Reference; // add question category
                    }



                    if (questionSet != null && !addedQuestionSets.ContainsKey(questionSet.Reference))
                    {
                        // there is no copy instance for set so add it
                        if (instCountDB != null)
                        {
                            int nextID = instCountDB.ReserveInstanceId(aClassQSReport.Id, 1);
                            qsCopy = ms.CreateInstance(aClassQSReport, nextID);
                        }
                        else
                        {
                            qsCopy = ms.CreateInstance(aClassQSReport);
                        }
                        qsCopy.PutValue("A_REF", questionSet.Reference);
                        qsCopy.PutValue("Questionnaire", aQuestionary);

                        AlfaReference aQSRef = null;
                        AlfaRefValue aRefVal = questionSet.GetRefValue("QuestionSetCategory");
                        if (aRefVal != null && aRefVal.Defined())
                        {
                            aQSRef = aRefVal.Datum;
                        }
                        // Looks up the category copy made above in this row or in an earlier one.
                        // If the set names a category whose instance was not found, the lookup
                        // gives null, so the copy's QuestionSetCategory is null and no relation is
                        // added.
                        AlfaReference aCopyQSCRef = aQSRef == null ? null : (AlfaReference)addedQuestionSetsCategories[aQSRef];
                        qsCopy.PutValue("QuestionSetCategory", aCopyQSCRef);

                        addedQuestionSets[questionSet.Reference] = qsCopy.Reference; // add question
                        if (aCopyQSCRef != null)
                            ms.AddRelation(aCopyQSCRef, "QuestionSets", qsCopy.Reference);
                    }

                    if (question != null && !addedQuestions.ContainsKey(question.Reference))
                    {
                        // there is no copy instance for question so add it

                        AlfaReference aCopyQSRef = null;
                        AlfaReference aQSRef = null;
                        AlfaRefValue aRefVal = question.GetRefValue("QuestionSet");
                        if (aRefVal != null && aRefVal.Defined())
                        {
                            aQSRef = aRefVal.Datum;
                        }
                        // The set copy was made above in this row or an earlier one, so the lookup
                        // finds it for any question whose set instance exists.
                        aCopyQSRef = (AlfaReference)addedQuestionSets[aQSRef];

                        if (instCountDB != null)
                        {
                            int nextID = instCountDB.ReserveInstanceId(aClassQReport.Id, 1);
                            qCopy = ms.CreateInstance(aClassQReport, nextID);
                        }
                        else
                        {
                            qCopy = ms.CreateInstance(aClassQReport);
                        }

                        qCopy.PutValue("A_REF", question.Reference);
                        qCopy.PutValue("Questionnaire", aQuestionary);
                        qCopy.PutValue("QuestionSet", aCopyQSRef);

                        // Adds the question copy to the set copy's Questions, alongside the
                        // QuestionSet value written just before.
                        ms.AddRelation(aCopyQSRef, "Questions", qCopy.Reference);

                        addedQuestions[question.Reference] = qCopy.Reference;
                    }
                }

                // This is reached only if every row was copied; it is the value the finally passes
                // on.
                inMemoryTrans = true;
            }
            catch (Exception ex)
            {
                // Logs the questionnaire and the message, then rethrows so the caller sees the
                // failure; the finally still ends the transaction with the flag false.
                LogHelper.WriteError(LogSubjects.Database, string.Format(Tr.Translate("Cannot generate the questionnaire '{0}' runtime copy data: {1}"), aQuestionary.ToString(), ex.Message));
                throw ex; // rethrow exception
            }
            finally
            {
                ms.EndInMemoryTransaction(inMemoryTrans, false);
            }
        }

        /// <summary>
        /// Atjaunina visas spējamās atbilžu kopijas sortēšanas izvērtības
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aRef"></param>
        public static void UpdateAnswerSortNumber(IAlfaContext aCntx, AlfaReference aRef)
        {
            // Looks for a stored ANSWER row with this reference and the answer set it has now. No
            // match means the answer is not stored yet or is stored under another set, and only
            // then is AfterMoveAnswer called to give it a position. Errors are logged at debug
            // level and not rethrown.
            try
            {
                AlfaReference anAnswerSet = aCntx.GetRefValue(aRef, "AnswerSet");
                // Both references are written into the SQL as quoted strings.
                string sql = " SELECT 1 FROM ANSWER WHERE REFSTR = '" + aRef.ToString() + "' AND ANSWERSET = '" + anAnswerSet.ToString() + "' ";
                AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);
                if (ds.Count == 0)
                {
                    AfterMoveAnswer(aCntx, aRef);
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
            }
        }

        /// <summary>
        /// Atjaunina visas spējamās jautājuma kopijas sortēšanas izvērtības
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aRef"></param>
        public static void UpdateQuestionSortNumber(IAlfaContext aCntx, AlfaReference aRef)
        {
            // When no stored QUESTION row has this reference and set, the question gets the next
            // number in its set: the highest stored SORTNUMBER plus 1. SortNumberNum is the set's
            // SortNumberNum followed by that number padded to 4 digits. For example, set
            // "00030002" and highest 7 give SortNumber "8" and SortNumberNum "000300020008".
            try
            {
                AlfaReference aQSRef = aCntx.GetRefValue(aRef, "QuestionSet");
                string sql = " SELECT 1 FROM QUESTION WHERE REFSTR = '" + aRef.ToString() + "' AND QUESTIONSET = '" + aQSRef.ToString() + "' ";
                AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);
                if (ds.Count == 0)
                {
                    // SORTNUMBER is ordered as a number, because as text "10" would sort before
                    // "9"; any driver other than SQL Server gets the Oracle form.
                    if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    {
                        sql = " SELECT SORTNUMBER FROM QUESTION WHERE QUESTIONSET = '" + aQSRef.ToString() + "' ORDER BY CAST(SORTNUMBER as int) DESC ";
                    }
                    else // Oracle
                    {
                        sql = " SELECT SORTNUMBER FROM QUESTION WHERE QUESTIONSET = '" + aQSRef.ToString() + "' ORDER BY TO_NUMBER(SORTNUMBER) DESC ";
                    }
                    ds = aCntx.ModelSource.GetDataSetSql(sql);

                    string QsSort = aCntx.GetStrValue(aQSRef, "SortNumberNum");

                    int sortVal = 0;
                    // An empty set gives no row, and an unparsable value makes TryParse leave 0,
                    // so in both cases the new number is 1.
                    if (ds.Count > 0)
                    {
                        int.TryParse(ds.GetString(0, "SORTNUMBER"), out sortVal);
                    }
                    sortVal++;
                    string sortValStr = sortVal.ToString();
                    // PadLeft pads but does not cut, so the fixed 4-digit width holds only for
                    // numbers up to 9999.
                    string sortValNumStr = QsSort + sortValStr.PadLeft(4, '0');

                    aCntx.PutValue(aRef, "SortNumber", sortValStr);
                    aCntx.PutValue(aRef, "SortNumberNum", sortValNumStr);
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
            }
        }

        /// <summary>
        /// Atjaunina visas spējamās jautājumu kopas kopijas sortēšanas izvērtības
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aRef"></param>
        public static void UpdateQuestionSetSortNumber(IAlfaContext aCntx, AlfaReference aRef)
        {
            // The same as UpdateQuestionSortNumber one level up: a set not stored under its
            // current category gets the highest SORTNUMBER in that category plus 1, and its
            // SortNumberNum is the category's SortNumberNum plus the padded number. For example,
            // category "0003" and highest 1 give "2" and "00030002".
            try
            {
                AlfaReference aQSCRef = aCntx.GetRefValue(aRef, "QuestionSetCategory");
                string sql = " SELECT 1 FROM QUESTIONSET WHERE REFSTR = '" + aRef.ToString() + "' AND QUESTIONSETCATEGORY = '" + aQSCRef.ToString() + "' ";
                AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);
                if (ds.Count == 0)
                {
                    if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    {
                        sql = " SELECT SORTNUMBER FROM QUESTIONSET WHERE QUESTIONSETCATEGORY = '" + aQSCRef.ToString() + "' ORDER BY CAST(SORTNUMBER as int) DESC ";
                    }
                    else // Oracle
                    {
                        sql = " SELECT SORTNUMBER FROM QUESTIONSET WHERE QUESTIONSETCATEGORY = '" + aQSCRef.ToString() + "' ORDER BY TO_NUMBER(SORTNUMBER) DESC ";
                    }
                    ds = aCntx.ModelSource.GetDataSetSql(sql);

                    string QSCSort = aCntx.GetStrValue(aQSCRef, "SortNumberNum");

                    int sortVal = 0;
                    if (ds.Count > 0)
                    {
                        int.TryParse(ds.GetString(0, "SORTNUMBER"), out sortVal);
                    }
                    sortVal++;
                    string sortValStr = sortVal.ToString();
                    string sortValNumStr = QSCSort + sortValStr.PadLeft(4, '0');

                    aCntx.PutValue(aRef, "SortNumber", sortValStr);
                    aCntx.PutValue(aRef, "SortNumberNum", sortValNumStr);
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
            }
        }

        /// <summary>
        /// Atjaunina visas spējamās jautājumu kopas kategorijas kopijas sortēšanas izvērtības
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aRef"></param>
        public static void UpdateQuestionSetCategorySortNumber(IAlfaContext aCntx, AlfaReference aRef)
        {
            // The top level has no parent, so a new category takes the highest SORTNUMBER over all
            // categories plus 1, and SortNumberNum is only that number padded. For example,
            // highest 2 gives "3" and "0003", which later starts every child key.
            try
            {
                string sql = " SELECT 1 FROM QUESTIONSETCATEGORY WHERE REFSTR = '" + aRef.ToString() + "' ";
                AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);
                if (ds.Count == 0)
                {
                    if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    {
                        sql = " SELECT SORTNUMBER FROM QUESTIONSETCATEGORY ORDER BY CAST(SORTNUMBER as int) DESC ";
                    }
                    else // Oracle
                    {
                        sql = " SELECT SORTNUMBER FROM QUESTIONSETCATEGORY ORDER BY TO_NUMBER(SORTNUMBER) DESC ";
                    }
                    ds = aCntx.ModelSource.GetDataSetSql(sql);

                    int sortVal = 0;
                    if (ds.Count > 0)
                    {
                        int.TryParse(ds.GetString(0, "SORTNUMBER"), out sortVal);
                    }
                    sortVal++;
                    string sortValStr = sortVal.ToString();
                    string sortValNumStr = sortValStr.PadLeft(4, '0');

                    aCntx.PutValue(aRef, "SortNumber", sortValStr);
                    aCntx.PutValue(aRef, "SortNumberNum", sortValNumStr);
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
            }
        }


        /// <summary>
        /// Pārvietojot atbildi, ir jāpārinicializē sakārtošanas kritēriji
        /// Un jāpievieno jaunā pozīcija - izpildīt pēc pārvietošanas
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="anAnswerRef"></param>
        public static void AfterMoveAnswer(IAlfaContext aCntx, AlfaReference anAnswerRef, int numMoved = 0)
        {
            try
            {
                AlfaInstance answer = aCntx.GetInstanceForUpdate(anAnswerRef);
                AlfaReference aAnswerSetRef = aCntx.GetRefValue(answer.Reference, "AnswerSet");
                string aAnswSortNumNum = aCntx.GetStrValue(answer.Reference, "SortNumberNum");
                // The category is read from the answer set, so an answer set without
                // AnswerSetCategory fails at the InstanceId below, and that error is logged by the
                // catch.
                AlfaReference aCategoryRef = aCntx.GetRefValue(aAnswerSetRef, "AnswerSetCategory");

                string sql = "";
                if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    sql = " SELECT SORTNUMBER FROM ANSWER WHERE ANSWERSET = '" + aAnswerSetRef.ToString() + "' ORDER BY CAST(SORTNUMBER as int) DESC ";
                }
                else // Oracle
                {
                    sql = " SELECT SORTNUMBER FROM ANSWER WHERE ANSWERSET = '" + aAnswerSetRef.ToString() + "' ORDER BY TO_NUMBER(SORTNUMBER) DESC ";
                }
                AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);

                string answSetNum = aAnswerSetRef.InstanceId.ToString().PadLeft(4, '0');
                string answSetCatNum = aCategoryRef.InstanceId.ToString().PadLeft(4, '0');
                // An answer already under the right prefix keeps its numbers, so calling this
                // again does not renumber it.
                if (!aAnswSortNumNum.StartsWith(answSetCatNum + answSetNum))
                {
                    // jaaizmaina
                    int sortVal = 0;
                    ds = aCntx.ModelSource.GetDataSetSql(sql);
                    if (ds.Count > 0)
                    {
                        int.TryParse(ds.GetString(0, "SORTNUMBER"), out sortVal);
                    }
                    if (numMoved == 0)
                    {
                        sortVal++;
                    }
                    else
                    {
                        sortVal += numMoved;
                    }
                    string sortValStr = sortVal.ToString();
                    string sortValNumStr = sortValStr.PadLeft(4, '0');
                    string sortNumNum = answSetCatNum + answSetNum + sortValNumStr;

                    answer.PutValue("SortNumber", sortValStr);
                    answer.PutValue("SortNumberNum", sortNumNum);
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
            }
        }
        /// <summary>
        /// Pārvietojot jautājumu, ir jāpārinicializē sakārtošanas kritēriji
        /// Un jāpievieno jaunā pozīcija - izpildīt pēc pārvietošanas
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aQuestionRef"></param>
        public static void AfterMoveQuestion(IAlfaContext aCntx, AlfaReference aQuestionRef, bool bIsSortQuestion = false, int numMoved = 0)
        {
            try
            {
                AlfaInstance question = aCntx.GetInstanceForUpdate(aQuestionRef);
                AlfaReference aQuestionSetRef = aCntx.GetRefValue(question.Reference, "QuestionSet");
                string aQuestSortNumNum = aCntx.GetStrValue(question.Reference, "SortNumberNum");

                string sql = "";
                if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    sql = " SELECT SORTNUMBER FROM QUESTION WHERE QUESTIONSET = '" + aQuestionSetRef.ToString() + "' ORDER BY CAST(SORTNUMBER as int) DESC ";
                }
                else // Oracle
                {
                    sql = " SELECT SORTNUMBER FROM QUESTION WHERE QUESTIONSET = '" + aQuestionSetRef.ToString() + "' ORDER BY TO_NUMBER(SORTNUMBER) DESC ";
                }


                string QsNum = aCntx.GetStrValue(aQuestionSetRef, "SortNumberNum");
                // When the set's SortNumberNum is empty, StartsWith returns true and nothing
                // changes.
                if (!aQuestSortNumNum.StartsWith(QsNum))
                {
                    // jaaizmaina

                    string sortValStr = aCntx.GetStrValue(aQuestionRef, "SortNumber");
                    // This is the value kept in the bIsSortQuestion case; the branch below
                    // replaces it.
                    string sortValNumStr = sortValStr.PadLeft(4, '0');

                    if (!bIsSortQuestion)
                    {
                        AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);

                        int sortVal = 0;
                        ds = aCntx.ModelSource.GetDataSetSql(sql);
                        if (ds.Count > 0)
                        {
                            int.TryParse(ds.GetString(0, "SORTNUMBER"), out sortVal);
                        }
                        if (numMoved > 0)
                        {
                            sortVal += numMoved;
                        }
                        else
                        {
                            sortVal++;
                        }
                        sortValStr = sortVal.ToString();

                        question.PutValue("SortNumber", sortValStr);
                        sortValNumStr = sortValStr.PadLeft(4, '0');
                    }

                    // In both cases the key is the set prefix followed by the 4-digit number; a
                    // SortNumber above 9999 makes the key longer.
                    string sortNumNum = QsNum + sortValNumStr;

                    question.PutValue("SortNumberNum", sortNumNum);
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
            }
        }

        /// <summary>
        /// Pārvietojot atbilžu kopu, ir jāpārinicializē tās visu atbilžu sakārtošanas kritēriji
        /// Un jāpievieno jaunās pozīcijas - izpildīt pēc pārvietošanas
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="answerSet"></param>
        public static void AfterMoveAnswerSet(IAlfaContext aCntx, AlfaReference answerSet)
        {
            try
            {
                // Runs AfterMoveAnswer on every stored answer of the set with numMoved 0; answers
                // whose key already starts with the category and set IDs are left as they are.
                string sql = " SELECT * FROM ANSWER WHERE ANSWERSET = '" + answerSet.ToString() + "' ";
                AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference anAnswerRef = ds.GetReference(i, "REFSTR");
                    AfterMoveAnswer(aCntx, anAnswerRef);
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
            }
        }

        /// <summary>
        /// Pārvietojot jautājumu kopu, ir jāpārinicializē tās visu jautājumu sakārtošanas kritēriji
        /// Un jāpievieno jaunās pozīcijas - izpildīt pēc pārvietošanas
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="questionSet"></param>
        public static void AfterMoveQuestionSet(IAlfaContext aCntx, AlfaReference questionSet, bool bIsSortQuestionSet = false, int numMoved = 0)
        {
            try
            {
                AlfaInstance _questionSet = aCntx.GetInstanceForUpdate(questionSet);
                AlfaReference aQuestionSetCategoryRef = aCntx.GetRefValue(_questionSet.Reference, "QuestionSetCategory");
                string aQuestSortNumNum = aCntx.GetStrValue(_questionSet.Reference, "SortNumberNum");

                string sql = "";
                if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    sql = " SELECT SORTNUMBER FROM QUESTIONSET WHERE QUESTIONSETCATEGORY = '" + aQuestionSetCategoryRef.ToString() + "' ORDER BY CAST(SORTNUMBER as int) DESC ";
                }
                else // Oracle
                {
                    sql = " SELECT SORTNUMBER FROM QUESTIONSET WHERE QUESTIONSETCATEGORY = '" + aQuestionSetCategoryRef.ToString() + "' ORDER BY TO_NUMBER(SORTNUMBER) DESC ";
                }
                string QsNum = aCntx.GetStrValue(aQuestionSetCategoryRef, "SortNumberNum");

                // An empty category SortNumberNum makes StartsWith true, so the set's own numbers
                // stay unchanged.
                if (!aQuestSortNumNum.StartsWith(QsNum))
                {

                    string sortValStr = aCntx.GetStrValue(questionSet, "SortNumber");
                    string sortValNumStr = sortValStr.PadLeft(4, '0');

                    if (!bIsSortQuestionSet)
                    {
                        AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);

                        int sortVal = 0;
                        ds = aCntx.ModelSource.GetDataSetSql(sql);
                        if (ds.Count > 0)
                        {
                            int.TryParse(ds.GetString(0, "SORTNUMBER"), out sortVal);
                        }
                        if (numMoved == 0)
                        {
                            sortVal++;
                        }
                        else
                        {
                            sortVal += numMoved;
                        }
                        sortValStr = sortVal.ToString();
                        sortValNumStr = sortValStr.PadLeft(4, '0');

                        _questionSet.PutValue("SortNumber", sortValStr);
                    }

                    string sortNumNum = QsNum + sortValNumStr;

                    _questionSet.PutValue("SortNumberNum", sortNumNum);
                }

                // sakārtojam tā pirmatnējās sortēšanas kritērija ietvaros
                string sqlQuestionSetQuestions = " SELECT * FROM QUESTION WHERE QUESTIONSET = '" + questionSet.ToString() + "' ";
                AlfaDataSet dsQuestionSetQuestions = aCntx.ModelSource.GetDataSetSql(sqlQuestionSetQuestions);
                for (int i = 0; i < dsQuestionSetQuestions.Count; i++)
                {
                    AlfaReference anQuestionRef = dsQuestionSetQuestions.GetReference(i, "REFSTR");
                    // Passing true keeps each question's SortNumber, so moving a set renumbers
                    // none of its questions; it only changes their prefixes.
                    AfterMoveQuestion(aCntx, anQuestionRef, true);
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
            }

        }

        /// <summary>
        /// Pārvietojot jautājumu kategoriju, ir jāpārinicializē tās visu jautājumu kopu sakārtošanas kritēriji
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="questionSetCategory"></param>
        public static void AfterSortQuestionSetCategory(IAlfaContext aCntx, AlfaReference questionSetCategory)
        {
            try
            {
                // After categories are reordered, each set of the category is rebuilt with
                // bIsSortQuestionSet true, so it keeps its SortNumber and takes the category's
                // current SortNumberNum as prefix, and that then reaches every question of each
                // set.
                string sql = " SELECT * FROM QUESTIONSET WHERE QUESTIONSETCATEGORY = '" + questionSetCategory.ToString() + "' ";
                AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference anQuestionSetRef = ds.GetReference(i, "REFSTR");
                    AfterMoveQuestionSet(aCntx, anQuestionSetRef, true);
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
            }
        }

        /// <summary>
        /// Veic anketēšanas rādītāju visu transformāciju aprēķinu pēc dotā rādītāja approbāciju izmaiņām
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aIndicatorRef"></param>
        public static void ComputeQuestionIndicatorScores(IAlfaContext aCntx, AlfaReference aIndicatorRef)
        {
            try
            {
                // Object, User and Questionary of the indicator fix which data both score passes
                // read.
                AlfaReference aObjectRef = aCntx.GetRefValue(aIndicatorRef, "Object");
                AlfaReference aUserRef = aCntx.GetRefValue(aIndicatorRef, "User");
                AlfaReference aQuestionnaireRef = aCntx.GetRefValue(aIndicatorRef, "Questionary");

                // aprēķina jautājumkopu vērtējumus
                ComputeQuestionSetScore(aCntx, aUserRef, aQuestionnaireRef, aObjectRef, aIndicatorRef);

                // aprēķina jautājumkopu kategoriju vērtējumus
                ComputeQuestionSetCategoryScore(aCntx, aUserRef, aQuestionnaireRef, aObjectRef, aIndicatorRef);
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
            }
        }

        /// <summary>
        /// Finds the type of a dependency whose source question is the source indicator's question
        /// and whose target question is the target indicator's question, with both indicators in
        /// the same questionnaire, for the same user and object, and distinct. It returns the first
        /// row's DEPENDENCYTYPE or an empty string when there is none; with several matching
        /// dependencies and no ORDER BY, which row comes first is up to the database.
        /// </summary>
        public static string GetQuestionDependencyBetweenIndicators(AlfaModelSource ms, AlfaReference aSourceQI, AlfaReference aTargetQI)
        {
            string dependencyType = "";
            string sqlChildIndicators = @"SELECT D.DEPENDENCYTYPE 
  FROM QUESTIONDEPENDENCY D, QUESTIONARYINDICATOR I, QUESTIONARYINDICATOR I1
  WHERE I.QUESTION = D.SOURCEQUESTION
  AND I.QUESTIONARY = I1.QUESTIONARY 
  AND I1.A_USER = I.A_USER 
  AND I1.A_OBJECT = I.A_OBJECT 
  AND D.TARGETQUESTION = I1.QUESTION 
  AND I1.REFSTR != I.REFSTR 
  AND I1.REFSTR = '" + aTargetQI.ToString() + @"' 
  AND I.REFSTR = '" + aSourceQI.ToString() + @"' 
 ";

            AlfaDataSet ds = ms.GetDataSetSql(sqlChildIndicators);
            if (ds.Count > 0)
            {
                dependencyType = ds.GetString(0, "DEPENDENCYTYPE");
            }

            return dependencyType;
        }

        /// <summary>
        /// Decides relevance from answers the caller passes in, not from stored ones. With no
        /// dependency, the target is relevant. For Excluding, the target is not relevant when any
        /// given answer is in TargetExcludingAnswers, and an empty list keeps it relevant. For
        /// Including, the target is not relevant unless some given answer is in
        /// TargetIncludingAnswers, and an empty list makes it not relevant.
        /// </summary>
        public static bool NotRelevantTargetQuestionIndicator(AlfaModelSource ms, AlfaReference aSourceQI, AlfaReference aTargetQI, AlfaRefArray answers)
        {
            bool notRelevant = false;
            string dependencyType = GetQuestionDependencyBetweenIndicators(ms, aSourceQI, aTargetQI);

            if (string.IsNullOrEmpty(dependencyType))
            {
                return notRelevant;
            }

            if (dependencyType == QuestionDependencyTypes.Excluding.ToString())
            {
                if (answers.Count > 0)
                {
                    // The answer references are written into an IN clause through
                    // ToString_NativeSql; only the ordered pair named by the two indicator
                    // references is matched.
                    string sqlChildIndicators = @"SELECT I1.REFSTR 
  FROM QUESTIONDEPENDENCY D, QUESTIONARYINDICATOR I, RELATIONS RD, QUESTIONARYINDICATOR I1
  WHERE I.QUESTION = D.SOURCEQUESTION
  AND RD.FROMREF = D.REFSTR
  AND RD.PROPERTY = '" + PROP_TargetExcludingAnswers + @"'
  AND RD.TOREF IN " + answers.ToString_NativeSql() + @" 
  AND I.QUESTIONARY = I1.QUESTIONARY 
  AND I1.A_USER = I.A_USER 
  AND I1.A_OBJECT = I.A_OBJECT 
  AND D.TARGETQUESTION = I1.QUESTION 
  AND I1.REFSTR = '" + aTargetQI.ToString() + @"' 
  AND I.REFSTR = '" + aSourceQI.ToString() + @"' 
  AND D.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Excluding.ToString() + @"' 
 ";
                    // excluding vai includng saskaņā

                    notRelevant = (ms.GetDataSetSql(sqlChildIndicators).Count > 0);
                }
            }
            else if (dependencyType == QuestionDependencyTypes.Including.ToString())
            {
                // ciešā pakļautība
                if (answers.Count > 0)
                {
                    string sqlChildIndicators = @"SELECT I1.REFSTR 
  FROM QUESTIONDEPENDENCY D, QUESTIONARYINDICATOR I, RELATIONS RD, QUESTIONARYINDICATOR I1
  WHERE I.QUESTION = D.SOURCEQUESTION
  AND RD.FROMREF = D.REFSTR
  AND RD.PROPERTY = '" + PROP_TargetIncludingAnswers + @"'
  AND RD.TOREF IN " + answers.ToString_NativeSql() + @" 
  AND I.QUESTIONARY = I1.QUESTIONARY 
  AND I1.A_USER = I.A_USER 
  AND I1.A_OBJECT = I.A_OBJECT 
  AND D.TARGETQUESTION = I1.QUESTION 
  AND I1.REFSTR = '" + aTargetQI.ToString() + @"' 
  AND I.REFSTR = '" + aSourceQI.ToString() + @"' 
  AND D.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Including.ToString() + @"' 
 ";
                    // Including works the other way round from Excluding: having no matching
                    // answer is what makes the target not relevant.
                    notRelevant = (ms.GetDataSetSql(sqlChildIndicators).Count == 0);
                }
                else
                {
                    notRelevant = true;
                }
            }
            return notRelevant;
        }

        /// <summary>
        /// Pomocfunkcija - dotajiem anketēšanas rādītājiem palīgfunkcija
        /// Atgriež rādītājus, kuru viens vai otrs ir irrelevants
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="aSourceQI"></param>
        /// <param name="aTargetQI"></param>
        /// <returns></returns>
        public static bool NotRelevantTargetQuestionIndicatorDB(AlfaModelSource ms, AlfaReference aSourceQI, AlfaReference aTargetQI)
        {
            bool notRelevant = false;
            string dependencyType = GetQuestionDependencyBetweenIndicators(ms, aSourceQI, aTargetQI);

            if (string.IsNullOrEmpty(dependencyType))
            {
                return notRelevant;
            }

            if (dependencyType == QuestionDependencyTypes.Excluding.ToString())
            {
                string sqlChildIndicators = @"SELECT I1.REFSTR 
  FROM QUESTIONDEPENDENCY D, QUESTIONARYINDICATOR I, RELATIONS RD, RELATIONS RI, QUESTIONARYINDICATOR I1
  WHERE I.QUESTION = D.SOURCEQUESTION
  AND RD.FROMREF = D.REFSTR
  AND RD.PROPERTY = '" + PROP_TargetExcludingAnswers + @"'
  AND I.ISCOMPLETED = 1
  AND RI.FROMREF = I.REFSTR
  AND RI.PROPERTY = 'Answer'
  AND RI.TOREF = RD.TOREF          
  AND I.QUESTIONARY = I1.QUESTIONARY 
  AND I1.A_USER = I.A_USER 
  AND I1.A_OBJECT = I.A_OBJECT 
  AND D.TARGETQUESTION = I1.QUESTION 
  AND I1.REFSTR = '" + aTargetQI.ToString() + @"' 
  AND I.REFSTR = '" + aSourceQI.ToString() + @"' 
  AND D.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Excluding.ToString() + @"' 
 ";

                notRelevant = (ms.GetDataSetSql(sqlChildIndicators).Count > 0);
            }
            else if (dependencyType == QuestionDependencyTypes.Including.ToString())
            {
                string sqlChildIndicators = @"SELECT I1.REFSTR 
  FROM QUESTIONDEPENDENCY D, QUESTIONARYINDICATOR I, RELATIONS RD, RELATIONS RI, QUESTIONARYINDICATOR I1
  WHERE I.QUESTION = D.SOURCEQUESTION
  AND RD.FROMREF = D.REFSTR
  AND RD.PROPERTY = '" + PROP_TargetIncludingAnswers + @"'
  AND RI.FROMREF = I.REFSTR
  AND RI.PROPERTY = 'Answer'
  AND RI.TOREF = RD.TOREF          
  AND I.QUESTIONARY = I1.QUESTIONARY 
  AND I1.A_USER = I.A_USER 
  AND I1.A_OBJECT = I.A_OBJECT 
  AND D.TARGETQUESTION = I1.QUESTION 
  AND I1.REFSTR = '" + aTargetQI.ToString() + @"' 
  AND I.REFSTR = '" + aSourceQI.ToString() + @"' 
  AND I.ISCOMPLETED = 1
  AND D.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Including.ToString() + @"' 
 ";

                notRelevant = (ms.GetDataSetSql(sqlChildIndicators).Count == 0);
            }

            return notRelevant;
        }

        /// <summary>
        /// Returns every indicator of up to 100 distinct questionnaires that its dependencies make
        /// not relevant, using stored answers of completed sources. It is the union of Excluding
        /// targets whose source gave an excluding answer and Including targets with no completed
        /// source that gave an including answer. It returns an empty array for null, empty, or more
        /// than 100 questionnaires.
        /// </summary>
        public static AlfaRefArray NotRelevantQuestionIndicators(AlfaModelSource ms, AlfaRefArray questionnaires)
        {
            // Duplicates are removed before counting, so 150 references naming 90 distinct
            // questionnaires still pass the limit below.
            if (questionnaires != null) questionnaires.RemoveDuplications();

            if (questionnaires == null || questionnaires.Count == 0 || questionnaires.Count > 100)
            {
                return new AlfaRefArray();
            }

            string sqlExcludingIndicators = @"SELECT I1.REFSTR 
  FROM QUESTIONDEPENDENCY D, QUESTIONARYINDICATOR I, RELATIONS RD, RELATIONS RI, QUESTIONARYINDICATOR I1
  WHERE I.QUESTION = D.SOURCEQUESTION
  AND RD.FROMREF = D.REFSTR
  AND RD.PROPERTY = '" + PROP_TargetExcludingAnswers + @"'
  AND I.ISCOMPLETED = 1
  AND RI.FROMREF = I.REFSTR
  AND RI.PROPERTY = 'Answer'
  AND RI.TOREF = RD.TOREF          
  AND I.QUESTIONARY = I1.QUESTIONARY 
  AND I1.A_USER = I.A_USER 
  AND I1.A_OBJECT = I.A_OBJECT 
  AND D.TARGETQUESTION = I1.QUESTION 
  AND I1.QUESTIONARY IN " + questionnaires.ToString_NativeSql() + @" 
  AND D.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Excluding.ToString() + @"' 
 ";

            AlfaDataSet excludingDS = ms.GetDataSetSql(sqlExcludingIndicators);
            // The row reference is taken from REFSTR, so GetRowsReferences below yields the
            // indicator references.
            excludingDS.SetRowReferenceFromColumn("REFSTR");

            // Starts from every indicator whose question is the target of some Including
            // dependency, then keeps those not found by the NOT IN subquery, which lists targets
            // whose completed source answered one of TargetIncludingAnswers.
            string sqlIncludingIndicators = @" SELECT QI.REFSTR";
            sqlIncludingIndicators += @" FROM QUESTIONARYINDICATOR QI, QUESTIONDEPENDENCY QD ";
            sqlIncludingIndicators += @" WHERE QI.QUESTION = QD.TARGETQUESTION AND QI.QUESTIONARY IN " + questionnaires.ToString_NativeSql() + @" 
 ";
            sqlIncludingIndicators += @" AND QD.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Including.ToString() + @"' ";
            sqlIncludingIndicators += @" AND QI.REFSTR NOT IN ( 
 ";
            sqlIncludingIndicators += @"SELECT I1.REFSTR 
  FROM QUESTIONDEPENDENCY D, QUESTIONARYINDICATOR I, RELATIONS RD, RELATIONS RI, QUESTIONARYINDICATOR I1 
  WHERE I.QUESTION = D.SOURCEQUESTION
  AND RD.FROMREF = D.REFSTR
  AND RD.PROPERTY = '" + PROP_TargetIncludingAnswers + @"'
  AND I.ISCOMPLETED = 1
  AND RI.FROMREF = I.REFSTR
  AND RI.PROPERTY = 'Answer'
  AND RI.TOREF = RD.TOREF          
  AND I.QUESTIONARY = I1.QUESTIONARY 
  AND I1.A_USER = I.A_USER 
  AND I1.A_OBJECT = I.A_OBJECT 
  AND D.TARGETQUESTION = I1.QUESTION 
  AND I1.QUESTIONARY IN " + questionnaires.ToString_NativeSql() + @" 
  AND D.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Including.ToString() + @"' 
 ";
            sqlIncludingIndicators += " )";
            AlfaDataSet includingDS = ms.GetDataSetSql(sqlIncludingIndicators);
            includingDS.SetRowReferenceFromColumn("REFSTR");

            AlfaRefArray notRelevant = excludingDS.GetRowsReferences();
            AlfaRefArray includingRelevant = includingDS.GetRowsReferences();
            // Adds the second list to the first; RemoveDuplications then leaves an indicator found
            // by both queries only once.
            notRelevant.Add(includingRelevant);  // union

            notRelevant.RemoveDuplications();

            return notRelevant;
        }

        /// <summary>
        /// Funkcija, kas atgriež instances attēlu. Attēls - attēla īpašību lauki, ja nav, tad Name lauks, ja nav, tad reference jeb ID
        /// Ja instanču netek atrast, tad atgriež tukšu tekstu
        /// </summary>
        /// <param name="Cntx"></param>
        /// <param name="aRef"></param>
        /// <param name="bRefByDefault">true - ja atsauces nosaukuma jeb attēla iegūt nevar, tad atgriež atsauces ID kā atsauces attēlu</param>
        /// <returns></returns>
        public static string GetInstanceRefImage(IAlfaContext Cntx, AlfaReference aRef, bool bRefByDefault)
        {
            if (AlfaReference.IsNullOrEmpty(aRef))
            {
                return "";
            }

            AlfaRefImage refImg = Cntx.ModelSource.GetRefImage(aRef);
            if (refImg != null && !string.IsNullOrEmpty(refImg.Image))
            {
                return refImg.Image;
            }
            else
            {
                AlfaInstance instance = Cntx.GetInstance(aRef);
                if (instance == null)
                {
                    return "";
                }
                else
                {
                    string Name = "";
                    AlfaClass instClass = instance.Class;

                    // The class setting is a comma-separated list of property names; empty entries
                    // are dropped and each name is trimmed when read.
                    string[] imageProps = Cntx.ModelSource.Solution.GetClassSettings(instClass.Name, false).ImageProperties.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (imageProps == null || imageProps.Length == 0)
                    {
                        // Name is read first and NAME only when it is empty, so either spelling of
                        // the property works.
                        Name = Cntx.GetStrValue(instance, "Name"); // iespēja konkrēti ielasīt nosaukuma propertiju
                        if (string.IsNullOrEmpty(Name))
                        {
                            Name = Cntx.GetStrValue(instance, "NAME");
                        }
                    }
                    else
                    {
                        // The separator goes in only after a non-empty part. For example,
                        // properties A and B with A "" and B "x" give "x", while A "a" and B ""
                        // give "a - ".
                        for (int i = 0; i < imageProps.Length; i++)
                        {
                            string atribute = Cntx.GetStrValue(instance, imageProps[i].Trim());
                            if (!string.IsNullOrEmpty(Name))
                            {
                                Name += " - ";
                            }
                            Name += atribute;
                        }
                    }


                    if (bRefByDefault && string.IsNullOrEmpty(Name))
                    {
                        Name = aRef.ToString();
                    }

                    return Name;
                }
            }
        }

        /// <summary>
        /// Sniedz informāciju par to, kuriem anketēšanas rādītājiem ir noteiktas jautājuma atkarības un kuriem nav
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="questionnaires"></param>
        /// <returns></returns>
        public static AlfaDataSet ConditionalQuestions(AlfaModelSource ms, AlfaRefArray questionnaires, AlfaReference aSourceRef = null)
        {
            AlfaDataSet ds = new AlfaDataSet();
            if (questionnaires != null) questionnaires.RemoveDuplications();

            if (!AlfaReference.IsNullOrEmpty(aSourceRef) || (questionnaires != null && questionnaires.Count > 0 && questionnaires.Count <= 100))
            {
                string sqlChildIndicators = @"SELECT I1.REFSTR AS INDICATOR, I1.QUESTION, I.REFSTR AS SOURCE_IND, D.DEPENDENCYTYPE 
  FROM QUESTIONDEPENDENCY D, QUESTIONARYINDICATOR I, QUESTIONARYINDICATOR I1 
";
                sqlChildIndicators += @" WHERE I.QUESTION = D.SOURCEQUESTION 
  AND I1.QUESTIONARY = I.QUESTIONARY 
  AND D.TARGETQUESTION = I1.QUESTION 
 ";
                sqlChildIndicators += @" AND I1.A_USER = I.A_USER 
 ";
                sqlChildIndicators += @" AND I1.A_OBJECT = I.A_OBJECT 
 ";
                // A source reference takes precedence over the questionnaire list, so the list is
                // not used then.
                if (!AlfaReference.IsNullOrEmpty(aSourceRef))
                {
                    sqlChildIndicators += @" AND I.REFSTR = '" + aSourceRef.ToString() + @"' 
 ";
                }
                else
                {
                    sqlChildIndicators += @" AND I1.QUESTIONARY IN " + questionnaires.ToString_NativeSql() + @" 
 ";
                }

                ds = ms.GetDataSetSql(sqlChildIndicators);
                ds.SetRowReferenceFromColumn("INDICATOR");
            }
            else
            {
                string sqlChildIndicators = @"SELECT D.TARGETQUESTION AS QUESTION, D.DEPENDENCYTYPE 
  FROM QUESTIONDEPENDENCY D GROUP BY D.TARGETQUESTION, D.DEPENDENCYTYPE 
 ";
                ds = ms.GetDataSetSql(sqlChildIndicators);
                ds.SetRowReferenceFromColumn("QUESTION");
            }

            return ds;
        }

        /// <summary>
        /// Veic jautājumu kopu vērtējumu aprēķinus pēc dotā rādītāja approbāciju izmaiņām
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aUserRef"></param>
        /// <param name="aQuestionnaireRef"></param>
        /// <param name="aObject"></param>
        public static void ComputeQuestionSetScore(IAlfaContext aCntx, AlfaReference aUserRef, AlfaReference aQuestionnaireRef,
            AlfaReference aObject, AlfaReference aQuestionnaireIndicatorRef = null)
        {
            AlfaDatabase Db = aCntx.ModelSource.DB;
            // Each work table is named "T" followed by a value from AlfaGuid.New; the drops before
            // try clear any table that already has one of these names.
            string aREPORT_QI_TABLE = "T" + AlfaGuid.New(29);
            string aREPORT_QS = "T" + AlfaGuid.New(29);
            string aREPORT_SCORE_QS = "T" + AlfaGuid.New(29);
            string aREPORT_INDICATORS = "T" + AlfaGuid.New(29);
            // aprēķina jautājumkopu vērtējumus          
            Db.DeleteTableIfExists(aREPORT_QI_TABLE);
            Db.DeleteTableIfExists(aREPORT_QS);
            Db.DeleteTableIfExists(aREPORT_SCORE_QS);
            Db.DeleteTableIfExists(aREPORT_INDICATORS);


            try
            {

                // dati objektam, kuras atbildēja aUser, anketas anketēšanas rādītājiem, kuriem nav atkarības no citiem rādītājiem un tiem, kuri ir atkarībā no citiem
                string sqlIncludingIndicators = "", sqlExcludingIndicators = "";

                // A correlated subquery on the outer alias QI. It is true when QI's question is
                // the target of an Including dependency whose source indicator, in the same
                // questionnaire for the same user and object, is not one of the completed sources
                // whose Answer is among TargetIncludingAnswers. NOT EXISTS then drops such targets
                // from scoring.
                sqlIncludingIndicators = @" SELECT 1 
 ";
                sqlIncludingIndicators += @" FROM QUESTIONARYINDICATOR II, QUESTIONDEPENDENCY DD 
 ";
                sqlIncludingIndicators += @" WHERE II.QUESTION = DD.SOURCEQUESTION AND DD.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Including.ToString() + "' \r\n ";
                sqlIncludingIndicators += @" AND II.A_OBJECT = QI.A_OBJECT  
 ";
                sqlIncludingIndicators += @" AND II.A_USER = QI.A_USER  
 ";
                sqlIncludingIndicators += @" AND II.QUESTIONARY = QI.QUESTIONARY AND DD.TARGETQUESTION = QI.QUESTION
 ";
                sqlIncludingIndicators += @" AND II.REFSTR NOT IN ( SELECT I.REFSTR 
 ";
                sqlIncludingIndicators += @" FROM QUESTIONDEPENDENCY D, QUESTIONARYINDICATOR I, RELATIONS RD, RELATIONS RI
 ";
                sqlIncludingIndicators += @" WHERE I.QUESTION = D.SOURCEQUESTION AND D.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Including.ToString() + "' AND I.ISCOMPLETED = 1 \r\n ";
                sqlIncludingIndicators += @" AND RD.FROMREF = D.REFSTR
 ";
                sqlIncludingIndicators += @" AND RD.PROPERTY = '" + PROP_TargetIncludingAnswers + @"'
 ";
                sqlIncludingIndicators += @" AND RI.FROMREF = I.REFSTR
 ";
                sqlIncludingIndicators += @" AND RI.PROPERTY = 'Answer'
 ";
                sqlIncludingIndicators += @" AND RI.TOREF = RD.TOREF
 ";
                sqlIncludingIndicators += @" AND I.QUESTIONARY = QI.QUESTIONARY
 ";
                sqlIncludingIndicators += @" AND D.TARGETQUESTION = QI.QUESTION
 ";
                sqlIncludingIndicators += @" AND I.A_OBJECT = QI.A_OBJECT
 ";
                sqlIncludingIndicators += @" AND I.A_USER = QI.A_USER
 ";
                sqlIncludingIndicators += @" ) 
 ";

                // Also correlated on QI: it is true when a completed source indicator in the same
                // questionnaire for the same user and object has an Answer listed in
                // TargetExcludingAnswers of a dependency targeting QI's question, which drops QI.
                sqlExcludingIndicators = @" SELECT 1 
 ";
                sqlExcludingIndicators += @" FROM QUESTIONDEPENDENCY D, QUESTIONARYINDICATOR I, RELATIONS RD, RELATIONS RI
 ";
                sqlExcludingIndicators += @" WHERE I.QUESTION = D.SOURCEQUESTION AND D.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Excluding.ToString() + "' AND I.ISCOMPLETED = 1 \r\n ";
                sqlExcludingIndicators += @" AND RD.FROMREF = D.REFSTR
 ";
                sqlExcludingIndicators += @" AND RD.PROPERTY = '" + PROP_TargetExcludingAnswers + @"'
 ";
                sqlExcludingIndicators += @" AND RI.FROMREF = I.REFSTR
 ";
                sqlExcludingIndicators += @" AND RI.PROPERTY = 'Answer'
 ";
                sqlExcludingIndicators += @" AND RI.TOREF = RD.TOREF
 ";
                sqlExcludingIndicators += @" AND I.QUESTIONARY = QI.QUESTIONARY
 ";
                sqlExcludingIndicators += @" AND D.TARGETQUESTION = QI.QUESTION
 ";
                sqlExcludingIndicators += @" AND I.A_OBJECT = QI.A_OBJECT
 ";
                sqlExcludingIndicators += @" AND I.A_USER = QI.A_USER
 ";

                //aprēķinu tabula
                string sql = "";

                // Oracle builds the table with CREATE TABLE ... AS SELECT and SQL Server with
                // SELECT ... INTO, so the INTO clause is added between the select list and FROM.
                // The same pattern repeats for every work table.
                if (aCntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)  // Oracle is by default
                {
                    sql += " CREATE TABLE " + aREPORT_QI_TABLE + " AS \r\n ";
                }
                sql += " SELECT REFSTR, ISCOMPLETED, QUESTION,SCORINGAGGREGATIONLOGIC,ANSWER, QUESTIONSET, WEIGHT, ISCOLLABORATIVE, A_USER, A_OBJECT, SUM(VALUE) VALUE \r\n";
                if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    sql += " INTO " + aREPORT_QI_TABLE + "		\r\n"; // SQL server makes table directly
                }
                sql += " FROM (		\r\n";
                sql += " SELECT TMP.REFSTR, TMP.ISCOMPLETED, TMP.QUESTION, TMP.SCORINGAGGREGATIONLOGIC,TMP.ANSWER, TMP.QUESTIONSET, TMP.WEIGHT, TMP.ISCOLLABORATIVE, TMP.A_USER, TMP.A_OBJECT,	\r\n";
                sql += " A.A_VALUE AS VALUE    \r\n";
                sql += " FROM(		\r\n";
                //uzskaitam visus anketas rādītājus un atbilžus šajās kopās
                sql += " SELECT QI.REFSTR, QI.ISCOMPLETED, QI.QUESTION,Q.SCORINGAGGREGATIONLOGIC, RA.TOREF AS ANSWER, QI.QUESTIONSET, Q.WEIGHT, QY.ISCOLLABORATIVE, QI.A_USER, QI.A_OBJECT		\r\n";
                sql += " FROM RELATIONS RA, QUESTIONARYINDICATOR QI, QUESTION Q, QUESTIONARY QY \r\n ";
                sql += " WHERE QI.QUESTIONARY = '" + aQuestionnaireRef.ToString() + @"'  	\r\n";
                sql += " AND Q.REFSTR = QI.QUESTION	  	\r\n";
                sql += " AND QY.REFSTR = QI.QUESTIONARY  	\r\n";
                sql += " AND RA.FROMREF = QI.REFSTR AND RA.PROPERTY  = 'Answer' 	\r\n";
                // Questions that allow free-text answers give no rows, so they get no set score
                // here.
                sql += " AND ( Q.ENABLESFREEFORMTEXTANSWERS = 0 OR Q.ENABLESFREEFORMTEXTANSWERS IS NULL ) 	\r\n"; // ja satur brīvas atbildes, tad skip
                // Drops only the answer rows that the question lists under
                // ValuesIgnoredForComputation; the indicator's other answers still count.
                sql += " AND NOT EXISTS (SELECT 1 FROM RELATIONS R WHERE PROPERTY = 'ValuesIgnoredForComputation'		\r\n";
                sql += " AND R.FROMREF = QI.QUESTION AND R.TOREF = RA.TOREF)	  	\r\n";	// Atbilžu vērtības, kuras nepiedalās jautājuma novērtējumā (jautājuma atribūts)
                sql += " AND NOT EXISTS ( " + sqlExcludingIndicators + ")	\r\n";
                sql += " AND NOT EXISTS ( " + sqlIncludingIndicators + ")	\r\n";
                // The join to ANSWER supplies the numeric A_VALUE of each answer; SUM(VALUE) then
                // adds up duplicate answer rows per indicator and answer.
                sql += " ) TMP, ANSWER A WHERE A.REFSTR = TMP.ANSWER        \r\n";

                sql += " ) TMP1       \r\n";
                sql += " GROUP BY REFSTR, ISCOMPLETED, QUESTION,SCORINGAGGREGATIONLOGIC,ANSWER, QUESTIONSET, WEIGHT, ISCOLLABORATIVE, A_USER, A_OBJECT    \r\n";

                // aprēķins bez objekta filtra
                aCntx.ModelSource.ExecuteNativeSqlDirect(sql);


                // turpinam - filtrējam pēc objekta
                // jānofiltrē pēc objekta izvēlētās 
                sql = "";
                if (aCntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)  // Oracle is by default
                {
                    sql += " CREATE TABLE " + aREPORT_QS + " AS \r\n ";
                }
                sql += " SELECT REFSTR, A_USER, A_OBJECT, ISCOMPLETED, QUESTION,SCORINGAGGREGATIONLOGIC, ANSWER, QUESTIONSET, WEIGHT, ISCOLLABORATIVE, SUM(VALUE) VALUE \r\n";
                if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    sql += " INTO " + aREPORT_QS + "		\r\n"; // SQL server makes table directly
                }
                sql += " FROM " + aREPORT_QI_TABLE + "		\r\n";
                // For a collaborative questionnaire, every user's indicators for the object are
                // kept; otherwise only aUserRef's are.
                sql += " WHERE (ISCOLLABORATIVE = 1 OR A_USER = '" + aUserRef.ToString() + @"')  	\r\n";
                sql += " AND A_OBJECT = '" + aObject.ToString() + @"'		\r\n";
                if (!AlfaReference.IsNullOrEmpty(aQuestionnaireIndicatorRef))
                {
                    sql += " AND REFSTR = '" + aQuestionnaireIndicatorRef.ToString() + @"'	 	\r\n";
                }
                sql += " GROUP BY REFSTR, A_USER, A_OBJECT, ISCOMPLETED, QUESTION,SCORINGAGGREGATIONLOGIC,ANSWER, QUESTIONSET, WEIGHT, ISCOLLABORATIVE     \r\n";

                aCntx.ModelSource.ExecuteNativeSqlDirect(sql);


                //uzskaitits jautājumkopas svars
                sql = "";
                if (aCntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)  // Oracle is by default
                {
                    sql += " CREATE TABLE " + aREPORT_INDICATORS + " AS \r\n ";
                }
                // The weight sum is taken from the unfiltered table, so it covers all scored
                // questions of the set for each user and object even when only one indicator is
                // being scored. Each row is one indicator-answer pair, so an indicator with two
                // answers adds its weight twice.
                sql += " SELECT A_USER, A_OBJECT, QUESTIONSET, SUM(WEIGHT) AS SUM_QS \r\n ";
                if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    sql += " INTO " + aREPORT_INDICATORS + "		\r\n"; // SQL server makes table directly
                }
                sql += " FROM " + aREPORT_QI_TABLE + "	\r\n ";
                sql += " GROUP BY A_USER, A_OBJECT, QUESTIONSET ";


                aCntx.ModelSource.ExecuteNativeSqlDirect(sql);


                //aprēķins jautājumu kopu vērtējumiem
                sql = "";
                if (aCntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)  // Oracle is by default
                {
                    sql += " CREATE TABLE " + aREPORT_SCORE_QS + " AS \r\n ";
                }
                sql += " SELECT T.REFSTR, T.QUESTION, T.QUESTIONSET,T1.SUM_QS, T.ISCOMPLETED, \r\n";
                // A NULL aggregation logic counts as SUM, and an unknown logic or an incomplete
                // indicator scores 0. For example, with SUM_QS 5 (weights 2 and 3), an indicator
                // of weight 2 whose answer is worth 4 scores 2*4/5 = 1.6 under SUM. If the weights
                // sum to 0, the division fails and the whole run is logged and abandoned.
                sql += @" CASE WHEN T.ISCOMPLETED = 1 AND T.SCORINGAGGREGATIONLOGIC IS NULL THEN SUM(WEIGHT*VALUE)/T1.SUM_QS 
 ";
                sql += @"  WHEN T.ISCOMPLETED = 1 AND T.SCORINGAGGREGATIONLOGIC = 'SUM' THEN SUM(WEIGHT*VALUE)/T1.SUM_QS 
 ";
                sql += @"  WHEN T.ISCOMPLETED = 1 AND T.SCORINGAGGREGATIONLOGIC = 'MAXIMUM' THEN MAX(WEIGHT*VALUE)/T1.SUM_QS 
 ";
                sql += @"  WHEN T.ISCOMPLETED = 1 AND T.SCORINGAGGREGATIONLOGIC = 'MINIMUM' THEN MIN(WEIGHT*VALUE)/T1.SUM_QS 
 ";
                sql += @"  WHEN T.ISCOMPLETED = 1 AND T.SCORINGAGGREGATIONLOGIC = 'AVERAGE' THEN AVG(WEIGHT*VALUE)/T1.SUM_QS 
 ";
                sql += @"  ELSE 0 END AS SCORE 
 ";

                if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    sql += " INTO " + aREPORT_SCORE_QS + "		\r\n"; // SQL server makes table directly
                }
                sql += " FROM " + aREPORT_QS + " T, " + aREPORT_INDICATORS + " T1		\r\n";
                sql += " WHERE T.QUESTIONSET = T1.QUESTIONSET	\r\n ";
                sql += " AND T.A_USER = T1.A_USER	\r\n ";
                sql += " AND T.A_OBJECT = T1.A_OBJECT	\r\n ";
                // Grouping by REFSTR makes one score per indicator, with SUM, MAX, MIN or AVG
                // taken over that indicator's answer rows.
                sql += " GROUP BY T.REFSTR, T.QUESTION, T.SCORINGAGGREGATIONLOGIC,T.QUESTIONSET,T1.SUM_QS, T.ISCOMPLETED ";

                aCntx.ModelSource.ExecuteNativeSqlDirect(sql);

                //novērtē anketēšanas rādītājus
                // Setting new calculated score as value for UPDATE
                sql = "";
                // Only indicators present in the score table are updated; indicators filtered out
                // earlier keep their previous QUESTIONSETSCORE.
                sql = " UPDATE QUESTIONARYINDICATOR SET QUESTIONSETSCORE = (SELECT SCORE FROM " + aREPORT_SCORE_QS + " T WHERE T.REFSTR = QUESTIONARYINDICATOR.REFSTR) ";
                sql += " WHERE EXISTS (SELECT 1 FROM " + aREPORT_SCORE_QS + " T WHERE QUESTIONARYINDICATOR.REFSTR = T.REFSTR) ";

                aCntx.ModelSource.ExecuteNativeSqlDirect(sql);
            }
            catch (Exception ex)
            {
                // The exception ends the chain at the failing step; the finally still drops all
                // four tables.
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
            }
            finally
            {
                // Clean up after my self
                Db.DeleteTableIfExists(aREPORT_QI_TABLE);
                Db.DeleteTableIfExists(aREPORT_QS);
                Db.DeleteTableIfExists(aREPORT_SCORE_QS);
                Db.DeleteTableIfExists(aREPORT_INDICATORS);
            }
        }

        /// <summary>
        /// Veic jautājumu kopu kategoriju vērtējumu aprēķinus pēc dotā rādītāja approbāciju izmaiņām
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="aUserRef"></param>
        /// <param name="aQuestionnaireRef"></param>
        /// <param name="aObject"></param>
        public static void ComputeQuestionSetCategoryScore(IAlfaContext aCntx, AlfaReference aUserRef, AlfaReference aQuestionnaireRef,
            AlfaReference aObject, AlfaReference aQuestionnaireIndicatorRef = null)
        {
            AlfaDatabase Db = aCntx.ModelSource.DB;
            string aREPORT_QI_CATEGORY = "T" + AlfaGuid.New(29);
            string aREPORT_QSC = "T" + AlfaGuid.New(29);
            string aREPORT_SCORE_QSC = "T" + AlfaGuid.New(29);

            // aprēķina jautājumkopu kategoriju vērtējumus            
            Db.DeleteTableIfExists(aREPORT_QI_CATEGORY);
            Db.DeleteTableIfExists(aREPORT_QSC);
            Db.DeleteTableIfExists(aREPORT_SCORE_QSC);

            try
            {

                // dati objektam, kuras atbildēja aUser, anketas anketēšanas rādītājiem, kuriem nav atkarības no citiem rādītājiem un tiem, kuri ir atkarībā no citiem
                string sqlIncludingIndicators = "", sqlExcludingIndicators = "";

                // The same Including and Excluding subqueries as in ComputeQuestionSetScore,
                // correlated on QI, so the same dependency rules decide which indicators count.
                sqlIncludingIndicators = @" SELECT 1 
 ";
                sqlIncludingIndicators += @" FROM QUESTIONARYINDICATOR II, QUESTIONDEPENDENCY DD 
 ";
                sqlIncludingIndicators += @" WHERE II.QUESTION = DD.SOURCEQUESTION AND DD.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Including.ToString() + "' \r\n ";
                sqlIncludingIndicators += @" AND II.A_OBJECT = QI.A_OBJECT  
 ";
                sqlIncludingIndicators += @" AND II.A_USER = QI.A_USER  
 ";
                sqlIncludingIndicators += @" AND II.QUESTIONARY = QI.QUESTIONARY AND DD.TARGETQUESTION = QI.QUESTION
 ";
                sqlIncludingIndicators += @" AND II.REFSTR NOT IN ( SELECT I.REFSTR 
 ";
                sqlIncludingIndicators += @" FROM QUESTIONDEPENDENCY D, QUESTIONARYINDICATOR I, RELATIONS RD, RELATIONS RI
 ";
                sqlIncludingIndicators += @" WHERE I.QUESTION = D.SOURCEQUESTION AND D.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Including.ToString() + "' AND I.ISCOMPLETED = 1 \r\n ";

                sqlIncludingIndicators += @" AND RD.FROMREF = D.REFSTR
 ";
                sqlIncludingIndicators += @" AND RD.PROPERTY = '" + PROP_TargetIncludingAnswers + @"'
 ";
                sqlIncludingIndicators += @" AND RI.FROMREF = I.REFSTR
 ";
                sqlIncludingIndicators += @" AND RI.PROPERTY = 'Answer'
 ";
                sqlIncludingIndicators += @" AND RI.TOREF = RD.TOREF
 ";
                sqlIncludingIndicators += @" AND I.QUESTIONARY = QI.QUESTIONARY
 ";
                sqlIncludingIndicators += @" AND D.TARGETQUESTION = QI.QUESTION
 ";
                sqlIncludingIndicators += @" AND I.A_OBJECT = QI.A_OBJECT
 ";
                sqlIncludingIndicators += @" AND I.A_USER = QI.A_USER
 ";
                sqlIncludingIndicators += @" ) 
 ";

                sqlExcludingIndicators = @" SELECT 1 
 ";
                sqlExcludingIndicators += @" FROM QUESTIONDEPENDENCY D, QUESTIONARYINDICATOR I, RELATIONS RD, RELATIONS RI
 ";
                sqlExcludingIndicators += @" WHERE I.QUESTION = D.SOURCEQUESTION  AND I.ISCOMPLETED = 1 
 ";
                sqlExcludingIndicators += @" AND RD.FROMREF = D.REFSTR AND D.DEPENDENCYTYPE = '" + QuestionDependencyTypes.Excluding.ToString() + @"' 
 ";
                sqlExcludingIndicators += @" AND RD.PROPERTY = '" + PROP_TargetExcludingAnswers + @"'
 ";
                sqlExcludingIndicators += @" AND RI.FROMREF = I.REFSTR
 ";
                sqlExcludingIndicators += @" AND RI.PROPERTY = 'Answer'
 ";
                sqlExcludingIndicators += @" AND RI.TOREF = RD.TOREF
 ";
                sqlExcludingIndicators += @" AND I.QUESTIONARY = QI.QUESTIONARY
 ";
                sqlExcludingIndicators += @" AND D.TARGETQUESTION = QI.QUESTION
 ";
                sqlExcludingIndicators += @" AND I.A_OBJECT = QI.A_OBJECT
 ";
                sqlExcludingIndicators += @" AND I.A_USER = QI.A_USER
 ";


                //aprēķinu tabula
                string sql = "";

                if (aCntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)  // Oracle is by default
                {
                    sql += " CREATE TABLE " + aREPORT_QI_CATEGORY + " AS \r\n ";
                }
                sql += " SELECT REFSTR, A_USER, A_OBJECT,ISCOMPLETED, QUESTION, QUESTIONSET, QUESTIONSETCATEGORY, QUESTIONSETSCORE, QW, WEIGHT, ISCOLLABORATIVE 	\r\n";
                if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    sql += " INTO " + aREPORT_QI_CATEGORY + "		\r\n"; // SQL server makes table directly
                }
                sql += " FROM(		\r\n";
                // Q.WEIGHT is kept as QW, while WEIGHT here is the set's weight, which is the one
                // used for category scoring.
                sql += " SELECT QI.REFSTR, QI.A_USER, QI.A_OBJECT, QI.ISCOMPLETED, QI.QUESTION, Q.WEIGHT QW, QI.QUESTIONSET, QI.QUESTIONSETCATEGORY, QY.ISCOLLABORATIVE, QI.QUESTIONSETSCORE, QS.WEIGHT		\r\n";
                // QI.QUESTIONSET points at a QUESTIONSET_RNTM_CPY row of the same questionnaire,
                // whose A_REF leads to the original QUESTIONSET that holds WEIGHT.
                sql += " FROM QUESTIONARYINDICATOR QI, QUESTION Q, QUESTIONARY QY, QUESTIONSET QS, QUESTIONSET_RNTM_CPY QSRC \r\n";
                sql += " WHERE QI.QUESTIONARY = '" + aQuestionnaireRef.ToString() + @"'  	\r\n";
                // Unlike the set pass, filtering by user, object and optional indicator happens in
                // this first table, so later sums see only these rows.
                sql += " AND(QY.ISCOLLABORATIVE = 1 OR QI.A_USER = '" + aUserRef.ToString() + @"')  	\r\n";
                sql += " AND QI.A_OBJECT = '" + aObject.ToString() + @"'		\r\n";
                sql += " AND Q.REFSTR = QI.QUESTION	  	\r\n";
                if (!AlfaReference.IsNullOrEmpty(aQuestionnaireIndicatorRef))
                {
                    sql += " AND QI.REFSTR = '" + aQuestionnaireIndicatorRef.ToString() + @"'	 	\r\n";
                }
                sql += " AND ( Q.ENABLESFREEFORMTEXTANSWERS = 0 OR Q.ENABLESFREEFORMTEXTANSWERS IS NULL ) 	\r\n"; // ja satur brīvas atbildes, tad skip
                sql += " AND QY.REFSTR = QI.QUESTIONARY  	\r\n";
                sql += " AND QS.REFSTR = QSRC.A_REF	 	\r\n";
                sql += " AND QSRC.REFSTR = QI.QUESTIONSET	 	\r\n";
                sql += " AND QSRC.QUESTIONNAIRE = QI.QUESTIONARY	 	\r\n";
                // Here an indicator is dropped entirely if any of its answers is listed in
                // ValuesIgnoredForComputation, whereas the set pass drops only that answer's row.
                sql += " AND NOT EXISTS(SELECT 1 FROM RELATIONS R, RELATIONS R2 WHERE R.PROPERTY = 'ValuesIgnoredForComputation' AND R2.PROPERTY = 'Answer'		\r\n"; // Atbilžu vērtības, kuras nepiedalās jautājuma novērtējumā (jautājuma atribūts)
                sql += " AND R.FROMREF = QI.QUESTION AND R.TOREF = R2.TOREF AND R2.FROMREF = QI.REFSTR)	  	\r\n";
                sql += " AND NOT EXISTS(" + sqlExcludingIndicators + ")		\r\n";
                sql += " AND NOT EXISTS(" + sqlIncludingIndicators + ")		\r\n";
                sql += " ) TMP       \r\n";

                // aprēķins bez objekta filtra
                aCntx.ModelSource.ExecuteNativeSqlDirect(sql);

                //uzskaitits jautājumkopas kategorijas svars
                sql = "";
                if (aCntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)  // Oracle is by default
                {
                    sql += " CREATE TABLE " + aREPORT_QSC + " AS \r\n ";
                }
                sql += " SELECT A_USER, A_OBJECT, QUESTIONSETCATEGORY, SUM(WEIGHT) AS SUM_QSC \r\n ";
                if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    sql += " INTO " + aREPORT_QSC + "		\r\n"; // SQL server makes table directly
                }
                sql += " FROM ( 	\r\n ";
                // The inner GROUP BY leaves one row per set and weight, so each set's weight is
                // counted once however many indicators it has. For example, sets of weight 1 and 3
                // give SUM_QSC 4.
                sql += " SELECT A_USER, A_OBJECT,QUESTIONSETCATEGORY, QUESTIONSET, WEIGHT 	\r\n ";
                sql += " FROM " + aREPORT_QI_CATEGORY + "	\r\n ";
                sql += " GROUP BY A_USER, A_OBJECT,QUESTIONSETCATEGORY,QUESTIONSET,WEIGHT  )  \r\n ";
                sql += " TMP \r\n ";
                sql += " GROUP BY A_USER, A_OBJECT, QUESTIONSETCATEGORY ";


                // Because the source table is already filtered, scoring a single indicator makes
                // SUM_QSC just its own set's weight, so its category score equals its
                // QUESTIONSETSCORE.
                aCntx.ModelSource.ExecuteNativeSqlDirect(sql);


                //aprēķins jautājumu kopu novērtējumiem
                sql = "";
                if (aCntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)  // Oracle is by default
                {
                    sql += " CREATE TABLE " + aREPORT_SCORE_QSC + " AS \r\n ";
                }
                sql += " SELECT T.REFSTR, T.QUESTIONSETCATEGORY, T.QUESTIONSET, SUM_QSC,  \r\n ";
                // Incomplete indicators, and those with no set score yet, get 0. For example, a
                // set of weight 3 with set score 2 and SUM_QSC 4 gives 3*2/4 = 1.5.
                sql += " CASE WHEN T.ISCOMPLETED = 1 AND T.QUESTIONSETSCORE IS NOT NULL THEN (T.WEIGHT*T.QUESTIONSETSCORE/SUM_QSC) ELSE 0 END AS SCORE \r\n ";

                if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    sql += " INTO " + aREPORT_SCORE_QSC + "		\r\n"; // SQL server makes table directly
                }
                sql += " FROM " + aREPORT_QI_CATEGORY + " T ," + aREPORT_QSC + " T1 \r\n ";
                sql += " WHERE T.QUESTIONSETCATEGORY = T1.QUESTIONSETCATEGORY	\r\n ";
                sql += " AND T.A_USER = T1.A_USER	\r\n ";
                sql += " AND T.A_OBJECT = T1.A_OBJECT	\r\n ";

                aCntx.ModelSource.ExecuteNativeSqlDirect(sql);

                //novērtē anketēšanas rādītājus
                // Setting new calculated score as value for UPDATE
                sql = "";
                // Only indicators that reached the score table are updated; others keep their
                // previous QUESTIONSETCATEGORYSCORE.
                sql = " UPDATE QUESTIONARYINDICATOR SET QUESTIONSETCATEGORYSCORE = (SELECT SCORE FROM " + aREPORT_SCORE_QSC + " T WHERE T.REFSTR = QUESTIONARYINDICATOR.REFSTR) ";
                sql += " WHERE EXISTS (SELECT 1 FROM " + aREPORT_SCORE_QSC + " T WHERE QUESTIONARYINDICATOR.REFSTR = T.REFSTR) ";

                aCntx.ModelSource.ExecuteNativeSqlDirect(sql);
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Database, ex.Message);
            }
            finally
            {
                // Clean up after my self
                Db.DeleteTableIfExists(aREPORT_QI_CATEGORY);
                Db.DeleteTableIfExists(aREPORT_QSC);
                Db.DeleteTableIfExists(aREPORT_SCORE_QSC);
            }
        }

        /// <summary>
        /// Writes each row's Weight column to the instance its row reference names; that can be a
        /// question or a set, depending on which dataset GetWeightingDataSet built. Rows with an
        /// empty reference are skipped, and a Weight of double.MinValue is stored as 0.
        /// </summary>
        public static void SetQuestionSetWeightValues(IAlfaContext aCntx, AlfaDataSet ds)
        {
            if (ds.Count == 0)
            {
                return;
            }

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference aQSRef = ds[i].Reference;
                if (!aQSRef.IsEmpty)
                {
                    double dblWeightNum = ds.GetReal(i, "Weight");
                    if (dblWeightNum == double.MinValue)
                    {
                        dblWeightNum = 0;
                    }

                    AlfaInstance aQS = aCntx.GetInstanceForUpdate(aQSRef);

                    aCntx.PutValue(aQS, "Weight", dblWeightNum);
                }
            }
        }

        /// <summary>
        /// Wraps GetWeightingDataSet with column info for display: Name at width 50 with the fourth
        /// argument true, and Weight at width 10 with the fourth argument bReadOnly.
        /// </summary>
        public static AlfaDataSet CreateQuestionSetWeightsDataSet(IAlfaContext aCntx, AlfaReference aQuestionSet, bool bReadOnly)
        {
            AlfaDataSet ds = GetWeightingDataSet(aCntx, aQuestionSet);
            AlfaDataSetInfo alfaDataSetInfo = new AlfaDataSetInfo();
            alfaDataSetInfo.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 50, true);
            alfaDataSetInfo.CreateColInfo(SolTr.Translate("Weight"), ds.GetColIndex("Weight"), 10, bReadOnly);
            ds.Info = alfaDataSetInfo;
            return ds;
        }

        /// <summary>
        /// The class of aRef picks the child level: a QuestionSet lists its questions and a
        /// QuestionSetCategory lists its sets, each with Name and Weight, filtered by the parent
        /// reference.
        /// </summary>
        public static AlfaDataSet GetWeightingDataSet(IAlfaContext aCntx, AlfaReference aRef)
        {
            string weightedEntityType = "";
            string hierarchicalLevel = "";

            var aClass = aCntx.ModelSource.FindClassById(aRef.ClassId);
            if (aClass.Name == "QuestionSet")
            { weightedEntityType = "Question"; hierarchicalLevel = "QuestionSet"; }
            if (aClass.Name == "QuestionSetCategory")
            { weightedEntityType = "QuestionSet"; hierarchicalLevel = "QuestionSetCategory"; }

            AlfaSql alfaSql = new AlfaSql(weightedEntityType, "Name,Weight", "Name");
            alfaSql.Where = hierarchicalLevel + " = " + aRef.ToSqlString();
            AlfaDataSet ads = aCntx.GetDataSet(alfaSql);
            // Sorts the rows once by Name, then clears the sort columns so later changes to the
            // dataset do not re-sort it.
            ads.SortColumns.Clear();
            ads.SortColumns.Add("Name");
            ads.Sort();
            ads.SortColumns.Clear();
            return ads;
        }

        /// <summary>
        /// Izveido anketes publikāciju
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="aBASE_QuestEval"></param>
        /// <param name="aPubName"></param>
        /// <param name="docBaseObject"></param>
        /// <param name="docCategory"></param>
        /// <param name="aCulture"></param>
        public static void CreateQuestionnairePublication(AlfaModelSource ms, AlfaReference aBASE_QuestEval, string aPubName,
            AlfaReference docBaseObject, string docCategory, string fileNameRule, string aCulture, AlfaReference aUserRef)
        {
            AlfaContext Cntx = ms.Context;
            AlfaReference Questionnaire = Cntx.GetRefValue(aBASE_QuestEval, "Questionnaire");
            if (AlfaReference.IsNullOrEmpty(Questionnaire))
            {
                // These two checks run before the culture is changed, so their exceptions need no
                // restore.
                throw new Exception(SolTr.Translate("Questionnaire not found."));
            }
            string QuestionnaireName = Cntx.GetStrValue(Questionnaire, "Name");

            if (AlfaReference.IsNullOrEmpty(docBaseObject))
            {
                throw new Exception(SolTr.Translate("The document's base object cannot be empty."));
            }

            AlfaClass docBaseClass = Cntx.FindClassById(docBaseObject.ClassId);
            DateTime now = DateTime.Now;

            string fileName = "";
            // fileNameRule is a list of tokens joined by '&': Publication.Name,
            // Questionnaire.Name, <base class name>.<property>, or Date. Parts are joined with "_"
            // and unknown tokens are ignored. For example, "Publication.Name&Date" with
            // publication "Q1" gives "Q1_" followed by the timestamp.
            string[] parts = fileNameRule.Split('&');
            foreach (string s in parts)
            {
                string[] s2 = s.Split('.');
                if (s2.Length > 1)
                {
                    if (s2[0] == "Publication" && s2[1] == "Name")
                    {
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            fileName += "_";
                        }
                        fileName += aPubName;
                    }
                    else if (s2[0] == "Questionnaire" && s2[1] == "Name")
                    {
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            fileName += "_";
                        }
                        fileName += QuestionnaireName;
                    }
                    else if (s2[0] == docBaseClass.Name)
                    {
                        try
                        {
                            // Reads the named property of the base object; any failure, such as an
                            // unknown property or a null value, is caught by the empty catch and
                            // just leaves this token out.
                            string aBaseName = Cntx.GetValue(docBaseObject, s2[1]).ToString();

                            if (!string.IsNullOrEmpty(fileName))
                            {
                                fileName += "_";
                            }
                            fileName += aBaseName;
                        }
                        catch (Exception) { }
                    }
                }
                else
                {
                    if (s2[0] == "Date")
                    {
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            fileName += "_";
                        }
                        // The timestamp is day, month (2 digits each), and full year, then "_",
                        // then hour, minute, second (2 digits each) and milliseconds (3 digits).
                        fileName += (now.Day.ToString("D2") + now.Month.ToString("D2") + now.Year.ToString() + "_"
                            + now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2") + now.Millisecond.ToString("D3"));
                    }
                }
            }
            // A rule that produced nothing falls back to a fixed prefix followed by the same
            // timestamp.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "Questionnaire_Publication_" + (now.Day.ToString("D2") + now.Month.ToString("D2") + now.Year.ToString() + "_"
                        + now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2") + now.Millisecond.ToString("D3"));
            }


            int oldCulture = int.MinValue;
            try
            {
                int culture = AlfaMultiCultureManager.Invariant;
                if (!string.IsNullOrEmpty(aCulture))
                {
                    try
                    {
                        int culturevalue = culture;
                        // aCulture must be a numeric LCID; non-numeric text leaves the invariant
                        // culture, and an LCID that CultureInfo rejects is logged while culture
                        // stays invariant.
                        if (int.TryParse(aCulture, out culturevalue))
                        {
                            culture = new CultureInfo(culturevalue).LCID;
                        }
                    }
                    catch (Exception ex1)
                    {
                        LogHelper.WriteDebug(LogSubjects.Database, ex1.Message, ex1);
                    }
                }
                // oldCulture stays int.MinValue until this call returns, so the finally restores
                // the culture only when it was actually changed.
                oldCulture = ms.SetMMCulture(culture); // Uztaisa tādu pašu kulturu kā pievienotajām instancēm

                // This check comes after the culture switch, so its exception still passes through
                // the finally that restores the culture.
                if (string.IsNullOrEmpty(aPubName))
                {
                    throw new Exception(SolTr.Translate("Publication name must be defined."));
                }

                bool bGenerateDocumentFile = true;

                // meklējam publikācijas definīciju pēc nosaukuma
                AlfaPublicationDef pubDef = ms.DB.ModelSource.PublicationManager.GetPublicationDef(ms, aPubName);
                if (pubDef == null)
                {
                    throw new Exception(string.Format(Tr.Translate("Publication '{0}' has not been found."), aPubName));
                }

                // aģenta procesa režīmā šis process var ielādēt vairākus datu gabalus, kas paaugstina veiktspēju
                AlfaPublicationGenerator apg = new AlfaPublicationGenerator(ms);
                try
                {
                    // atgrieztais ceļš norāda publikācijas arhīva failu
                    AlfaRefArray aRefs = new AlfaRefArray();
                    aRefs.Add(aBASE_QuestEval);

                    // The publication is generated for the single reference aBASE_QuestEval, and
                    // the archive's physical path is kept for upload and cleanup.
                    string archiveFilePath = apg.GeneratePublication(pubDef, aRefs, bGenerateDocumentFile)?.PhysicalFilePath;

                    // The stored name is the base object's reference string, "_", and a value from
                    // AlfaGuid.New; any ALFA_IDOCUMENT row already under that name is deleted
                    // before the upload.
                    string aFileName = ((object)docBaseObject).ToString() + "_" + AlfaGuid.New(15) + ".zip";
                    string deleteSql = string.Format(@"DELETE FROM ALFA_IDOCUMENT WHERE NAME = '{0}'", aFileName);
                    ms.ExecuteNativeSqlDirect(deleteSql, true);

                    string docCat = docCategory;
                    if (string.IsNullOrEmpty(docCategory))
                    {
                        docCat = "Publication";
                    }
                    // Uploads with the stored name aFileName and the display name fileName plus
                    // ".zip"; the category defaults to "Publication" when none is given.
                    AlfaReference aDocRef = apg.UploadPublication(archiveFilePath, aFileName, fileName + ".zip", docCat, aUserRef);

                    // A failure to delete the temporary archive is only logged, so the publication
                    // still counts as created.
                    try
                    {
                        // remove temp filles
                        File.Delete(archiveFilePath);
                    }
                    catch (Exception ex1)
                    {
                        LogHelper.WriteDebug(LogSubjects.Database, ex1.Message, ex1);
                    }

                    // The attachment instance is created in its own in-memory transaction;
                    // inMemory becomes true only after all four values are set, and that flag goes
                    // to EndInMemoryTransaction.
                    ms.StartInMemoryTransaction(true);
                    bool inMemory = false;
                    try
                    {

                        AlfaInstance aDocAttachment = ms.Context.CreateInstance(DocumentAttachmentManager.DocAttachmenClass);
                        aDocAttachment.PutValue("NAME", fileName);
                        aDocAttachment.PutValue("TYPE", "Publication");
                        aDocAttachment.PutValue("OBJECT", docBaseObject);
                        aDocAttachment.PutValue("DOCUMENT", aDocRef);

                        inMemory = true;
                    }
                    finally
                    {
                        ms.EndInMemoryTransaction(inMemory, false);
                    }
                }
                finally
                {
                    // The generator is disposed whether generation, upload or attachment succeeded
                    // or failed.
                    apg.Dispose();
                }

            }
            catch (Exception ex)
            {
                // Logged and rethrown so the caller sees the failure; the finally still restores
                // the culture.
                LogHelper.WriteError(LogSubjects.Database, SolTr.Translate("Error generating questionnaire publication"), ex);
                throw ex; // rethrow
            }
            finally
            {
                if (oldCulture != int.MinValue)
                {
                    ms.SetMMCulture(oldCulture);
                }
            }
        }

        /// <summary>
        /// Selects questions of the given sets, ordered by QuestionSet and Name, minus the excluded
        /// references. The exclusion is applied in the query and again on the returned rows.
        /// </summary>
        public static AlfaDataSet GetSelectedQuestions(IAlfaContext Cntx, AlfaRefArray excluded, AlfaRefArray questionSets)
        {
            AlfaRefArray questions = new AlfaRefArray();
            AlfaDataSet ds = new AlfaDataSet();
            AlfaSql sql = new AlfaSql("Question", "QuestionSet,Name", "QuestionSet,Name");
            string questionSetArray = questionSets.ToSqlString();
            // Replace puts "','" between comma-separated entries of the ToSqlString output before
            // it goes into the IN clause.
            questionSetArray = questionSetArray.Replace(",", "','");
            string excludedStr = excluded.ToSqlString();
            excludedStr = excludedStr.Replace(",", "','");
            sql.Where = " (AND QuestionSet IN (" + questionSetArray + ") Refstr NOT IN (" + excludedStr + "))";

            ds = Cntx.GetDataSet(sql);
            // Walks backwards so that removing a row does not shift the rows still to be checked.
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                if (excluded.Contains(ds[i].Reference))
                {
                    ds.RemoveRow(ds[i].Reference);
                }
                else
                {
                    questions.Add(ds[i].Reference);
                }
            }

            return ds;
        }

        /// <summary>
        /// Reads runtime copies for one questionnaire and keeps question copies whose set copy
        /// belongs to the same questionnaire and whose original set is in questionSets. It returns
        /// A_REF, which is the original question's reference, with excluded ones removed.
        /// </summary>
        public static AlfaDataSet GetSelectedRuntimeQuestions(IAlfaContext Cntx, AlfaRefArray excluded, AlfaRefArray questionSets, AlfaReference aQuestionnaire)
        {
            AlfaRefArray questions = new AlfaRefArray();
            AlfaDataSet ds = new AlfaDataSet();
            string questionSetArray = questionSets.ToSqlString();
            questionSetArray = questionSetArray.Replace(",", "','");

            string sql = "SELECT Q.A_REF FROM QUESTION_RNTM_CPY Q, QUESTIONSET_RNTM_CPY QS ";
            sql += " WHERE Q.QUESTIONSET = QS.REFSTR AND QS.QUESTIONNAIRE = Q.QUESTIONNAIRE ";
            sql += $" AND QS.QUESTIONNAIRE = '{aQuestionnaire.ToString()}' AND QS.A_REF IN ({questionSetArray}) ";

            ds = Cntx.ModelSource.GetDataSetSql(sql);
            // Using A_REF as row reference makes the rows carry original question references, so
            // the excluded list is compared with originals, not with copies.
            ds.SetRowReferenceFromColumn("A_REF");
            // Backward iteration keeps removal from skipping the row that moves into the removed
            // row's index.
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                if (excluded.Contains(ds[i].Reference))
                {
                    ds.RemoveRow(ds[i].Reference);
                }
                else
                {
                    questions.Add(ds[i].Reference);
                }
            }

            return ds;
        }
    }
}
