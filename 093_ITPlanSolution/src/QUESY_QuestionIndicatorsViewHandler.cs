/*
 * Fills the filter combos of a question indicator report and keeps their selections in the view's
 * context values. OnEnterView loads every questionary and question-set pair, limited to the
 * approved status when one is defined, into allQuestionSetRefs, which OnGetQuestionSet later
 * reads; a question-set combo built before view entry therefore has only its blank row. The
 * questionary, question set, question, completion and class handlers each start their combo with a
 * blank first row and write the current selection back to context values such as "Questionary",
 * "QuestionSet", "Question" and "Class". Clicking Button1 sets the first presentation object's Tag
 * to "Y", after which the question-set and question handlers only save their selection and return
 * without rebuilding. GetClassess and ReadXmlObject share classEntries, which is refilled on each
 * GetClassess call.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using PrideRen;
using System.IO;
using System.Xml;

namespace ITPlanSolution
{
  	#region Class QUESY_QuestionIndicatorsViewHandler

	[AlfaClass("ViewHandler")]
	public class QUESY_QuestionIndicatorsViewHandler : AlfaExecutable
	{
		
		/// <summary>
		/// Filled by ReadXmlObject from "ClassEntry" elements and cleared at the start of each
		/// GetClassess call.
		/// </summary>
		AlfaClassEntryArray classEntries = new AlfaClassEntryArray();
		/// <summary>
		/// Starts empty and is replaced on each view entry; each row pairs a QUESTIONARY reference
		/// with a QUESTIONSET reference.
		/// </summary>
		AlfaDataSet allQuestionSetRefs = new AlfaDataSet();

    	public QUESY_QuestionIndicatorsViewHandler()
      	{
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				AlfaRefArray cmbQuestionary = Cntx.GetRefArrayValue(aView.ContextReference, "Questionary");
				AlfaRefArray cmbQuestionSet = Cntx.GetRefArrayValue(aView.ContextReference, "Question");
				string completed = Cntx.GetStrValue(aView.ContextReference, "cmbCompleted");
				int defClassId = Cntx.GetIntValue(aView.ContextReference, "cmbClass");
				
				
				//Lectura e interpretación de parámetros de filtros del view

				AlfaReleaseStatusDef releaseStatus = Cntx.ModelSource.ReleaseStatusManager.GetReleaseStatusDef("Questionary");
				// An empty value here means no status clause is added, so sets of every
				// questionary are loaded.
				string typedApprovedState = "";
				if(releaseStatus != null && !string.IsNullOrEmpty(releaseStatus.ApprovedStatus))
				{
					typedApprovedState = releaseStatus.ApprovedStatus;
				}
					
					
				/// Obtenemos todos los sets
				string query = "";	
				// The "1 = 1" lets each later condition be appended with a leading AND; the join
				// links each indicator to its question and its questionary.
				query += "SELECT DISTINCT QI.QUESTIONARY, Q.QUESTIONSET FROM QUESTIONARY QY, QUESTIONARYINDICATOR QI, QUESTION Q WHERE 1 = 1 AND Q.REFSTR = QI.QUESTION ";
				query += " AND QY.REFSTR = QI.QUESTIONARY ";
				if(!string.IsNullOrEmpty(typedApprovedState))
				{
					// Doubling single quotes keeps the status inside the SQL literal, so a status
					// O'K is sent as 'O''K'.
					query += " AND QY.STATUS = '" + typedApprovedState.Replace("'", "''") + "' ";
				}
				// Ordering by questionary keeps all sets of one questionary next to each other.
				query += " ORDER BY QI.QUESTIONARY, Q.QUESTIONSET ";
					
				allQuestionSetRefs = Cntx.ModelSource.GetDataSetSql(query);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Exception);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetQuestionSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			/**
			 * METHOD: 		OnGetQuestionSet 
			 * DESCRIPTION:	Recupero del valor de Contexto de grupo de preguntas acorde a 
			 * 				los cuestionarios filtrados
			 */


			try
			{
				// Tag "Y" comes from OnButtonClick for Button1; the current selection is then
				// saved as "QuestionSet" and the list is left as it is.
				if ((String)((AlfaView)aView).GetFirstPresentationObject().Tag == "Y")
				{
					AlfaRefArray filter = aCtrl.DataSet.Selection;
					Cntx.PutValue(aView.ContextReference, "QuestionSet", filter);
					return;
				}
				
				AlfaRefArray cmbQuestionary = Cntx.GetRefArrayValue(aView.ContextReference, "Questionary");
				
				// Recogemos los Cuestionarios ya filtrados

				AlfaRefArray ctrlQuestionarySelections = aView.FindControl("cmbQuestionary").DataSet.Selection;
				// A questionary selection in the combo replaces the context value; with none, the
				// dependent "QuestionSet" and "Question" values are cleared so stale filters do
				// not survive.
				if(ctrlQuestionarySelections != null && ctrlQuestionarySelections.Count > 0 ) 
				{							
					cmbQuestionary = ctrlQuestionarySelections;
					Cntx.PutValue(aView.ContextReference, "Questionary", cmbQuestionary);
				} else 
				{					
					// Vaciamos los sets y el set de preguntas
					Cntx.ClearValue(aView.ContextReference, "QuestionSet");
					Cntx.ClearValue(aView.ContextReference, "Question");
				}

				// CONTROL DATASET
				AlfaDataSet dataSetForQuestionsSet = new AlfaDataSet("Name");
				// The leading empty row is the blank choice; real sets follow it.
				dataSetForQuestionsSet.AddEmptyRow();
					
				// Si luego se han seleccionado opciones en el filtro de cuestionario esta será diferente de vacía
				if(ctrlQuestionarySelections != null && ctrlQuestionarySelections.Count > 0 ) 
				{						
					for (int i = 0; i < allQuestionSetRefs.Count; i++)
					{	
						// Vamos añadiendo los sets y mostrando sólo los que cumplen el filtro
						AlfaReference questionSetRef = allQuestionSetRefs.GetReference(i, "QUESTIONSET");
						AlfaReference questionaryRef = allQuestionSetRefs.GetReference(i, "QUESTIONARY");
						// Only the first selected questionary is compared, so with Q1 and Q2
						// selected only the sets of Q1 are listed.
						if(ctrlQuestionarySelections[0].ToString() == questionaryRef.ToString())
						{
							dataSetForQuestionsSet.AddEmptyRow();
							// The new row's reference is the set itself, so a selection in this
							// combo yields question-set references.
							dataSetForQuestionsSet[dataSetForQuestionsSet.Count - 1].Reference = questionSetRef;
					
							AlfaSql obtainQuestionSetByRefStr = new AlfaSql("QuestionSet", "Name");
							// One name lookup is run for each matching pair, using the set
							// reference as RefStr.
							obtainQuestionSetByRefStr.Where = " RefStr = '" + questionSetRef.ToString().Replace("'", "''") + "'";
							AlfaDataSet questionSetByQuestionarySelection = Cntx.ModelSource.GetDataSet(obtainQuestionSetByRefStr);
							
							// Si no hay nada no ponemos y ya está
							if(questionSetByQuestionarySelection.Count > 0)
							{	
								// When no set with that RefStr exists, the row keeps its reference
								// but has no name.
								dataSetForQuestionsSet.SetValue(dataSetForQuestionsSet.Count - 1, "Name", questionSetByQuestionarySelection.GetValue(0, "Name"));
							}
						}
					}
				} 

				aCtrl.DataSet = dataSetForQuestionsSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Exception);
			}
		}

      	[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetQuestionaries(IAlfaView aView, IAlfaControl aCtrl)
		{
			/**
			 * METHOD: 		OnGetQuestionaries 
			 * DESCRIPTION:	Carga de cuestionarios, en los que sólo se muestran
			 * 				las de estado Aprobado
			 */

			try
			{
				AlfaReference userRef = Cntx.GetCurrentUser().Reference;
				AlfaRefArray cmbQuestionary = Cntx.GetRefArrayValue(aView.ContextReference, "Questionary");
			
				AlfaSql sql = new AlfaSql("Questionary", "Name,Version", "Name,Version");
				
				// Filtrado por preguntas sólo en estado aprobado
				AlfaReleaseStatusDef releaseStatus = Cntx.ModelSource.ReleaseStatusManager.GetReleaseStatusDef("Questionary");
				if(releaseStatus != null && !string.IsNullOrEmpty(releaseStatus.ApprovedStatus))
				{
					// Only questionaries in the approved status are offered when such a status is
					// defined.
					sql.Where = "Status = '"+releaseStatus.ApprovedStatus.Replace("'", "''")+"'";
				}
					
				AlfaDataSet cmbDataSet = new AlfaDataSet("Name", "Name");
				cmbDataSet.AddEmptyRow();
				
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				for (int i=0; i<ds.Count; i++)
				{					
					cmbDataSet.AddEmptyRow().Reference = ds[i].Reference;

					// The shown text joins name and version, so name "Audit" with version "2"
					// appears as "Audit - 2".
					string value = ds.GetString(i, "Name") + " - " + ds.GetString(i, "Version");
					cmbDataSet.PutValue(cmbDataSet.Count-1, "Name", value);
				}

				// Rows with the same shown text are collapsed to one.
				cmbDataSet.RemoveDuplications("Name");

				// The questionaries stored in context are selected again so the choice survives
				// each rebuild of the list.
				cmbDataSet.Select(cmbQuestionary, true);

				aCtrl.DataSet = cmbDataSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Exception);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetQuestionCompleted(IAlfaView aView, IAlfaControl aCtrl)
		{
			
			/**
			 * METHOD: 		OnGetQuestionCompleted 
			 * DESCRIPTION:	Carga de filtros globales, sólo mostrando las preguntas estado aprobado
			 */		
			
			try
			{
				string isCompletedVal = Cntx.GetStrValue(aView.ContextReference, "IsCompleted", true);

				AlfaDataSet cmbDataSet = new AlfaDataSet("Name", "Name");
					
				List<String> isCompletedOptions = new List<String>();
				isCompletedOptions.Add(SolTr.Translate("Show All Questions"));
				isCompletedOptions.Add(SolTr.Translate("Show All Answered Questions"));
				isCompletedOptions.Add(SolTr.Translate("Show All Unanswered Questions"));

				// Limpiamos de viales que no estén en la configuración 
				if(!isCompletedOptions.Contains(SolTr.Translate(isCompletedVal)))
				{
					isCompletedVal = "";
					Cntx.ClearValue(aView.ContextReference, "IsCompleted");
				}

				cmbDataSet.AddEmptyRow();
				// Each option keeps the untranslated text as its value and the translated text for
				// display.
				AlfaValue isCompleted = new AlfaStrValue("Show All Questions", isCompletedOptions[0]);
				cmbDataSet.PutValue(cmbDataSet.Count-1, "Name", isCompleted);
				// With no valid stored value, "Show All Questions" is selected by default.
				if(string.IsNullOrEmpty(isCompletedVal))
				{
					cmbDataSet.Select(cmbDataSet.Count-1, true);
				}

				cmbDataSet.AddEmptyRow();
				isCompleted = new AlfaStrValue("Show All Answered Questions", isCompletedOptions[1]);
				cmbDataSet.PutValue(cmbDataSet.Count-1, "Name", isCompleted);
				
				cmbDataSet.AddEmptyRow();
				isCompleted = new AlfaStrValue("Show All Unanswered Questions", isCompletedOptions[2]);
				cmbDataSet.PutValue(cmbDataSet.Count-1, "Name", isCompleted);
				
				if(!string.IsNullOrEmpty(isCompletedVal))
				{
					// A stored valid value selects its own row.
					cmbDataSet.Select(isCompletedVal, true);
				}

				aCtrl.DataSet = cmbDataSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Exception);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetQuestion(IAlfaView aView, IAlfaControl aCtrl)
		{
			
			/**
			 * METHOD: 		OnGetQuestion 
			 * DESCRIPTION:	Obtención de preguntas para poder ser filtradas por los tres viales actuales 
			 *				(estado,cuestionarios y el grupo de preguntas)
			 */
			
			try
			{
				// Same Button1 short-circuit as for question sets: the selection is saved as
				// "Question" and the list is not rebuilt.
				if ((String)((AlfaView)aView).GetFirstPresentationObject().Tag == "Y")
				{
						AlfaRefArray filter = aCtrl.DataSet.Selection;
						Cntx.PutValue(aView.ContextReference, "Question", filter);
						return;
				}
				
				IAlfaControl questionSetCtrl = aView.FindControl("questionSet");
				AlfaRefArray ctrlQuestionSetSelections = questionSetCtrl.DataSet.Selection;

				AlfaRefArray cmbQuestionary = Cntx.GetRefArrayValue(aView.ContextReference, "Questionary");
				AlfaRefArray cmbQuestionSet = Cntx.GetRefArrayValue(aView.ContextReference, "QuestionSet");
				
				// Recogemos los Cuestionarios ya filtrados
				AlfaRefArray ctrlQuestionarySelections = aView.FindControl("cmbQuestionary").DataSet.Selection;
				
				// Recalculamos los sets, puede ser porque se ha actualizado, porque ha cambiado cuestionario o por que no ha habido cambios
				if(ctrlQuestionSetSelections != null && ctrlQuestionSetSelections.Count > 0 ) 
				{						
					cmbQuestionSet = ctrlQuestionSetSelections;
					Cntx.PutValue(aView.ContextReference, "QuestionSet", cmbQuestionSet);
				}
				
				// With no questionary chosen in the combo, the set and question context values are
				// cleared, while cmbQuestionary keeps the context value read above.
				if(ctrlQuestionarySelections != null && ctrlQuestionarySelections.Count > 0 ) 
				{						
					cmbQuestionary = ctrlQuestionarySelections;
					Cntx.PutValue(aView.ContextReference, "Questionary", cmbQuestionary);

					// Recuperamos los sets luego de actualizar los cuestionarios
					if(ctrlQuestionSetSelections != null && ctrlQuestionSetSelections.Count > 0 ) 
					{						
						cmbQuestionSet = ctrlQuestionSetSelections;
						Cntx.PutValue(aView.ContextReference, "QuestionSet", cmbQuestionSet);
					}
					
				} else 
				{					
					// Vaciamos los sets y el set de preguntas
					Cntx.ClearValue(aView.ContextReference, "QuestionSet");
					Cntx.ClearValue(aView.ContextReference, "Question");
				}

				// Tras las ultimas opciones seleccionadas siempre hay uno que se ha filtrado
				AlfaRefArray cmbQuestion = Cntx.GetRefArrayValue(aView.ContextReference, "Question");

				// Seleccionado
				AlfaReference selectedQuestionRef = null;
				if(cmbQuestion != null && cmbQuestion.Count > 0) 
				{
					selectedQuestionRef = cmbQuestion[0];
				}

				AlfaDataSet dataSetForQuestions = null;

				// Control Dataset
				AlfaDataSet dataSet = new AlfaDataSet("Name", "Name");
				dataSet.AddEmptyRow();
				
				// Consulta para obtener Preguntas acorde a un Cuestionario y a un Set de Preguntas
				if(cmbQuestionary != null && cmbQuestionary.Count > 0) 
				{
					// Questions are reached through the questionary indicators, joined on the
					// question's RefStr.
					AlfaSql sql = new AlfaSql("QuestionaryIndicator", "Question.Name,Question.Refstr", "Question.Name");
						sql.Join = "INNERJOIN Question ON Question.RefStr = QuestionaryIndicator.Question";
					// Each comma in the ToSqlString result becomes ',' so every item is placed in
					// its own quoted literal; the question-set condition is added only when sets
					// are chosen.
					string orPortion = " (AND QuestionaryIndicator.Questionary IN ( " + cmbQuestionary.ToSqlString().Replace(",","','") + " ) ";
						
					if(cmbQuestionSet != null && cmbQuestionSet.Count > 0) 
					{
						orPortion += " Question.QuestionSet IN ( " + cmbQuestionSet.ToSqlString().Replace(",","','") + " ) ";
					}
					orPortion += " ) ";
					sql.Where = orPortion;
						
					dataSetForQuestions = Cntx.GetDataSet(sql);
					dataSetForQuestions.RemoveDuplications("Question.Name");

					for (int i = 0; i < dataSetForQuestions.Count; i++)
					{
						// Each row's reference becomes the question's RefStr, so selections in
						// this combo are question references.
						dataSetForQuestions[i].Reference = dataSetForQuestions.GetReference(i, "Question.Refstr");
					}

					dataSetForQuestions.RemoveColumn("Question.Refstr");	
					dataSetForQuestions.RemoveDuplications("Question.Name");
					dataSetForQuestions.RenameColumn("Question.Name", "Name");

					if(!AlfaReference.IsNullOrEmpty(selectedQuestionRef))
					{
						dataSetForQuestions.Select(selectedQuestionRef, true);
					}
				} 

				// Tracks references already copied so that each question appears once in the
				// control list.
				AlfaRefArray questionsRefs = new AlfaRefArray();
				
				if(dataSetForQuestions != null)
				{
					for (int k = 0; k < dataSetForQuestions.Count; k++)
					{
						if(!questionsRefs.Contains(dataSetForQuestions[k].Reference))
						{
							// The copied row keeps the selected flag set by the preselection
							// above.
							dataSet.AddRow(dataSetForQuestions[k].GetRowByRef(dataSetForQuestions[k].Reference), false);
							dataSet[dataSet.Count - 1].IsSelected = dataSetForQuestions[k].IsSelected;
							questionsRefs.Add(dataSetForQuestions[k].Reference);
						}
						
					}
					
				}

				aCtrl.DataSet = dataSet;
			}
			catch (Exception ex)
			{
				// Unlike the handlers that set the error state, errors here propagate to the
				// caller.
				throw ex;
			}
		}
		
		/// <summary>
		/// Returns the names of the model classes listed in the "QuestionRuleClasses" definition
		/// that have a table, plus all their descendants with a table when the entry asks for
		/// subclasses, sorted by name.
		/// </summary>
		public AlfaStrArray GetClassess()
		{
			AlfaStrArray result = new AlfaStrArray();

			AlfaXmlObject xmlObjectDef = Cntx.ModelSource.ViewManager.GetXmlObjectDef("QuestionRuleClasses");
			// Entries are cleared each call so repeated calls do not accumulate entries.
			classEntries.Clear();
			if (xmlObjectDef != null)
			{
				ReadXmlObject(xmlObjectDef.XmlDef);
			}

			for (int i = 0; i < Cntx.ModelSource.Classes.Count; i++)
			{
				AlfaClass aClass = Cntx.ModelSource.Classes[i] as AlfaClass;
				
				AlfaClassEntry entry = classEntries.Find(aClass.Name);
				if (entry != null)
				{
					if (aClass.HasTable)
						result.Adjoin(aClass.Name);

					// With SubClasses set, every descendant is checked on its own for a table,
					// even when the listed class has none.
					if (entry.SubClasses)
					{
						AlfaClassArray descClasses = new AlfaClassArray();
						aClass.GetAllChildren(descClasses);
						for (int j = 0; j < descClasses.Count; j++)
						{
							AlfaClass descClass = descClasses[j];
							if (descClass.HasTable)
								result.Adjoin(descClass.Name);
						}
					}
				}
			}
			result.Sort();
			return result;
		}

		protected void ReadXmlObject(string aDef)
		{
			// An empty definition yields no entries, leaving classEntries empty and the result
			// empty.
			if (aDef == "")
				return;
			
			XmlTextReader reader = null;
			StringReader sr = null;
			try
			{
				sr = new StringReader(aDef);
				reader = new XmlTextReader(sr);
				// External resources referenced by the XML are not resolved.
				reader.XmlResolver = null;
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "ClassEntry")
						{
							AlfaClassEntry entry = new AlfaClassEntry();
							// Each ClassEntry element is read by the entry itself from the
							// reader's current position.
							entry.ReadXml(reader);
							classEntries.Add(entry);
						}
					}
				}
			}
			finally
			{
				if (sr != null)
					sr.Close();
				if (reader != null)
					reader.Close();
			}
		}

		AlfaClassArray GetClassesForViewFilter(AlfaReference aQuestionaryRef)
		{
			AlfaClassArray result = new AlfaClassArray();
			
			// Collects the class of each policy linked to a questionary through a "Policy"
			// relation; GROUP BY returns each class once.
			string query = " SELECT P.CLASS " +
						   "\tFROM QUESTION_POLICY P, QUESTIONARY Q, RELATIONS R " +
						   "\tWHERE P.REFSTR = R.TOREF " +
						   "\tAND R.FROMREF = Q.REFSTR " +
						   "\tAND R.PROPERTY = '" + "Policy" + "' ";
			// With an empty reference the query spans the policies of all questionaries.
			if(!AlfaReference.IsNullOrEmpty(aQuestionaryRef))
			{
				query += " AND Q.REFSTR = '" + aQuestionaryRef.ToString().Replace("'", "''") + "' ";
			}
			query += "\tGROUP BY P.CLASS ";
			
			AlfaDataSet classesDataSet = Cntx.ModelSource.GetDataSetSql(query);

			for (int i = 0; i < classesDataSet.Count; i++)
			{
				string className = classesDataSet.GetString(i, "CLASS");
				AlfaClass aClass = Cntx.ModelSource.FindClassByName(className);
				// Classes without a table are skipped.
				if(aClass.HasTable)
				{
					result.Add(aClass);
				}
			}

			result.SortByName();

			return result;
		}

      	/// <summary>
      	/// With a questionary selected, the combo is disabled and its classes come from that
      	/// questionary's policies; otherwise it is enabled and the chosen classes come from the
      	/// comma list of ids stored in the "Class" context value.
      	/// </summary>
      	[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetClass(IAlfaView aView, IAlfaControl aCtrl)
		{
			
			/**
			 * METHOD: 		OnGetClass 
			 * DESCRIPTION:	Obtención de las políticas que pueden ser utilizadas para responder a las preguntas de los 
			 * 				cuestionarios seleccionados. Sirve como filtro global para los resultados que se muestran en
			 * 				el view del informe, resultados que se informes según la política seleccionada.  
			 */
			
			try
			{
				AlfaReference aQuestionaryRef = AlfaReference.Empty;
				IAlfaControl cmbQuestionarioControl = aView.FindControl("cmbQuestionary");
				List<AlfaClass> classes = new List<AlfaClass>();
				
				// Si hay algún valor en el filtro cuestionario
				if(cmbQuestionarioControl.DataSet.SelectedIndexes.Count > 0 && !AlfaReference.IsNullOrEmpty(cmbQuestionarioControl.DataSet.Selection[0]))
				{
					AlfaClass qrClass = null;
					aCtrl.Enabled = false;
					if(aCtrl.DataSet != null && aCtrl.DataSet.Count > 0)
					{
						// An existing list is reset to its first row while the combo is disabled.
						aCtrl.DataSet.Select(0, true);
					}
					
					// disable del resto de opciones
					aQuestionaryRef = cmbQuestionarioControl.DataSet.Selection[0];
					
					// Añadimos a class
					AlfaRefArray cmbQuestionaryQuestionRefs = Cntx.GetRefArrayValue(aQuestionaryRef, "Policy");

					for (int i = 0; i < cmbQuestionaryQuestionRefs.Count; i++)
					{
						// Each linked policy names its class through its "Class" value.
						string className = Cntx.GetStrValue(cmbQuestionaryQuestionRefs[i], "Class");
						qrClass = Cntx.ModelSource.FindClassByName(className);
						classes.Add(qrClass);
					}
				} else 
				{
					aCtrl.Enabled = true;
				}

				AlfaIntArray sel = new AlfaIntArray();
				
				// obtenemos seleccionados
				if(!AlfaReference.IsNullOrEmpty(aQuestionaryRef))
				{
					for (int i = 0; i < classes.Count; i++)
					{
						// Class ids are stored as Double in the integer array.
						sel.Add((Double) classes[i].Id);	
					}
				}
				else
				{
					// The stored value is a list of ids such as "12,15", giving tokens "12" and
					// "15"; tokens that are not integers, including the single empty token from an
					// empty value, are skipped.
					string[] selTokens = Cntx.GetStrValue(aView.ContextReference, "Class").Split(',');
					for (int i = 0; i < selTokens.Length; i++)
					{
						int temp = 0;
						if (int.TryParse(selTokens[i], out temp))
						{
							sel.Add((Double) temp);
							classes.Add(Cntx.ModelSource.FindClassById(temp));	
						}
					}
				}

				// calculamos los seleccionados y se guardan en el ctxt
				if(!AlfaReference.IsNullOrEmpty(aQuestionaryRef))
				{
					// The ids from the questionary's policies are written here, and the comma list
					// built further down writes the same key again.
					Cntx.PutValue(aView.ContextReference, "Class", sel.ToCommaString());
				}

				IAlfaControl classControl = aView.FindControl("cmbClass");
				int all = -1;
				if(classControl.DataSet != null && classControl.DataSet.SelectedIndexes.Count > 0 ) 
				{
	
					// Ordenamos los combos y los cogemos el de Todos
					classControl.DataSet.SortByColumn("Name", false);

					// The list is sorted by name before its first selected index is read, so
					// indexes refer to the sorted order.
					all = classControl.DataSet.SelectedIndexes[0];
					// Cuando falla el cálculo vamos puenteando en el return
					if(sel.Count == 0 && all > 0) 
					{
						for (int i = 0; i < classControl.DataSet.SelectedIndexes.Count; i++)
						{
							if(classControl.DataSet.SelectedIndexes[i] != 0) 
							{
								classes.Add(Cntx.ModelSource.FindClassByName(classControl.DataSet.GetString(classControl.DataSet.SelectedIndexes[i], "Name")));
							}
						}
					}
				}
				
				// classes contiene todos los que están seleccionados se calcula la nueva lista a mostrar
				
				AlfaDataSet dataSet = new AlfaDataSet("Name", "Name");
				dataSet.AddEmptyRow();
				
				// A disabled combo gets only its blank row; an enabled one lists the classes from
				// the questionary's policies, or from all policies when no questionary is chosen.
				if(aCtrl.Enabled) 
				{
					AlfaClassArray allClasses = GetClassesForViewFilter(aQuestionaryRef); // Obtenemos todo ordenado por Name
					for (int i = 0; i < allClasses.Count; i++)
					{
						// Only classes that are not private, whose Visibility is anything other
						// than Visible, and that have a table are offered.
						if(!allClasses[i].IsPrivate && allClasses[i].Visibility != Visibility.Visible &&  allClasses[i].HasTable)
						{
							dataSet.AddEmptyRow();
							String name = allClasses[i].Caption;
							if (string.IsNullOrEmpty(name))
								name = allClasses[i].Name;
							dataSet.PutValue(dataSet.Count - 1, "Name", name);
							// The class id is kept on the row so the choice can be matched back to
							// a class.
							dataSet[dataSet.Count - 1].Tag = allClasses[i].Id;

							// checked as selected
							if(classes.Count > 0)
							{
								for (int j = 0; j < classes.Count; j++)
								{
									// A row is ticked when its class id matches any class chosen
									// above.
									if(classes[j].Id == allClasses[i].Id)
									{
										dataSet[dataSet.Count - 1].IsSelected = true;
									}
								}
							}
						}
					}
					dataSet.SortByColumn("Name", false);
				}

				// Guardadas en Cntx
				if(classes.Count > 0) 
				{
					string clasesString = "";
					for (int i = 0; i < classes.Count; i++)
					{
						AlfaClass aClass = classes[i];
						if(!string.IsNullOrEmpty(clasesString))
						{
							clasesString += ",";
						}
						clasesString += aClass.Id.ToString();
					}
					
					Cntx.PutValue(aView.ContextReference, "Class", clasesString);
				}  else 
				{
					// Vaciamos 
					Cntx.ClearValue(aView.ContextReference, "Class");
				}

				// CONTROL DATA SET
				aCtrl.DataSet = dataSet;

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public void OnButtonClick(AlfaView aView, AlfaControl aCtrl)
		{
			
			/**
			 * METHOD: 		OnButtonClick 
			 * DESCRIPTION:	Muestra error si no hay ni cuestionario ni clase seleccionados
			 */
			
			try
			{
				// Button1 marks the first presentation object with "Y", which the question-set and
				// question handlers check.
				if (aCtrl.Name == "Button1")
				{
					aView.GetFirstPresentationObject().Tag = "Y";
				}
				
				IAlfaControl cmbClassCtrl = aView.FindControl("cmbClass");
				bool classOk = false;
				if(cmbClassCtrl.DataSet != null) 
				{	
					if(cmbClassCtrl.DataSet.SelectedIndexes.Count > 0)
					{
						// Index 0 is the blank row, so only a later index counts as a real choice;
						// with nothing selected the blank row is selected.
						if(cmbClassCtrl.DataSet.SelectedIndexes[0] > 0)
						{
							classOk = true;
						}
					} else 
					{
						cmbClassCtrl.DataSet.Select(0, true);
					}
				}
				
				IAlfaControl cmbQuestionaryCtrl = aView.FindControl("cmbQuestionary");
				bool questionaryOk = false;
				if(cmbQuestionaryCtrl.DataSet != null) 
				{	
					if(cmbQuestionaryCtrl.DataSet.SelectedIndexes.Count > 0)
					{
						if(cmbQuestionaryCtrl.DataSet.SelectedIndexes[0] > 0)
						{
							questionaryOk = true;
						}
					} else 
					{
						cmbQuestionaryCtrl.DataSet.Select(0, true);
					}
				}
				
				if(!questionaryOk && !classOk)
				{				
					// Thrown inside the try, so it ends up in the view's error state with the
					// translated message.
					throw new AlfaException(SolTr.Translate("Select questionnaire or class"));
				}
				
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Exception);
			}
		}

	}
  	#endregion
}
