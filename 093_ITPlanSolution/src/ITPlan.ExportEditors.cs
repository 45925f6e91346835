/*
 * Three editor handlers edit the first entry of an export scheme as numbered columns: APP_1 to
 * APP_7, COMP_1 to COMP_10, and COMP_1 to COMP_10 with a report choice and report parameters. Each
 * reads the scheme into its adifScheme field on entering the view, copies caption, comments and
 * range into controls named by column number, and on a confirmed exit rebuilds the attribute list
 * from the non-blank names and saves the scheme. OnExitView relies on OnEnterView having loaded
 * the scheme, and saves nothing without it. In the report variant, OnEnterView leaves the
 * attribute and the stored report on each query control so the report list and parameter grid
 * handlers can preselect and prefill them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlfaCore;
using PrideRen;
using QuanoLix;
using System.Runtime.Versioning;
using System.Xml.Serialization;

namespace ITPlanSolution
{
	//-------------------------------------------------------------------------------------
	// EditorHandler for ADIF_EXPORT_IF_EDITOR
	//-------------------------------------------------------------------------------------
	[AlfaClass("EditorHandler")]
	public class ADIF_EXPORT_IF_EditorHandler:AlfaExecutable
	{
		/// <summary>
		/// Set in OnEnterView and read in OnExitView; it stays null when the base reference is no
		/// export scheme, which turns the exit into a no-op.
		/// </summary>
		protected ADIF_ExportScheme adifScheme;

		public ADIF_EXPORT_IF_EditorHandler()
		{
		}

		#region Event Handlers
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
			  // The cast yields null for other scheme kinds, and such a view opens without
			  // prefilled fields.
			  adifScheme = ADIF_SchemeManager.ReadScheme(Cntx, (AlfaReference)aView.BaseReference) as ADIF_ExportScheme;
				if(adifScheme == null)
					return;

				// Only the first entry is shown and edited; a scheme without entries leaves every
				// field empty.
				ADIF_ExportEntryArray entries = adifScheme.GetAllEntries();

				if (entries.Count == 0)
					return;

				// Columns APP_1 to APP_7 map by number to edtName1..7 and edtDescr1..7; a column
				// absent from the entry, or a missing control, is skipped.
				for(int i = 1; i <= 7; i++)
				{
					ADIF_Attribute attr = entries[0].Attributes.FindByColumn("APP_"+i.ToString());
					if (attr != null)
					{
						IAlfaControl edt = aView.FindControl("edtName" + i.ToString());
						if (edt != null)
							edt.Data = attr.Caption;

						edt = aView.FindControl("edtDescr" + i.ToString());
						if (edt != null)
							edt.Data = attr.Comments;
					}
				}
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public virtual void OnExitView(IAlfaView aView, bool bRes)
		{
			// A cancelled view is left without saving.
			if(!bRes)
				return;		

			try
			{
				if(adifScheme == null)
					return;

				ADIF_ExportEntryArray entries = adifScheme.GetAllEntries();

				if (entries.Count == 0)
					return;

				// Gets one new attribute per non-blank name; a blank name drops that column, and
				// its description is then ignored.
				ADIF_AttributeArray attrArr = new ADIF_AttributeArray();

				for (int i=1; i<=7; i++)
				{
					IAlfaControl edt = aView.FindControl("edtName"+i.ToString());
					if (edt != null)
					{
						string name = edt.Data.Trim();
						if (!string.IsNullOrEmpty(name))
						{
							ADIF_Attribute attr = new ADIF_Attribute();
							attrArr.Add(attr);
							attr.GenerateDoc = true;
							attr.Column =  "APP_" + i.ToString();
							attr.Caption = name;
							
							edt = aView.FindControl("edtDescr" + i.ToString());
							if (edt != null)
								attr.Comments = edt.Data;
						}
					}
				}

				if(attrArr.Count > 0)
				{
					// The entry's current first attribute is kept in front and everything after it
					// is replaced, so the entry becomes that attribute plus the filled columns in
					// number order. E.g. names in fields 2 and 5 give [first, APP_2, APP_5]. If
					// every name is blank nothing is written and the stored columns stay as they
					// were.
					attrArr.Insert(0, entries[0].Attributes[0]);
					entries[0].Attributes.Set(attrArr);

					adifScheme.Changed = true;
					ADIF_SchemeManager.SaveIntoDatabase(Cntx.ModelSource, adifScheme, true);
				}
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
		#endregion
	}

	//-------------------------------------------------------------------------------------
	// EditorHandler for ADIF_EXPORT_LC_EDITOR
	//-------------------------------------------------------------------------------------
	[AlfaClass("EditorHandler")]
	public class ADIF_EXPORT_LC_EditorHandler:AlfaExecutable
	{
		/// <summary>
		/// Shared between enter and exit as in the APP handler; here ten COMP columns are handled,
		/// each also carrying query text in Range.
		/// </summary>
		protected ADIF_ExportScheme adifScheme;

		public ADIF_EXPORT_LC_EditorHandler()
		{
		}

		#region Event Handlers
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
				adifScheme = ADIF_SchemeManager.ReadScheme(Cntx, (AlfaReference)aView.BaseReference) as ADIF_ExportScheme;
				if(adifScheme == null)
					return;

				ADIF_ExportEntryArray entries = adifScheme.GetAllEntries();

				if (entries.Count == 0)
					return;

				// COMP_1 to COMP_10 fill edtNameN, edtDescrN and edtQueryN; Range is shown as
				// stored, without parsing.
				for (int i = 1; i <= 10; i++)
				{
					ADIF_Attribute attr = entries[0].Attributes.FindByColumn("COMP_" + i.ToString());
					if (attr != null)
					{
						IAlfaControl edt = aView.FindControl("edtName" + i.ToString());
						if (edt != null)
							edt.Data = attr.Caption;

						edt = aView.FindControl("edtDescr" + i.ToString());
						if (edt != null)
							edt.Data = attr.Comments;

						edt = aView.FindControl("edtQuery" + i.ToString());
						if (edt != null)
							edt.Data = attr.Range;
					}
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public virtual void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes)
				return;

			try
			{
				if (adifScheme == null)
					return;

				ADIF_ExportEntryArray entries = adifScheme.GetAllEntries();

				if (entries.Count == 0)
					return;

				ADIF_AttributeArray attrArr = new ADIF_AttributeArray();

				// Same rebuild as the APP handler, with the query field saved verbatim as Range; a
				// blank name again discards its description and query.
				for (int i = 1; i <= 10; i++)
				{
					IAlfaControl edt = aView.FindControl("edtName" + i.ToString());
					if (edt != null)
					{
						string name = edt.Data.Trim();
						if (!string.IsNullOrEmpty(name))
						{
							ADIF_Attribute attr = new ADIF_Attribute();
							attrArr.Add(attr);
							attr.GenerateDoc = true;
							attr.Column = "COMP_" + i.ToString();
							attr.Caption = name;

							edt = aView.FindControl("edtDescr" + i.ToString());
							if (edt != null)
								attr.Comments = edt.Data;

							edt = aView.FindControl("edtQuery" + i.ToString());
							if (edt != null)
								attr.Range = edt.Data;
						}
					}
				}

				if (attrArr.Count > 0)
				{
					// The first existing attribute stays in front; with no names filled, nothing
					// is saved.
					attrArr.Insert(0, entries[0].Attributes[0]);
					entries[0].Attributes.Set(attrArr);

					adifScheme.Changed = true;
					ADIF_SchemeManager.SaveIntoDatabase(Cntx.ModelSource, adifScheme, true);
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
		#endregion
	}

	//-------------------------------------------------------------------------------------
	// EditorHandler for ADIF_EXPORT_LC_REP_EDITOR (export scheme with 10 columns including report parameters)
	//-------------------------------------------------------------------------------------
	[AlfaClass("EditorHandler")]
	public class ADIF_EXPORT_LC_REP_EditorHandler:AlfaExecutable
	{
		protected ADIF_ExportScheme adifScheme;
    /// <summary>
    /// Maps an edtQueryN control name to the report reference parsed from its stored Range, so
    /// OnGetReports can preselect it once the list is filled.
    /// </summary>
    private Dictionary<string, string> initValByControl = new Dictionary<string, string>();

    public ADIF_EXPORT_LC_REP_EditorHandler()
		{
		}

		#region Event Handlers

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
				adifScheme = ADIF_SchemeManager.ReadScheme(Cntx, (AlfaReference)aView.BaseReference) as ADIF_ExportScheme;
				if(adifScheme == null)
					return;

				ADIF_ExportEntryArray entries = adifScheme.GetAllEntries();

				if (entries.Count == 0)
					return;

				for (int i = 1; i <= 10; i++)
				{
					ADIF_Attribute attr = entries[0].Attributes.FindByColumn("COMP_" + i.ToString());
					if (attr != null)
					{
						IAlfaControl edt = aView.FindControl("edtName" + i.ToString());
						if (edt != null)
							edt.Data = attr.Caption;

						edt = aView.FindControl("edtDescr" + i.ToString());
						if (edt != null)
							edt.Data = attr.Comments;

						edt = aView.FindControl("edtQuery" + i.ToString());
						if (edt != null)
						{
              // The attribute is left on the query control's Tag so OnGetReportParams can find the
              // stored parameter values through the control name.
              edt.Tag = attr;
              // Only a Range that splits on ':' into exactly two parts with ADIF_REPORT first
              // counts as a report; e.g. "ADIF_REPORT:R1" records R1 for this control, while an
              // empty or other Range records nothing.
              AlfaStrArray parts = new AlfaStrArray(attr.Range, ':');
              if (parts.Count == 2 && parts[0] == "ADIF_REPORT")
              {
                initValByControl.Add(edt.Name, parts[1]);
              }
            }
					}
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetReports(IAlfaView aView, AlfaControl alfaControl)
    {
      try
      {
        // Reports are limited to the categories returned for the unspecified use case and scope,
        // and that list is written into the IN clause as native SQL text.
        AlfaStrArray useCategories = MMUseCaseManager.GetCategories(Cntx.ModelSource, MMUseCaseManager.UseCases.Unspecified, MMUseCaseManager.Scopes.Unspecified);

        string sql =
              @"SELECT REFSTR, NAME
									FROM ALFA_REPORT
									WHERE (CATEGORY IN " + useCategories.ToString_NativeSql() + @")
									ORDER BY NAME";

        AlfaDataSet dataSet = Cntx.ModelSource.GetDataSetSql(sql);

        dataSet.Info = new AlfaDataSetInfo();
        dataSet.Info.CreateColInfo(Tr.Translate("Name"), dataSet.GetColIndex("NAME"));
        // Only the name column gets column info and REFSTR is removed from the dataset; an empty
        // row is then appended as an extra choice.
        dataSet.RemoveColumn("REFSTR");
        dataSet.AddEmptyRow();
        alfaControl.DataSet = dataSet;
        
        // select item if there is a query attribute
        string value = "";
        // Depends on OnEnterView having run first; a control with no remembered report gets no
        // preselection.
        if (initValByControl.TryGetValue(alfaControl.Name, out value))
          alfaControl.DataSet.Select(value, true);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetReportParams(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Cleared first, so that with no report found or no stored attribute for the column the
        // grid comes back empty.
        anObject.DataSet = null;

        // the edtParams is linked to the edtQuery
        string associatedControlName = anObject.Name.Replace("edtParams", "edtQuery");
        AlfaControl associatedControl =
                           anObject.View.FindControlByName(associatedControlName);
        if(associatedControl != null)
        {
          // the attribute of the column that stores the report parameters
          ADIF_Attribute queryAttr = associatedControl.Tag as ADIF_Attribute;

          // report name also stored in associated column
          string reportRef = associatedControl.DataSet.GetSelectedValue(0);
          AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(reportRef);
          if ((report != null) && (queryAttr != null))
          {
            // get the parameters of query
            AlfaStrArray paramNames = report.GetQueryParamerterNames(Cntx.ModelSource);

            // create and populate dataset
            AlfaDataSet ds = Cntx.CreateDataSet("Name,Value", "Name");
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(Tr.Translate("Parameter Name"), 0);
            ds.Info.CreateColInfo(Tr.Translate("Parameter Value"), 1);

            for (int i = 0; i < paramNames.Count; i++)
            {
              string key = paramNames[i];
              // Only the display text loses the prefix, and Replace removes every ':' or '@' in
              // the name, e.g. ":FROM_DATE" shows as FROM_DATE; the cell value keeps the full
              // name.
              if (key.StartsWith(":"))
                key = key.Replace(":", "");
              else if (key.StartsWith("@"))
                key = key.Replace("@", "");

              AlfaDataSetRow newRow = ds.AddEmptyRow();
              newRow.Values[0].Set(paramNames[i]).TranslatedDatum = key;

              // fill value if available
              ADIF_XmlAttribute attr = queryAttr.XmlAttributes[paramNames[i]];
              if (attr != null)
                newRow.Values[1].Set(attr.Value);

                // Outside the if above, so cell info for the value column is created for every
                // row.
                newRow.CreateCellInfo(1, false);
            }
            anObject.DataSet = ds;
					}
        }
      }
      catch (Exception e)
      {
        // Errors go to the presentation object's own error state, since no view is passed in.
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public virtual void OnExitView(IAlfaView aView, bool bRes)
    {
      if(!bRes)
        return;

      try
      {
        if (adifScheme == null)
          return;

        ADIF_ExportEntryArray entries = adifScheme.GetAllEntries();

        if (entries.Count == 0)
          return;

        // the new maximal attributes array
        ADIF_AttributeArray attrArr = new ADIF_AttributeArray();

        for (int i = 1; i <= 10; i++)
        {
          // process name edit for Attribute column Cn
          IAlfaControl edt = aView.FindControl("edtName" + i.ToString());
          if (edt != null)
          {
            string name = edt.Data.Trim();
            if (!string.IsNullOrEmpty(name))
            {
              // Create ADIF_ExportScheme Attribute for each Cn-Name if non-empty
              ADIF_Attribute attr = new ADIF_Attribute();
              attrArr.Add(attr);
              attr.GenerateDoc = true;
              attr.Column = "COMP_" + i.ToString();
              attr.Caption = name;

              // get Description for Attribute only if non-empty name
              edt = aView.FindControl("edtDescr" + i.ToString());
              if (edt != null)
                attr.Comments = edt.Data;

              // get Query data for Attribute only if non-empty name
              edt = aView.FindControl("edtQuery" + i.ToString());
              if (edt != null)
              {
                string selReportRef = edt.DataSet.GetSelectedValue(0);
                // reference may be missing if no report has been selected yet
                if (!string.IsNullOrWhiteSpace(selReportRef))
                {
                  // the report reference is served as attribute range
                  attr.Range = "ADIF_REPORT:" + selReportRef;
                }
                else
                  // no report selected, but the range must not be null to save report params
                  attr.Range = "";
              }

              // now save report parameters which are saved in edtParamsCn for attribute Cn
              // only if we have a query
              if (attr.Range != null)
              {
                // When edtQueryN exists, Range was just set, so parameters are gathered even
                // without a chosen report; the grid is reached through the control's presentation
                // object.
                edt = aView.FindControl("edtParams" + i.ToString());
                if (edt != null)
                {
                  AlfaDataSet ds = ((edt as AlfaControl).PresentationObject as AlfaPresentationDataSet).DataSet;
                  if (ds != null)
                  {
                    // Each grid row becomes an XML attribute of the column; a row with a blank
                    // name or blank value is skipped, so clearing a value leaves that parameter
                    // out of the saved scheme.
                    for (int rowNum=0; rowNum < ds.Count; rowNum++)
                    {
                      ADIF_XmlAttribute paramAttr = new ADIF_XmlAttribute()
                      { 
                        Name = ds.GetString(rowNum, "Name", false),
                        Value = ds.GetString(rowNum, "Value")
                      };
                      if(!string.IsNullOrWhiteSpace(paramAttr.Name) &&
                         !string.IsNullOrWhiteSpace(paramAttr.Value))
                        attr.XmlAttributes.Add(paramAttr);
                    }
                  }
                }
              }
            }
          }
        }

        if (attrArr.Count > 0)
        {
          // As in the other handlers, the first existing attribute is kept in front, the rest is
          // replaced, and nothing is saved when every name is blank.
          attrArr.Insert(0, entries[0].Attributes[0]);
          entries[0].Attributes.Set(attrArr);

          adifScheme.Changed = true;
          ADIF_SchemeManager.SaveIntoDatabase(Cntx.ModelSource, adifScheme, true);
        }
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion
  }
}
