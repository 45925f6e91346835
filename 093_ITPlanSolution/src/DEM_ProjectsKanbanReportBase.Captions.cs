/*
 * Keeps the stereotype and class-name state that ReadBasicInforamtion fills for each data load,
 * and builds two caption strings from it. One is the quick-edit editor title taken from the
 * matrix's AxesQuickEdit button; the other is the confirmation text raised before a demand's
 * existing project assignment is replaced.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	// Вспомогательные и локальные методы диаграммы
	public partial class DEM_ProjectsKanbanReportBase
	{
		#region Private attributes

		/// <summary>
		/// Either "Project" or "Project:&lt;stereotype&gt;", set in ReadBasicInforamtion and used
		/// for the status set, icons, colours and the class header.
		/// </summary>
		private string projectClassName = "";		// Project[:st]
		/// <summary>
		/// GetProjects filters by this only when it is non-empty; it is also handed to the
		/// create-project editor and the selector through Globals.
		/// </summary>
		private string projectStereotype = "";
		private string demandClassName = "";		// Demand[:st]
		/// <summary>
		/// Used as-is in the demand-group and default queries of GetDemands, so an empty value
		/// there means matching on ''.
		/// </summary>
		private string demandStereotype = "";
		
		#endregion // Private attributes

		/// <summary>
		/// Returns "" when the button is absent, and OnBeforeEdit then leaves ViewCaption unset;
		/// the ellipsis is stripped, so a caption ending in "..." loses it.
		/// </summary>
		private string GetEditorCaption(AlfaMatrix anObject)
		{
			AlfaButton btn = anObject.FindButtonByName("AxesQuickEdit");
			if (btn != null)
			{
				return Tr.TranslateMM(btn.Caption).Replace("...", "");
			}
			return "";
		}

		/// <summary>
		/// Создаёт строку сообщения для подтверждения операции заполнения поля AssignedToProject.
		/// </summary>
		/// <param name="aPrjRef">Проект, к которому привязан запрос.</param>
		/// <returns>Строка конкретного подтверждения.</returns>
		private string CreateConfirmationMessage(AlfaReference aPrjRef)
		{
			// считывание стерестотипа существующего проекта.
			AlfaSelectSql sql = new AlfaSelectSql("Project", aPrjRef, "Stereotype, Name");
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			// An empty result means "no confirmation": OnMoveItem and OnAddInstance only raise the
			// prompt for a non-empty message.
			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				return "";
			}

			string name = ds.GetString(0, "Stereotype", false);
			string prjTitle = ds.GetString(0, "Name");
			// Raw names act as fallbacks: the stored stereotype and the demandStereotype field
			// stay in the text when no caption is found.
			string stereotypeTitle = name;
			string demandTitle = demandStereotype;

			ProjectStereotype stereotype = pm.GetStereotype(name);
			if (stereotype != null)
			{
				stereotypeTitle = Tr.TranslateMM(stereotype.Caption);
			}

			AlfaClass cl = cntx.ModelSource.FindClassByName("Demand");
			if (cl != null)
			{
				AlfaStereotype dst = cl.Stereotypes.Find(demandStereotype);
				if (dst != null)
				{
					demandTitle = Tr.TranslateMM(dst.Caption);
				}
			}

			// For example, with captions "Request" and "Release" and project "Alpha", this gives
			// "The Request is already assigned to Release Alpha. ...".
			return string.Format("The {0} is already assigned to {1} {2}. Do you want to proceed and remove this association and replace it with a new one?", demandTitle, stereotypeTitle, prjTitle);
		}

		/// <summary>
		/// Метод не используется.
		/// </summary>
		public void OnGetPreviewDataSet(AlfaMatrix aPO, AlfaActionInfo anInfo)
		{
		}
	}
}
