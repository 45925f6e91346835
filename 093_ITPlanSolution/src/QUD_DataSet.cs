/*
 * Builds the grid shown on a presentation panel that lists the dependencies whose source is the
 * panel's base question, and passes the other handler events straight to the base class. OnGetData
 * runs one SQL query that pairs each dependency with its source and target question, question set
 * and set category. It then adds a "_source" and a "_target" column for every listed property of
 * those classes and fills them from each row's references. Last, it hides helper columns, applies
 * translated captions, sorts by the Name columns and hands the data set to the panel. Every
 * handler catches its own exceptions and stores them in the object's ErrorState instead of letting
 * them propagate.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;
using QuanoLix.Cryptography;
using ZendeLin;
using ObdaLix;
using PrideRen;
using MibeNor;
using Syncfusion.XlsIO;
using FlexCel;
namespace ITPlanSolution
{
    /// <summary>
    /// Presentation handler that lists the dependencies of a question
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class QUD_DataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Empty constructor
        /// </summary>
        public QUD_DataSet()
            : base()
        {
        }

        /// <summary>
        /// Implement the OnAddInstance method, which is called when a new instance is added
        /// </summary>
        /// <param name="anObject">The new PresentationObject</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Exceptions from the base handler are caught here and recorded on the presentation
            // object, so a failure is reported on that object rather than thrown to the caller.
            try
            {
                string theObjectName = anInfo.Name; 

                // All add-instance work is done by the base class; this override only adds the
                // error capture around it.
                base.OnAddInstance(anObject, anInfo);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Implement the OnCreateInstance method, which is called when a new instance is created
        /// </summary>
        /// <param name="anObject">The new PresentationObject</param>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Creation is left entirely to the base class; the surrounding try only turns
                // exceptions into the object's error state.
                base.OnCreateInstance(anObject, anInfo);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }


        /// <summary>
        /// Implement the OnExecuteAction method, which is called when a action is executed
        /// </summary>
        /// <param name="anObject">The PresentationObject where the action is executed</param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string theObjectName = anInfo.Name; 
                // Actions are executed by the base class; nothing specific to dependencies happens
                // before or after it.
                base.OnExecuteAction(anObject, anInfo);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }

        }

        /// <summary>
        /// Implement the OnDeleteInstance method, which is called when an instance is deleted
        /// </summary>
        /// <param name="anObject">The PresentationObject that will be deleted</param>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Deletion is handled by the base class, with failures recorded on the object as
                // in the other handlers.
                base.OnDeleteInstance(anObject, anInfo);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }

        }


        /// <summary>
        /// Implement the OnGetData method, which will return the DataSet that is the source
        /// of Data for the PresentationPanel where this PresentationObject is part of
        /// </summary>
        /// <param name="anObject">The PresentationPanel that gets the data from a DataSet</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {

            // Any exception in the steps below, including a duplicate caption key or a failed
            // query, skips the assignment of anObject.DataSet and ends up in anObject.ErrorState.
            try
            {
                // Reads the panel definition first; the later steps use the inherited context and
                // settings it works with.
                ReadDefinition(anObject);

                AlfaInstance thisObject = Cntx.GetInstance(anObject.BaseReference);

                // Each call yields a comma-separated list of property names that is split further
                // down; these lists decide which columns the grid gets for each class.
                string theQuestionProps = vx.GetClassShowProps("Question");
                string theQuestionSetProps = vx.GetClassShowProps("QuestionSet");
                string theQuestionSetCategoryProps = vx.GetClassShowProps("QuestionSetCategory");
                string theQuestionDependencyProps = vx.GetClassShowProps("QuestionDependency");
                
                // The class objects are only used to build captions: the class caption and the
                // full caption of each listed property.
                AlfaClass qTionClass = Cntx.ModelSource.FindClassByName("Question");
                AlfaClass qTionSetClass = Cntx.ModelSource.FindClassByName("QuestionSet");
                AlfaClass qTionSetCClass = Cntx.ModelSource.FindClassByName("QuestionSetCategory");
                AlfaClass qTionDepClass = Cntx.ModelSource.FindClassByName("QuestionDependency");

                // Single quotes are doubled so the reference stays inside the SQL string literal
                // below; the null-conditional operators avoid an exception when there is no base
                // reference, and a null string concatenates as empty in C#.
                string theSourceRef = anObject.BaseReference?.ToString()?.Replace("'", "''");

                // One row per dependency: its own reference and type, plus the references of the
                // source question (Q), target question (QT), their sets (QS, QST) and their
                // categories (QSC, QSCT).
                string theSql = "SELECT QD.REFSTR, QD.DEPENDENCYTYPE, Q.REFSTR AS Q_REF, QT.REFSTR AS QT_REF, QS.REFSTR AS QS_REF, QST.REFSTR AS QST_REF, QSC.REFSTR AS QSC_REF, QSCT.REFSTR AS QSCT_REF \r\n";

                theSql += " FROM QUESTIONDEPENDENCY QD, QUESTION Q, QUESTION QT, QUESTIONSET QS, QUESTIONSETCATEGORY QSC, QUESTIONSET QST, QUESTIONSETCATEGORY QSCT \r\n";

                // The joins are plain equalities in the WHERE clause, so a dependency whose
                // question, set or category has no matching row is left out of the result.
                theSql += " WHERE QD.SOURCEQUESTION = Q.REFSTR AND QD.TARGETQUESTION = QT.REFSTR \r\n";

                theSql += " AND QD.SOURCEQUESTION = '" + theSourceRef + "' \r\n";

                theSql += " AND QS.REFSTR = Q.QUESTIONSET \r\n";
                theSql += " AND QST.REFSTR = QT.QUESTIONSET \r\n";

                theSql += " AND QSC.REFSTR = QS.QUESTIONSETCATEGORY \r\n";
                theSql += " AND QSCT.REFSTR = QST.QUESTIONSETCATEGORY \r\n";

                // Rows come back grouped by source category, set and question, then by the target
                // side; these are reference values, while the final order is set later by sorting
                // on the Name columns.
                theSql += " ORDER BY QSC.REFSTR, QS.REFSTR, Q.REFSTR, QSCT.REFSTR, QST.REFSTR, QT.REFSTR ";

                AlfaDataSet theDataSet = Cntx.ModelSource.GetDataSetSql(theSql);
                // Each row's reference becomes the dependency's own REFSTR, so a row in the grid
                // stands for a QuestionDependency instance.
                theDataSet.SetRowReferenceFromColumn("REFSTR");
                
                // Create caption translation table
                Dictionary<string, string> theCaptions = new Dictionary<string, string>();

                // Convert from comma-separated string of properties to array of strings
                AlfaStrArray thePropsArrayQuestionSetCategory = new AlfaStrArray(theQuestionSetCategoryProps, ",");
                // The same property arrays are used three times, to add columns, to fill values
                // and to build captions, so column keys like "Question.Name_source" must be built
                // the same way each time.
                AlfaStrArray thePropsArrayQuestionSet = new AlfaStrArray(theQuestionSetProps, ",");
                AlfaStrArray thePropsArrayQuestion = new AlfaStrArray(theQuestionProps, ",");
                AlfaStrArray thePropsArrayQuestionDependency = new AlfaStrArray(theQuestionDependencyProps, ",");

                // Add columns for propsArrayQuestionDependency
                for (int i = 0; i < thePropsArrayQuestionDependency.Count; i++)
                {
                    // Dependency columns have no suffix; their caption is the translated class
                    // caption followed by the property caption.
                    theDataSet.AddColumn("QuestionDependency." + thePropsArrayQuestionDependency[i], AlfaValueType.String, true);
                    string fullPropertyCaption = Cntx.GetPropertyCaption(qTionDepClass, thePropsArrayQuestionDependency[i], true);
                    // Dictionary.Add throws if a key is already present, so a property listed
                    // twice for one class makes the whole OnGetData fail through the catch below.
                    theCaptions.Add("QuestionDependency." + thePropsArrayQuestionDependency[i], Tr.TranslateMM(qTionDepClass.Caption) + " " + fullPropertyCaption);
                }
                
                // Add columns for propsArrayQuestionSetCategory with Source Prefix
                for (int i = 0; i < thePropsArrayQuestionSetCategory.Count; i++)
                {
                    // Source columns are named Class.Property + "_source"; the suffix is what the
                    // visibility loop later uses to keep the column shown.
                    theDataSet.AddColumn("QuestionSetCategory." + thePropsArrayQuestionSetCategory[i] + "_source", AlfaValueType.String, true);
                    string fullPropertyCaption = Cntx.GetPropertyCaption(qTionSetCClass, thePropsArrayQuestionSetCategory[i], true);
                    theCaptions.Add("QuestionSetCategory." + thePropsArrayQuestionSetCategory[i] + "_source", SolTr.Translate("Source") + " " + Tr.TranslateMM(qTionSetCClass.Caption) + " " + fullPropertyCaption);
                }

                // Add columns for propsArrayQuestionSet with Source Prefix
                for (int i = 0; i < thePropsArrayQuestionSet.Count; i++)
                {
                    theDataSet.AddColumn("QuestionSet." + thePropsArrayQuestionSet[i] + "_source", AlfaValueType.String, true);
                    string fullPropertyCaption = Cntx.GetPropertyCaption(qTionSetClass, thePropsArrayQuestionSet[i], true);
                    theCaptions.Add("QuestionSet." + thePropsArrayQuestionSet[i] + "_source", SolTr.Translate("Source") + " " + Tr.TranslateMM(qTionSetClass.Caption) + " " + fullPropertyCaption);
                }

                // Add columns for propsArrayQuestion with Source Prefix
                for (int i = 0; i < thePropsArrayQuestion.Count; i++)
                {
                    theDataSet.AddColumn("Question." + thePropsArrayQuestion[i] + "_source", AlfaValueType.String, true);
                    // The property is looked up so its model name, not the raw list entry, decides
                    // whether a special caption is used.
                    AlfaProperty theProperty = qTionClass.GetProperty(thePropsArrayQuestion[i]);
                    string fullPropertyCaption = Cntx.GetPropertyCaption(qTionClass, thePropsArrayQuestion[i], true);
                    // Name and Description of a question get fixed captions; for example a listed
                    // "Name" gives the key "Question.Name_source" with the caption "Source" plus
                    // "Short Question", both passed through SolTr.Translate.
                    if (theProperty.Name == "Name")
                    {
                        theCaptions.Add("Question." + thePropsArrayQuestion[i] + "_source", SolTr.Translate("Source") + " " + SolTr.Translate("Short Question"));
                    }
                    else if (theProperty.Name == "Description")
                    {
                        theCaptions.Add("Question." + thePropsArrayQuestion[i] + "_source", SolTr.Translate("Source") + " " + SolTr.Translate("Detailed Question"));
                    }
                    else
                        theCaptions.Add("Question." + thePropsArrayQuestion[i] + "_source", SolTr.Translate("Source") + " " + Tr.TranslateMM(qTionClass.Caption) + " " + fullPropertyCaption);
                }

                // Add columns for propsArrayQuestionSetCategory with target Prefix
                for (int i = 0; i < thePropsArrayQuestionSetCategory.Count; i++)
                {
                    // Target columns mirror the source columns in the same class order, so in the
                    // column list all source columns come before all target columns.
                    theDataSet.AddColumn("QuestionSetCategory." + thePropsArrayQuestionSetCategory[i] + "_target", AlfaValueType.String, true);
                    string fullPropertyCaption = Cntx.GetPropertyCaption(qTionSetCClass, thePropsArrayQuestionSetCategory[i], true);
                    theCaptions.Add("QuestionSetCategory." + thePropsArrayQuestionSetCategory[i] + "_target", SolTr.Translate("Target") + " " + Tr.TranslateMM(qTionSetCClass.Caption) + " " + fullPropertyCaption);
                }
                // Add columns for propsArrayQuestionSet with target Prefix
                for (int i = 0; i < thePropsArrayQuestionSet.Count; i++)
                {
                    theDataSet.AddColumn("QuestionSet." + thePropsArrayQuestionSet[i] + "_target", AlfaValueType.String, true);
                    string fullPropertyCaption = Cntx.GetPropertyCaption(qTionSetClass, thePropsArrayQuestionSet[i], true);
                    theCaptions.Add("QuestionSet." + thePropsArrayQuestionSet[i] + "_target", SolTr.Translate("Target") + " " + Tr.TranslateMM(qTionSetClass.Caption) + " " + fullPropertyCaption);
                }

                // Add columns for propsArrayQuestion with target Prefix
                for (int i = 0; i < thePropsArrayQuestion.Count; i++)
                {
                    theDataSet.AddColumn("Question." + thePropsArrayQuestion[i] + "_target", AlfaValueType.String, true);
                    AlfaProperty theProperty = qTionClass.GetProperty(thePropsArrayQuestion[i]);
                    string fullPropertyCaption = Cntx.GetPropertyCaption(qTionClass, thePropsArrayQuestion[i], true);
                    if (theProperty.Name == "Name")
                    {
                        theCaptions.Add("Question." + thePropsArrayQuestion[i] + "_target", SolTr.Translate("Target") + " " + SolTr.Translate("Short Question"));
                    }
                    else if (theProperty.Name == "Description")
                    {
                        theCaptions.Add("Question." + thePropsArrayQuestion[i] + "_target", SolTr.Translate("Target") + " " + SolTr.Translate("Detailed Question"));
                    }
                    else
                        theCaptions.Add("Question." + thePropsArrayQuestion[i] + "_target", SolTr.Translate("Target") + " " + Tr.TranslateMM(qTionClass.Caption) + " " + fullPropertyCaption);
                }

                //  Push actual values, pattern is
                //  Property_of_the_QuestionDependency -- RefStr, DependencyType
                //  QuestionSetCategory_SOURCE
                //               *****
                //                .....
                //
                //  QuestionSetCategory_TARGET
                //               *****
                //                .....
                //
                //  Question_SOURCE
                //               *****
                //                .....
                //  Question_TARGET
                //               *****
                //                .....

                for (int i = 0; i < theDataSet.Count; i++)
                {
                    // References are read from the alias columns of the SQL query; the 1 variables
                    // are the source side and the 2 variables the target side.
                    AlfaReference question1Ref = theDataSet.GetReference(i, "Q_REF");
                    AlfaReference question2Ref = theDataSet.GetReference(i, "QT_REF");
                    AlfaReference questionSet1Ref = theDataSet.GetReference(i, "QS_REF");
                    AlfaReference questionSet2Ref = theDataSet.GetReference(i, "QST_REF");
                    AlfaReference questionSetC1Ref = theDataSet.GetReference(i, "QSC_REF");
                    AlfaReference questionSetC2Ref = theDataSet.GetReference(i, "QSCT_REF");
                    
                    // Push values for Question Set Category
                    for (int c = 0; c < thePropsArrayQuestionSetCategory.Count; c++)
                    {
                        // Each value is read as a string from the referenced instance and written
                        // into the matching suffixed column of the same row, so source and target
                        // columns for one property are filled together.
                        string theValue = Cntx.GetStrValue(questionSetC1Ref, thePropsArrayQuestionSetCategory[c]);
                        theDataSet.PutValue(i, "QuestionSetCategory." + thePropsArrayQuestionSetCategory[c] + "_source", theValue);

                        theValue = Cntx.GetStrValue(questionSetC2Ref, thePropsArrayQuestionSetCategory[c]);
                        theDataSet.PutValue(i, "QuestionSetCategory." + thePropsArrayQuestionSetCategory[c] + "_target", theValue);
                    }
                    // Push values for Question Set
                    for (int c = 0; c < thePropsArrayQuestionSet.Count; c++)
                    {
                        string theValue = Cntx.GetStrValue(questionSet1Ref, thePropsArrayQuestionSet[c]);
                        theDataSet.PutValue(i, "QuestionSet." + thePropsArrayQuestionSet[c] + "_source", theValue);

                        theValue = Cntx.GetStrValue(questionSet2Ref, thePropsArrayQuestionSet[c]);
                        theDataSet.PutValue(i, "QuestionSet." + thePropsArrayQuestionSet[c] + "_target", theValue);
                    }
                    // Push values for Question
                    for (int c = 0; c < thePropsArrayQuestion.Count; c++)
                    {
                        string theValue = Cntx.GetStrValue(question1Ref, thePropsArrayQuestion[c]);
                        theDataSet.PutValue(i, "Question." + thePropsArrayQuestion[c] + "_source", theValue);

                        theValue = Cntx.GetStrValue(question2Ref, thePropsArrayQuestion[c]);
                        theDataSet.PutValue(i, "Question." + thePropsArrayQuestion[c] + "_target", theValue);
                    }

                    // Push values for Question Dependency
                    for (int c = 0; c < thePropsArrayQuestionDependency.Count; c++)
                    {
                        string theValue = theDataSet.GetString(i, "DEPENDENCYTYPE");
                        theValue = Tr.TranslateMM(theValue);
                        theDataSet.PutValue(i, "QuestionDependency." + thePropsArrayQuestionDependency[c], theValue);
                    }

                }

                // Column info is created only after all columns exist and are filled, since the
                // loop below needs an info entry for each column and skips columns that have none.
                theDataSet.CreateDefaultInfo();

                List<string> theSortColumns = new List<string>();

                // Hide all columns except the dependency type and the _source and _target columns, and set their shown captions
                for (int i = 0; i < theDataSet.Columns.Count; i++)
                {
                    AlfaDataSetColInfo theColInfo = theDataSet.GetColInfo(theDataSet.Columns[i]);
                    if (theColInfo != null)
                    {
                        // The comparison is case-sensitive, so the raw SQL columns such as REFSTR
                        // and DEPENDENCYTYPE lose their info and are hidden, as do dependency
                        // columns other than DependencyType.
                        if (theDataSet.Columns[i] != "QuestionDependency.DependencyType" && !theDataSet.Columns[i].EndsWith("_source") && !theDataSet.Columns[i].EndsWith("_target"))
                        {
                            theDataSet.RemoveColInfo(theDataSet.Columns[i]);
                        }
                        else
                        {
                            // Name columns are collected in insertion order and sorted after this
                            // loop from last to first, so with a sort that keeps the previous order
                            // for ties the earliest Name column decides the main grouping.
                            if (theDataSet.Columns[i].EndsWith(".Name_source") || theDataSet.Columns[i].EndsWith(".Name_target"))
                            {
                                theSortColumns.Add(theDataSet.Columns[i]);
                            }

                            // Captions exist for every suffixed column and for dependency columns;
                            // when the lookup misses, the column keeps its default show name.
                            string caption = "";
                            if (theCaptions.TryGetValue(theDataSet.Columns[i], out caption))
                            {
                                theColInfo.ShowName = caption;
                            }
                        }
                    }
                }

                // With Name in every class's list the collected order is category, set, question
                // source, then category, set, question target; sorting from the end means the last
                // sort, on QuestionSetCategory.Name_source, sets the main grouping.
                for (int s = theSortColumns.Count - 1; s >= 0; s--)
                {
                    theDataSet.SortByColumn(theSortColumns[s]);
                }

                if (theDataSet.Info != null)
                {
                    // Fixed columns are set after the hidden columns are removed, so the count
                    // applies to the columns that are shown.
                    theDataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
                }
                // The panel receives the data set only when every step above succeeded.
                anObject.DataSet = theDataSet;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
