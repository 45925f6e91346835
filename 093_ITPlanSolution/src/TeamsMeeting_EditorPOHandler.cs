/*
 * Builds the data sets behind two person-selection dialogs and hands them to the framework's
 * selector. OnGetSelector picks a builder by action name: "AddFromResponsibleUsers" lists people
 * who hold a role, with the role and role type, and "AddUsers" lists all people. Both lists keep
 * only people with an email or a Teams user id. Both builders query Person, merge the name and
 * first-name columns into one, and attach translated column captions.
 */
using System;
using System.Windows;
using Microsoft.Extensions.Logging;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
	public class TeamsMeeting_EditorPOHandler:AlfaExecutable
	{
        /// <summary>
        /// Set again by each roles query and kept on the handler between calls; when not empty it
        /// limits the role query.
        /// </summary>
        AlfaReference artifactRef = AlfaReference.Empty;

		protected AlfaDataSet GetSelectorDataSet_Roles(AlfaPresentationObject anObject)
		{
            // Prefers the activator view's base reference; otherwise it falls back to the
            // "Activator" reference stored on the view's base object.
            if (anObject.View.Activator != null && !AlfaReference.IsNullOrEmpty(anObject.View.Activator.BaseReference))
            {
                artifactRef = anObject.View.Activator.BaseReference;
            }
            else
            {
                artifactRef = Cntx.GetRefValue(anObject.View.BaseReference, "Activator");
            }

            string any_props = "USER_NAME,Name,FirstName,EMail,TeamsUserId";
            AlfaStrArray pt = new AlfaStrArray(any_props,',');
            // The joined query needs table-qualified names, so "EMail" becomes "Person.EMail"
            // before the list goes into the select clause.
            pt.AddPrefix("Person.");
            any_props = pt.ToCommaString();

            AlfaSql aSql = new AlfaSql("Person", $"RoleType.Name, Role.Name,{any_props}", "");
            aSql.Join =  "INNERJOIN Role ON Role.Responsible = Person.REFSTR\r\n" +
                        "INNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR\r\n";

            // Conditions are written operator-first, and the outer AND group stays open until the
            // closing parenthesis further down, so the optional artifact condition lands inside
            // it; with no artifact the AND holds only the email/Teams OR group.
            aSql.Where = "( AND ( OR Person.EMail IS NOT NULL Person.TeamsUserId IS NOT NULL ";
            aSql.Where += " ) ";

            if (!AlfaReference.IsNullOrEmpty(artifactRef))
            {
                // Keeps only roles whose Object contains the artifact reference text, which is
                // placed directly into the condition string.
                aSql.Where += $" Role.Object CONTAINS '{artifactRef}' ";
			}

            aSql.Where += " ) ";

			AlfaDataSet ds = Cntx.GetDataSet(aSql);

            // Merges first name into Person.Name joined by ", ", so a name of "A" and first name
            // "B" becomes "A, B"; the merged column is then renamed for display.
            ds.JoinColumns("Person.Name,Person.FirstName", "Person.Name", ", ");
            ds.RenameColumn("Person.Name", "ResponsiblePerson");

			AlfaClass aClass = Cntx.ModelSource.FindClassByName("Person");
			// A fresh info object replaces any earlier one; only the columns listed below get
			// captions, and Role.Name gets none.
			ds.Info = new AlfaDataSetInfo();	
			AlfaDataSetColInfo colInfo = ds.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("EMail", true)), ds.GetColIndex("Person.EMail"));
			colInfo = ds.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("TeamsUserId", true)), ds.GetColIndex("Person.TeamsUserId"));
            colInfo = ds.Info.CreateColInfo(SolTr.Translate("Responsible Person"), ds.GetColIndex("ResponsiblePerson"));
            colInfo = ds.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("USER_NAME", true)), ds.GetColIndex("Person.USER_NAME"));
            AlfaClass aClass2 = Cntx.ModelSource.FindClassByName("RoleType");
            colInfo = ds.Info.CreateColInfo(Tr.TranslateMM(aClass2.Caption) + " " + Tr.TranslateMM(aClass2.GetPropertyCaption("Name", true)), ds.GetColIndex("RoleType.Name"));
			
			return ds;
        }

		protected AlfaDataSet GetSelectorDataSet_Users(AlfaPresentationObject anObject)
		{
            string any_props = "USER_NAME,Name,FirstName,EMail,TeamsUserId";
            AlfaStrArray pt = new AlfaStrArray(any_props,',');
            // No prefix is added here because the query has no joins, so the plain names match the
            // result columns.
            any_props = pt.ToCommaString();

            AlfaSql aSql = new AlfaSql("Person", $"{any_props}", "");
            aSql.Where = "( OR EMail IS NOT NULL TeamsUserId IS NOT NULL ";
            aSql.Where += " ) ";

            AlfaDataSet ds = Cntx.GetDataSet(aSql);
            // Same merge as the roles list, but the merged column keeps the name "Name".
            ds.JoinColumns("Name,FirstName", "Name", ", ");

			AlfaClass aClass = Cntx.ModelSource.FindClassByName("Person");
			ds.Info = new AlfaDataSetInfo();	
			AlfaDataSetColInfo colInfo = ds.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("EMail", true)), ds.GetColIndex("EMail"));
			colInfo = ds.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("TeamsUserId", true)), ds.GetColIndex("TeamsUserId"));
			colInfo = ds.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("Name", true)), ds.GetColIndex("Name"));
            colInfo = ds.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("USER_NAME", true)), ds.GetColIndex("USER_NAME"));
			
			return ds;
        }


        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // Any other action name leaves the selector info untouched.
                if (anInfo.Name == "AddFromResponsibleUsers")
                {
                    anInfo.SelectorInfo.DataSet = GetSelectorDataSet_Roles(anObject);
                    anInfo.SelectorInfo.MultiSelect = anInfo.Button.MultiSelect;
                    anInfo.SelectorInfo.Caption = SolTr.Translate("Select Users To Add");
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                }
                else if (anInfo.Name == "AddUsers")
                {
                    anInfo.SelectorInfo.DataSet = GetSelectorDataSet_Users(anObject);
                    anInfo.SelectorInfo.MultiSelect = anInfo.Button.MultiSelect;
                    anInfo.SelectorInfo.Caption = SolTr.Translate("Select Users To Add");
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                }
            }
            catch (Exception e)
            {
                // Failures are recorded on the presentation object instead of being thrown, so the
                // selector info may be left partly filled.
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
	}
}
