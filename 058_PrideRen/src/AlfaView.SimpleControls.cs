/*
 * Fills an AlfaControl's display state (Data, Picture, Target, Caption, DataSet, RefImage and the
 * rich-text fields) from model values and query results, for the view this partial class belongs
 * to. GetSimpleControlData is the main path: it lets an OnGetControlData handler take over, or it
 * reads the value from cntxValueHash or the view instance's property. It then branches on control
 * Type or SubType to build pickers, links, pictures or a formatted string. Link and query helpers
 * run SQL through ExecuteDataSetQuery, which binds the view reference. Shared state includes ms,
 * globals, cntxValueHash, TmpFiles, errorState and dataCulture.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using System.Text;
using System.Collections.Concurrent;
using System.Reflection;
using System.Web;
using System.Drawing;
using System.Globalization;

namespace PrideRen
{
    public partial class AlfaView : AlfaPresentationObject, IAlfaView
    {
        /// <summary>
        /// Shows a hyperlink built from the rows of aDef.Sql, run against the view reference. Each
        /// row overwrites Data (encoded and translated text), Picture (the URI) and Target, so with
        /// several rows the last row is what the control ends up showing.
        /// </summary>
        void GenerateAlfaUriLink(AlfaControl aControl, AlfaValueControlDef aDef)
        {
            AlfaClass uriClass;
            string sql, htmlText, uriText, uriTarget;
            QuanoLix.AlfaReference aRef;
            AlfaInstance instance;
            AlfaDataSet aDataSet;
            AlfaValue aLinkValue;
            string caption = "";
            // Found once before the loop; a null result just turns off the ALFA_URI instance
            // fallback further down.
            uriClass = ms.FindClassByName("ALFA_URI");
            aControl.Data = "";
            aControl.Picture = "";
            sql = aControl.ControlDef.ValueControlDefForQuery.Sql;

            // The view reference is bound into the query as its parameter, so the same SQL gives
            // different rows for different base objects.
            aRef = GetViewReference(aControl);
            aDataSet = ExecuteDataSetQuery(aDef.Sql, aRef);
            if (aDataSet == null)
                return;
            if (aDataSet != null) {
                // anImage and link are reset for each row, so a row without a LINK column starts
                // the fallback with an empty link.
                for (int i = 0; i < aDataSet.Count; i++)
                {
                    string anImage = "";

                    string link = "";
                    for (int j = 0; j < aDataSet.Columns.Count; j++)
                    {
                        // Every column adds two spaces and then its text, so the display text
                        // joins all column values of the row, including LINK. For example, columns
                        // NAME="Docs" and LINK="x" give "  Docs  x".
                        anImage = anImage + " ";
                        anImage = anImage + " " + aDataSet.GetData(i, aDataSet.Columns[j])?.ToString();
                        // Only the column named exactly "LINK" (case-sensitive) gives the target.
                        // Any other column only adds to the display text.
                        if (aDataSet.Columns[j] == "LINK")
                        {
                            AlfaValue aValLink = aDataSet.GetData(i, aDataSet.Columns[j]);
                            if (aValLink != null && aValLink.Defined())
                            {
                                link = (string)aValLink.Datum;
                                if (!string.IsNullOrEmpty(link))
                                {
                                    if (link.ToLower().StartsWith("c:") || link.ToLower().StartsWith("d:"))
                                    {
                                        link = "file:///" + link;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(link) && (!link.StartsWith("\\") && !link.ToLower().StartsWith("http:") && !link.ToLower().StartsWith("https:") && link.StartsWith("www.")))
                                        {
                                            link = "http://" + link;
                                        }
                                    }
                                }
                            }

                        }
                    }

                    // When the row has no usable absolute URI, the row's own reference is tried.
                    // If it points to an ALFA_URI instance, that instance's LINK property is
                    // normalized in the same way. The result of this fallback is not checked for
                    // well-formedness again.
                    if (string.IsNullOrEmpty(link) || !Uri.IsWellFormedUriString(link, UriKind.Absolute))
                    {
                        aRef = aDataSet[i].Reference;
                        instance = ms.GetInstance(aRef);
                        if (instance != null && uriClass != null && instance.Class.Id == uriClass.Id)
                        {
                            aLinkValue = instance.GetStrValue("LINK");
                            if (aLinkValue != null && aLinkValue.Defined())
                            {
                                link = instance.GetStrValue("LINK").Datum;
                                if (!string.IsNullOrEmpty(link))
                                {
                                    if (link.ToLower().StartsWith("c:") || link.ToLower().StartsWith("d:"))
                                        link = "file:///" + link;
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(link) && (!link.StartsWith("\\") && !link.ToLower().StartsWith("http:") && !link.ToLower().StartsWith("https:") && link.StartsWith("www.")))
                                            link = "http://" + link;
                                    }
                                }
                            }
                        }
                    }
                    // The display text is HTML-encoded before translation, so markup in column
                    // data is shown as text rather than rendered.
                    htmlText = AlfaHtmlUtility.EncodeStr(anImage);
                    uriText = link;
                    uriTarget = "_blank";
                    if (!string.IsNullOrEmpty(aControl.Caption))
                    {
                        caption = aControl.Caption;
                    }
                    // caption keeps the control's caption when one is set. It is translated on
                    // every row, but the result is only written back after the loop.
                    caption = Tr.TranslateMM(caption);
                    // Server variables are replaced in the URI after normalization, so the
                    // variables can supply any part of the link.
                    uriText = ms.Context.ModelSource.Alias.ServerOptions.ServerVars.ApplyTo(uriText); 
                    if (uriText.ToLower().StartsWith("mailto:"))
                    {
                        uriText = "mailto:" + AlfaHtmlOperation.EncodeMailAddress(uriText.Substring("mailto:".Length));
                    }
                    aControl.Data = Tr.TranslateMM(htmlText);
                    aControl.Picture = uriText;
                    aControl.Target = uriTarget;
                }
            }
            // A translated caption is stored back only when it is non-empty, so an empty caption
            // never replaces the control's existing one.
            if (!string.IsNullOrEmpty(caption)) { aControl.Caption = caption; }

        }

        /// <summary>
        /// Puts the user's personal summary into Data as JSON. When the control has no caption, it
        /// builds one from the sections that are enabled. For example, with only assignments and
        /// Teams meetings on, the caption is "Assignments / Today's MS Teams Meetings" in
        /// translated form.
        /// </summary>
        void GeneratePersonalInfoControlValue(AlfaControl aControl)
        {
            PersonalInfoControlData personalInfo;
            aControl.Data = "";
            aControl.Picture = "";
            AlfaValueControlDef aDef = aControl.ControlDef.ValueControlDef;
            SolutionHandler solutionHandler = new SolutionHandler(ms);
            // Each Show flag from the definition is passed to the handler, so disabled sections
            // are left out of the summary itself as well as out of the caption.
            personalInfo = solutionHandler.GetPersonalInfoStrings((object)this, aDef.ShowAssignments, aDef.ShowWorkflows, 
                aDef.ShowWizardValidations, aDef.ShowCollaborations, aDef.ShowTeamsMeetings);
            // If no info comes back, Data stays the empty string set above rather than a
            // serialized null.
            if (personalInfo != null)
                aControl.Data = Newtonsoft.Json.JsonConvert.SerializeObject((object)personalInfo);
            if (string.IsNullOrEmpty(aControl.Caption))
            {
                string assCaption = Tr.Translate("Assignments");
                string wfCaption = Tr.Translate("Open Workflows");
                string valCaption = Tr.Translate("Validations");
                string collabCaption = Tr.Translate("Open Collaborations");
                // When Teams collaboration is enabled in the model's Teams configuration, the
                // collaboration section is labelled as unread Teams posts instead of open
                // collaborations.
                if (AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(ModelSource).TeamsCollaborationEnabled)
                {
                    collabCaption = Tr.Translate("Unread MS Teams Posts");
                }
                string meetCaption = Tr.Translate("Today's MS Teams Meetings");
                if (aDef.ShowAssignments)
                {
                    aControl.Caption = assCaption;
                }
                // Each later section puts " / " in front only if something is already in the
                // caption, so there is never a leading separator, whichever flags are set.
                if (aDef.ShowWorkflows)
                {
                    if (!string.IsNullOrEmpty(aControl.Caption))
                        aControl.Caption += " / ";
                    aControl.Caption = aControl.Caption + wfCaption;
                }
                if (aDef.ShowWizardValidations)
                {
                    if (!string.IsNullOrEmpty(aControl.Caption))
                        aControl.Caption += " / ";
                    aControl.Caption = aControl.Caption + valCaption;
                }

                    if (aDef.ShowCollaborations)
                {
                    if (!string.IsNullOrEmpty(aControl.Caption))
                        aControl.Caption += " / ";
                    aControl.Caption = aControl.Caption + collabCaption;
                }
                if (aDef.ShowTeamsMeetings)
                {
                    if (!string.IsNullOrEmpty(aControl.Caption))
                        aControl.Caption += " / ";
                    aControl.Caption = aControl.Caption + meetCaption;
                }
            }

            return;
        }

        /// <summary>
        /// Reduces a comma-separated property list to the names that are properties of the
        /// reference's class and that are sortable, persistent and not static. For example,
        /// "NAME,FOO,CREATED", where FOO is unknown, becomes "NAME,CREATED".
        /// </summary>
        string FilterProperties(QuanoLix.AlfaReference aRef, string aProps)
		{
			AlfaClass baseClass;
			// A list with no comma is returned unchanged and unchecked, so a single property name
			// skips the class lookup.
			if (aProps.IndexOf(QuanoLix.AlfaStrUtil.C_COMMA_CHAR) == -1)
				return aProps; // common case for 1 property only
			// If the reference's class cannot be found, the result is "", which drops every
			// property.
			baseClass = ms.FindClassById(aRef.ClassId);
			if (baseClass == null)
				return "";
			var strArray = new QuanoLix.AlfaStrArray(aProps, QuanoLix.AlfaStrUtil.C_COMMA_CHAR);
			// The loop walks backwards so that RemoveAt does not shift the entries still to be
			// checked.
			for (int i = strArray.Count - 1; i >= 0; i--)
			{
				var prop = baseClass.GetProperty(strArray[i]);
                if (prop == null || !prop.IsSortable || prop.IsStatic || !prop.IsPersistent)
                {
                    strArray.RemoveAt(i);
                }
			}
			// When every name is filtered out, the result is "" rather than an empty joined string
			// from the array.
			if (strArray.Count == 0)
				return "";
			else
				return strArray.ToCommaString();
		}

		/// <summary>
		/// Shows a defined Url-typed value as a hyperlink: the name goes into Data and the target
		/// goes into Picture. Values of any other type, or undefined values, leave the control
		/// untouched.
		/// </summary>
		void DisplayDataSetValueAsUrl(AlfaControl aControl, AlfaValue aVal)
		{
			try
			{
                if (aVal == null)
                    return;
				if (!aVal.Defined() || aVal.Type != AlfaValueType.Url)
					return;
				// The display style is switched before the link is worked out. So even if a later
				// step throws, the control definition is already set to show a hyperlink.
				aControl.ControlDef.ValueControlDef.DisplayStyle = ValueDisplayStyle.HyperLink; // must do
				string oVal = aVal.ToString();
				string name = oVal;
				string link = oVal;
				if (aVal.Defined())
				{
					var uri = ((AlfaUrlValue)aVal).Datum;
					if (!string.IsNullOrEmpty(uri.Name))
					{
						name = uri.Name;
						link = uri.Link;
					}
					else
					{
						int n = oVal.LastIndexOf("||||");
						if (n != -1)
						{
							name = oVal.Substring(0, n);
							link = oVal.Substring(n + "||||".Length);
						}
					}
				}
				if (link.IndexOf("@") != -1)
				{
					string encodedTo = AlfaHtmlOperation.EncodeMailAddress(link);
					link = "MailTo:" + encodedTo;
				}
                else if (link.IndexOf("www.")==0 &&
                    !link.TrimStart().ToLower().StartsWith("http:") && !link.TrimStart().ToLower().StartsWith("https:"))
                {
					link = "http://" + link;
				}
                // Server variables are applied after the scheme has been decided, so a variable
                // used in the link cannot change which branch was taken.
                link = ms.ApplyServerVarsTo(link); 
				aControl.Data = name;
				aControl.Picture = link;
			}
			catch (Exception error)
			{
				// Any exception ends the method with Data and Picture as they were before the
				// failing step.
				string s = error.Message;
			}
		}

		/// <summary>
		/// Shows a defined Email-typed value as a hyperlink. The address itself goes into Data, and
		/// Picture holds a MailTo link with the encoded address.
		/// </summary>
		void DisplayDataSetValueAsEmail(AlfaControl aControl, AlfaValue aVal)
		{
			try
			{
                if (aVal == null)
                    return;
				if (!aVal.Defined() || aVal.Type != AlfaValueType.Email)
					return;
				aControl.ControlDef.ValueControlDef.DisplayStyle = ValueDisplayStyle.HyperLink; // must do
				string name, link;
				// A non-empty string datum replaces the ToString form for both name and link.
				// Otherwise the ToString form is used for both.
				name = link = aVal.ToString();
				if (aVal.Defined())
				{
					string datum = (string)aVal.Datum;
					if (!string.IsNullOrEmpty(datum))
					{
						name = datum;
						link = datum;
					}
				}
				// Text without "@" is kept as a plain link, without the MailTo prefix, before
				// server variables are applied.
				if (link.IndexOf("@") != -1)
				{
					string encodedTo = AlfaHtmlOperation.EncodeMailAddress(link);
					link = "MailTo:" + encodedTo;
				}

                link = ms.ApplyServerVarsTo(link);

                aControl.Data = name;
				aControl.Picture = link;
			}
			catch (Exception error)
			{
				string s = error.Message;
			}
		}
		
		/// <summary>
		/// Gives the dataset for a value control. It may translate string cells in place. Without a
		/// format string it returns the source dataset itself. Otherwise it returns a new
		/// one-column "Name" dataset with one formatted row for each source row.
		/// </summary>
		AlfaDataSet FormatDataSet(AlfaDataSet ds, AlfaValueControlDef aDef)
		{
			AlfaDataSet formattedDs = new AlfaDataSet();
			formattedDs.AddColumn("Name", AlfaValueType.String, false);
			// An empty ShowProps falls back to all source columns, so by default the format string
			// can see every column.
			AlfaStrArray shownProps = new AlfaStrArray(aDef.ShowProps.Trim(), AlfaStrUtil.C_COMMA_CHAR);
			
			
			if (shownProps.Count == 0)
			{
				shownProps.Set(ds.Columns);
			}

			// Translated text is written into the source dataset's values, and only where none is
			// set yet, so a later call does not translate them again.
			if (aDef.TranslateMM)
			{
				for (int i = 0; i < ds.Count; i++)
				{
					for (int j = 0; j < ds.Columns.Count; j++)
					{
						var aValue = ds[i][j];
						if (aValue.Defined() && aValue.Type == AlfaValueType.String && aValue.TranslatedDatum == null)
						{
							AlfaStrValue strValue = (AlfaStrValue)aValue;
							aValue.TranslatedDatum = Tr.TranslateMM(strValue.Datum);
						}
					}
				}
			}

			// Without a format string, the source dataset is returned, including any translations
			// just added, and the new dataset is discarded.
			if (string.IsNullOrEmpty(aDef.FormatString))
				return ds;
			
			string formatString = Tr.TranslateMM(aDef.FormatString);
			for (int i = 0; i < ds.Count; i++)
			{
				string image = "";
				// The else branch is only reached when the source has no columns at all, because
				// an empty ShowProps was replaced by the column list above.
				if (shownProps.Count > 0)
				{
					image = ds.GetFormatImage(i, shownProps, formatString);
				}
				else
				{
					image = ds.GetRefImage(i, " ").Image;
				}
				// Rows whose formatted text is empty are skipped. The result can therefore have
				// fewer rows than the source, and row indexes do not match.
				if (!string.IsNullOrEmpty(image))
				{

					formattedDs.AddEmptyRow();
					// The source row's reference is copied so that a selected formatted row still
					// points to the original object.
					formattedDs[formattedDs.Count - 1].Reference = ds[i].Reference;
					formattedDs.PutValue(formattedDs.Count - 1, "Name", image);
				}
			}
			
			return formattedDs;
		}

		/// <summary>
		/// Writes a defined picture value to temporary files and points the control's Picture at
		/// the path to use. Undefined or null values leave Picture as it is.
		/// </summary>
		public void PreparePicture(AlfaControl aCtrl, AlfaPicValue aVal)
		{
			string filePath;
			string tmpFilePath;
			
			try
			{
				if (aVal == null || !aVal.Defined())
					return;

				// results[0] is the path for the control and results[1] is the temporary file. An
				// empty path means nothing was produced, and then nothing is recorded.
				List<string> results = PictureFactory.WriteTmpFile(aVal);
				filePath = results[0];
				
				if (filePath != "")
				{
					tmpFilePath = results[1];
					// The temporary file is recorded in the view's TmpFiles list, next to the
					// control's use of the path.
					TmpFiles.Add(tmpFilePath);
					aCtrl.Picture = filePath;
				}
			}
			catch (Exception error)
			{
				// Failures are only written to the debug log, so the control simply shows no
				// picture.
				LogHelper.WriteDebug(LogSubjects.General, error.Message, error);
			}
		}
		
		/// <summary>
		/// Builds a one-column "Name" dataset from a global reference-image array, so every row
		/// shows an image text and carries its reference. A missing, wrongly typed or empty global
		/// leaves the control's DataSet unchanged.
		/// </summary>
		void HandleRefImageArrayFromGlobalVar(string aGlobalVar, ref AlfaControl aControl)
		{
			AlfaCore.AlfaRefImageArray refImgArray = globals[aGlobalVar] as AlfaCore.AlfaRefImageArray;
			// The "as" cast turns a global of any other type into null, which is handled the same
			// as a missing global.
			if (refImgArray == null || refImgArray.Count == 0)
				return;
			
			AlfaDataSet setIds = new AlfaDataSet("Name","");
            setIds.ModelSource = ms;
			for (int i = 0; i < refImgArray.Count; i++)
			{
				AlfaDataSetRow row = setIds.AddEmptyRow();
				row[0].Set(refImgArray[i].Image);
				row.Reference = refImgArray[i].Reference;
			}
			
			aControl.DataSet = setIds;
		}
		
		/// <summary>
		/// Loads a control's displayed value. An OnGetControlData handler with MethodInfo replaces
		/// the default loading completely. Otherwise the value comes from cntxValueHash, or from
		/// the view instance's property when the view has a reference, and is then shaped by
		/// control Type or SubType. The first branch that matches returns.
		/// </summary>
		void GetSimpleControlData(AlfaControl aControl)
		{
			AlfaReference aRef;
			AlfaProperty aProp = null;
			AlfaMethod aMethod;
			AlfaClass aClass = null;
			AlfaInstance instance;
			AlfaValue aVal = null;
			AlfaStrArray strArray;
			string propName;
            // Errors from an earlier load are cleared, so ErrorState only reflects this call.
            errorState.Clear();

            // Only property-mapped controls are reset first. Unmapped controls keep whatever data
            // they had, and later steps may add to it.
            if (aControl.ControlDef.PropertyName != "")
            {
                aControl.ClearData(); //property mapped controls should have all attributes being resettable before calling GetSimpleControlData
            }

            aMethod = aControl.ControlDef.FindMethodByType("OnGetControlData");
            if (aMethod != null)
            {
                // While event calls are blocked, the control keeps its current data and default
                // loading is skipped too.
                if (BlockEventCalls)
                    return;

                // A handler entry without MethodInfo does not return here, so loading goes on with
                // the default path below.
                if (aMethod.MethodInfo != null)
                {
                    if (!CodeExecutorDefined())
                        return;
                    object[] params_ = new object[] { this, aControl };
                    // Handler exceptions are stored in ErrorState instead of being thrown, and the
                    // follow-up steps below still run.
                    try
                    {
                        codeHandler.CodeExecutor.Execute(ms.Context,
                                                            aMethod.MethodInfo,
                                                            params_);
                    }
                    catch (Exception error)
                    {
                        ErrorState.Set(error, AppError.Error);
                    }

                    // After the handler, radio groups and combo boxes copy the text of the first
                    // selected row into Data, but only for String, Integer, KeyValue or Boolean
                    // value types. With no selection, Data is left as the handler set it.
                    if (aControl.Type == "RadioButtonGroup" || aControl.Type == "ComboBox")
                    {
                        if (aControl.DataSet != null)
                        {
                            AlfaIntArray indexes = aControl.DataSet.SelectedIndexes;
                            if (indexes.Count == 0)
                                return;
                            if(aControl.ControlDef.ValueType == AlfaValueType.String
                                || aControl.ControlDef.ValueType == AlfaValueType.Integer 
                                 || aControl.ControlDef.ValueType == AlfaValueType.KeyValue 
                                 || aControl.ControlDef.ValueType == AlfaValueType.Boolean
                                )
                                aControl.Data = aControl.DataSet[indexes[0]].ToString(false);
                        }

                    }

                    // Sliders are rescanned through their presentation object so that a caption
                    // changed by the handler is shown.
                    if (aControl.Type == "Slider" && aControl.PresentationObject != null) //for automation where caption of the slider needs to be updated
                    {
                        aControl.PresentationObject.RescanObject();
                    }
                    return;
                }
            }

            // Without a handler, the view reference decides whether the value comes from the
            // instance property. An empty reference keeps the value from cntxValueHash.
            aRef = GetViewReference(aControl);

            // now reading the value from the hash table
            aVal = (AlfaValue)cntxValueHash[aControl.Name];
            // When no value is cached under the control's name, a typed empty value is made for
            // controls that have a value type. Later branches can then test Defined() instead of
            // checking for null.
            if (aVal == null)
            {
                if(aControl.ControlDef.ValueType != AlfaValueType.Unknown)
                    aVal = AlfaValue.MakeValue(aControl.ControlDef.ValueType); /* Course grained assignment for controls that have a type, even if their val intance is not present */
            }

            // If the reference's class cannot be found, the method returns early, so a
            // property-mapped control stays in its cleared state.
            if (! aRef.IsEmpty)
            {
                aClass = ms.FindClassById(aRef.ClassId);
                if (aClass == null)
                    return;

                propName = aControl.ControlDef.PropertyName;
                if (propName != "")
                {
                    instance = ms.GetInstance(aRef);
                    if (instance != null)
                    {
                        // A dotted property path is read through ms.GetValue with aProp left null.
                        // The branches below that need the property (MaxLength, UrlEditor, rich
                        // text, translation) therefore do not apply to such paths.
                        if (propName.IndexOf(".") != -1)
                        {
                            aVal = ms.GetValue(instance, propName);
                        }
                        else
                        {
                            aProp = aClass.GetProperty(propName);
                            if (aProp != null)
                            {
                                // String properties limit the editor's input length to the
                                // property's declared size.
                                if (aProp.Type == AlfaValueType.String)
                                    aControl.MaxLength = aProp.Size;

                                aVal = ms.GetValue(instance, propName); // this will also pickup localized version of string, HasRichText too by default (no extra effort needed)

                                // For multi-language translatable properties, the translated text
                                // is added as TranslatedDatum while the native value is kept.
                                if (!AlfaValue.IsNullOrEmpty(aVal) &&
                                    (bool)aProp.IsTranslatableMM)
                                {
                                    // translated for the current language already
                                    aVal.TranslatedDatum = Tr.TranslateMM(aVal.ToString());
                                }
                            }
                        }
                    }
                }
            }

            // A UrlEditor bound to a reference property shows the referenced object's link and
            // name. A RefImage that is already set is kept as it is.
            if (aControl.Type == "UrlEditor" && aProp != null && aProp.Type == AlfaValueType.Reference)
            {
                if (!aControl.RefImage.Reference.IsEmpty)
                    return;

                if (!AlfaValue.IsNullOrEmpty(aVal))
                {
                    AlfaReference refVal = ((AlfaRefValue)aVal).Datum;
                    AlfaInstance refInstance = GetInstanceForUpdate(refVal);
                    if (refInstance == null)
                        return;
                    AlfaStrValue linkVal = refInstance.GetStrValue("LINK");
                    AlfaStrValue nameVal = refInstance.GetStrValue("NAME");
                    string imageVal = "";
                    if (!AlfaValue.IsNullOrEmpty(linkVal))
                    {
                        imageVal = linkVal.Datum;
                        if (!AlfaValue.IsNullOrEmpty(nameVal))
                            imageVal += "|" + nameVal.Datum;
                    }
                    aControl.RefImage = new AlfaCore.AlfaRefImage(refVal, imageVal);
                }

                return;
            }
            else if (aControl.Type == "EditSearch")
            {
                // EditSearch shows only the first reference of the value. A null, undefined or
                // non-reference value leaves RefImage and Data unchanged.
                if (aVal != null && aVal.Defined() && aVal.IsRefValue())
                {
                    AlfaCore.AlfaRefArray refArray = aVal.GetReferences();
                    if (refArray.Count > 0)
                    {
                        aControl.RefImage = ms.GetRefImage(refArray[0]);
                        // A reference whose image text is empty is shown as "...", so a set
                        // reference never looks empty.
                        if (!aControl.RefImage.Reference.IsEmpty && aControl.RefImage.Image == "")
                            aControl.RefImage.Image = "...";
                        aControl.Data = aControl.RefImage.Image;
                    }
                }

                return;
            }
            else if (aControl.Type == "RoleEditSearch")
            {
                // RoleEditSearch only searches when nothing is loaded yet. Any existing reference,
                // responsible or Data stops a new role query.
                if (AlfaReference.IsNullOrEmpty(aControl.RefImage.Reference) &&
                    AlfaReference.IsNullOrEmpty(aControl.ResponsibleImage.Reference) &&
                    string.IsNullOrEmpty(aControl.Data))
                {
                    // The base reference and the role type name are put into the SQL text with
                    // single quotes doubled. A null role type matches only the empty name.
                    string aqlSql = " SELECT R.RESPONSIBLE, R.REFSTR FROM ROLE R, ROLETYPE T WHERE R.OBJECT = '" 
                        + this.BaseReference.ToString().Replace("'", "''") + "' AND R.ROLETYPE = T.REFSTR AND T.NAME = '" + (aControl.ControlDef.RoleType ?? "").Replace("'", "''") + "' " ;
                    // When the value holds references, only roles whose responsible is one of them
                    // are considered.
                    if (aVal != null && aVal.Defined() && aVal.IsRefValue())
                    {
                        AlfaCore.AlfaRefArray refArray = aVal.GetReferences();
                        if(refArray.Count > 0)
                            aqlSql += " AND R.RESPONSIBLE IN (" + refArray.ToSqlString() + ")";
                    }

                    // Rows are sorted by descending ALFA_INSTID, and only row 0 is used, so the
                    // role with the highest instance id wins.
                    aqlSql += " ORDER BY R.ALFA_INSTID DESC ";
                    AlfaDataSet dataset = ModelSource.GetDataSetSql(aqlSql);
                    if (dataset.Count > 0)
                    {
                        QuanoLix.AlfaReference resource = dataset.GetReference(0, "REFSTR");
                        QuanoLix.AlfaReference person = dataset.GetReference(0, "RESPONSIBLE");
                        AlfaCore.AlfaRefImage refImaged = ms.GetRefImage(resource);
                        aControl.RefImage = refImaged;
                        if (!aControl.RefImage.Reference.IsEmpty && aControl.RefImage.Image == "")
                            aControl.RefImage.Image = "...";
                        AlfaCore.AlfaRefImage persoImage = ms.GetRefImage(person);
                        aControl.ResponsibleImage = persoImage;
                        if (!aControl.ResponsibleImage.Reference.IsEmpty && aControl.ResponsibleImage.Image == "")
                            aControl.ResponsibleImage.Image = "...";
                        // Both Data and RefImage.Image end up as the responsible person's image
                        // text, not the role's.
                        aControl.Data = aControl.ResponsibleImage.Image;
                        aControl.RefImage.Image = aControl.Data;
                    }
                }

                return;
            }
            else if ((aControl.Type == "Picture") || (aControl.Type == "WidgetPicture"))
            {
                // Picture controls only load Picture-typed defined values. Other values leave the
                // control without a picture.
                if (aVal != null && aVal.Defined() && aVal.Type == AlfaValueType.Picture)
                {
                    PreparePicture(aControl, (AlfaCore.AlfaPicValue)aVal);
                }

                return;
            }
            else if (aControl.SubType == "Enum")
            {
                // An explicit "Enum:Name" range takes precedence over the property's enum. A bare
                // "Enum:" fails the length check and falls back to the property's enum info.
                AlfaEnum anEnum = null;
                string rangeExpr = aControl.ControlDef.Range.Trim();
                if (rangeExpr.StartsWith("Enum:", StringComparison.InvariantCultureIgnoreCase) && rangeExpr.Length > "Enum:".Length)
                {
                    rangeExpr = rangeExpr.Substring("Enum:".Length);
                    anEnum = ms.EnumManager.FindEnum(rangeExpr);
                }
                else if (aProp != null)
                {
                    anEnum = ms.EnumManager.FindEnum(aProp.EnumInfo);
                }
                if (anEnum == null) // perhaps log
                    return;
                // The picker dataset has the enum value in column 0 and the hint in the "Hint"
                // column.
                aControl.DataSet = new AlfaDataSet("Enum,Hint");
                int hintIndex = aControl.DataSet.GetColIndex(
                        "Hint");// hint column is the second column
                // When every item has a caption, the native value is stored and the translated
                // caption is shown. Otherwise the raw content strings are listed.
                if (anEnum.Items.AllCaptionsDefined())
                {
                    for (int i = 0; i < anEnum.Items.Count; i++)
                    {
                        AlfaEnumItem item = anEnum.Items[i];
                        AlfaDataSetRow row = aControl.DataSet.AddEmptyRow();
                        AlfaStrValue enumValue = new AlfaStrValue(item.NativeValue);
                        string trValue = Tr.TranslateMM(item.Caption);
                        enumValue.TranslatedDatum = trValue;
                        row[0].Set(enumValue);
                        AlfaStrValue hint = GetEnumHint(item);
                        row[hintIndex].Set(hint);
                    }
                }
                else
                {
                    strArray = anEnum.Content;
                    for (int i = 0; i < strArray.Count; i++)
                    {
                        string item = strArray[i];
                        AlfaDataSetRow row = aControl.DataSet.AddEmptyRow();
                        AlfaStrValue itemValue = new AlfaStrValue(item);
                        // Content strings are only translated for multi-language translatable
                        // properties. A translation equal to the original is not stored.
                        if (!string.IsNullOrEmpty(item) && aProp != null && aProp.IsTranslatableMM == true)
                        {
                            // translated for the current language already
                            string trItem = Tr.TranslateMM(item);
                            if (!trItem.Equals(item))
                            {
                                itemValue.TranslatedDatum = trItem;
                            }
                        }
                        row[0].Set(itemValue);
                        // The hint is taken from Items at the same position as the content string,
                        // so this branch depends on Content and Items being in the same order.
                        AlfaStrValue hint = GetEnumHint(anEnum.Items[i]);
                        row[hintIndex].Set(hint);
                    }
                }
                aControl.DataSet.ClearSelect();
                // Checked list boxes can select several entries. A String value is split on
                // commas, so "A,B" selects both A and B. Text and StringArray values supply the
                // list directly.
                if (aControl.IsCheckedListBox)
                {
                    AlfaStrArray sArray = new AlfaStrArray();
                    if (aVal != null)
                    {
                        if (aVal.Type == AlfaValueType.String)
                            sArray = new AlfaStrArray(aVal.ToString(), AlfaStrUtil.C_COMMA_CHAR);
                        if (aVal.Type == AlfaValueType.Text && aVal.Defined())
                            sArray.Set(((AlfaTextValue)aVal).Datum);
                        if (aVal.Type == AlfaValueType.StringArray && aVal.Defined())
                            sArray = ((AlfaStrCValue)aVal).Datum;
                        // Each selection matches by entry value. Data is not set for checked
                        // lists, and the method returns here.
                        foreach (string item in sArray)
                            aControl.DataSet.Select(item, true);
                        return; //foreach multiple selections done
                    }
                }
                else
                {
                    // Single-choice enums select the value's text and also show it as Data. A null
                    // value selects and shows "".
                    string s = "";
                    if (aVal != null)
                        s = aVal.ToString();
                    aControl.DataSet.Select(s, true);
                    aControl.Data = s;
                }

                return;
            }
            else if (aControl.SubType == "GlobalVar")
            {
                // For GlobalVar, the range names a global string array. Each entry becomes a row,
                // and it is marked selected when it equals a String value or is contained in a
                // StringArray value.
                string globalVarName = aControl.ControlDef.Range.Trim();
                if (!string.IsNullOrEmpty(globalVarName))
                {
                    QuanoLix.AlfaStrArray dataArray = globals[globalVarName] as QuanoLix.AlfaStrArray;
                    if (dataArray == null || dataArray.Count == 0)
                        return;
                    AlfaDataSet setIds = new AlfaDataSet("Name", "");
                    setIds.ModelSource = ms;
                    for (int i = 0; i < dataArray.Count; i++)
                    {
                        AlfaDataSetRow row = setIds.AddEmptyRow();
                        row[0].Set(dataArray[i]);
                        if (aVal != null && aVal.Defined())
                        {
                            if (aVal.Type == AlfaValueType.String)
                            {
                                if (dataArray[i] == aVal.ToString())
                                    row.IsSelected = true;
                            }
                            else if (aVal.Type == AlfaValueType.StringArray)
                            {
                                if (((AlfaStrCValue)aVal).Datum.Contains(dataArray[i]))
                                    row.IsSelected = true;
                            }
                        }
                    }
                    aControl.DataSet = setIds;
                }
                return;
            }
            else if (aControl.SubType == "StringEnum")
            {
                // String, reference and SQL enum pickers are built by their own helpers, which get
                // the already loaded value and, for references, the view reference.
                CreateStringEnumDataSet(aControl, aVal);
                return;
            }
            else if (aControl.SubType == "ReferenceEnum" || aControl.SubType == "SqlEnum")
            {
                CreateRefEnumDataSet(aControl, aRef, aVal);
                return;
            }
            // The remaining controls get their text here. The translation for dataCulture is
            // preferred, and otherwise the formatted native value is used.
            if (aVal != null)
            {
                if (aProp != null)
                {
                    // Rich text is only loaded when the class treats the property as rich text and
                    // the control can show it. This part does not return, so Data is still set
                    // below.
                    if (aClass.GetEffectiveHasRichText(aProp) && aControl.ControlDef.IsRichTextCapable)
                    {
                        AlfaTextValue text = aVal as AlfaTextValue;
                        if (text != null)
                        {
                            aControl.UseRichTextData = true;
                            // The invariant culture is replaced by the default culture's base
                            // culture, so that a rich text translation can still be looked up.
                            int baseCulture = dataCulture;
                            if (dataCulture == AlfaMultiCultureManager.Invariant)
                                baseCulture = ms.MultiCultureManager.DefaultCulture.BaseCulture;
                            AlfaTrValue str = text.GetRichTrValue(baseCulture, ms.MultiCultureManager.DefaultOrConfigCultureCode);
                            // When there is no rich translation, the native rich text is shown,
                            // and the control is flagged when the data culture is not invariant
                            // and differs from the default culture's base culture.
                            if (str != null && str.Defined())
                                aControl.RichTextData = str.Datum;
                            else
                            {
                                aControl.RichTextData = text.Datum;
                                if (this.baseInstance != null && aControl.TranslatableControlProperty(ms, baseInstance.Class))
                                {
                                    if(ms.DataCulture != CultureInfo.InvariantCulture.LCID)
                                    {
                                        if(ms.MultiCultureManager.MMCultures.Find(c => c.IsDefault).BaseCulture != ms.DataCulture)
                                            aControl.IsNativeValueForUITranslatedCulture = true;
                                    }
                                }
                            }
                        }
                    }
                    // Instance translation is only used when the class enables it, the property is
                    // translatable and the data culture is not invariant. An available translation
                    // ends the method.
                    if (aClass.EnableInstanceTranslation && aProp.IsTranslatable && dataCulture != AlfaMultiCultureManager.Invariant)
                    {
                        AlfaTrValue tr = aVal.GetTranslation(dataCulture);
                        if (tr != null && tr.Defined())
                        {
                            aControl.Data = tr.Datum;
                            return;
                        }
                        // Without a translation, the native value is formatted and the control may
                        // be flagged as showing the native value, using the same culture test as
                        // the rich text branch.
                        aControl.Data = GetValueFormatedString(aProp, aVal);
                        if (this.baseInstance != null && aControl.TranslatableControlProperty(ms, baseInstance.Class))
                        {
                            if (ms.DataCulture != CultureInfo.InvariantCulture.LCID)
                            {
                                if (ms.MultiCultureManager.MMCultures.Find(c => c.IsDefault).BaseCulture != ms.DataCulture)
                                    aControl.IsNativeValueForUITranslatedCulture = true;
                            }
                        }
                    }
                    else if (aVal.Defined())
                    {
                        // Defined reference properties fill DataSet instead of Data, so reference
                        // controls show a list of referenced items.
                        if (aProp.IsReference())
                        {
                            aControl.DataSet = GetControlDataSet(aControl, aVal);
                            return;
                        }
                        aControl.Data = GetValueFormatedString(aProp, aVal);
                        return;
                    }
                }
                else if (dataCulture != AlfaMultiCultureManager.Invariant)
                {
                    // Without a property, for example a cached or dotted-path value, the
                    // translation for dataCulture is still tried before the value is formatted
                    // with a null property.
                    AlfaTrValue tr = aVal.GetTranslation(dataCulture);
                    if (tr != null && tr.Defined())
                    {
                        aControl.Data = tr.Datum;
                        return;
                    }
                    if (aVal.Defined())
                        aControl.Data = GetValueFormatedString(aProp, aVal);
                }
                else if (aVal.Defined())
                {
                    aControl.Data = GetValueFormatedString(aProp, aVal);
                }
            }
        }

        /// <summary>
        /// Gives an empty string value for blank or whitespace hints. Otherwise it gives the hint
        /// with its translation set as TranslatedDatum.
        /// </summary>
        AlfaStrValue GetEnumHint(AlfaEnumItem anItem)
        {
            AlfaStrValue hint = new AlfaStrValue();
            if (string.IsNullOrWhiteSpace(anItem.Hint))
                return hint;
            hint = new AlfaStrValue(anItem.Hint);
            string trValue = Tr.TranslateMM(anItem.Hint);
            hint.TranslatedDatum = trValue;
            return hint;
        }

        /// <summary>
        /// Runs a query with aBaseRef bound as its parameter and returns the dataset. The result is
        /// null for empty SQL or when the query fails. Native SQL that is not a SELECT throws
        /// instead.
        /// </summary>
        AlfaDataSet ExecuteDataSetQuery(string anSql, QuanoLix.AlfaReference aBaseRef)
        {
            if(string.IsNullOrEmpty(anSql))
                return null;
            AlfaDataSet dataSet = null;

            // Non-AQL text is treated as native SQL and must be a SELECT. The exception is thrown
            // before the try block, so callers receive it.
            if (!AlfaSqlParser.IsAQL(anSql))
            {
                if (!NativeSqlParser.IsSelectStatement(anSql, ms, null))
                {
                    throw new PrideRenException(Tr.Translate("Only SELECT statements in native SQL are allowed."));
                }
                System.Collections.Specialized.NameValueCollection resultParms = new System.Collections.Specialized.NameValueCollection();
                // Parameters are bound into the SQL text before it runs. resultParms receives the
                // parameter collection, but only the rewritten SQL is used here.
                anSql = AlfaSql.GetParametrizedSql(ms, anSql, new AlfaRefArray { aBaseRef }, QuanoLix.AlfaReference.Empty, resultParms);
                try
                {
                    // SQL containing the marker comment checked here is run as an AlfaNativeSql
                    // object through the context's model source, not as plain text.
                    if (anSql.Contains("/* Briritor Instructions */"))
                    {
						AlfaNativeSql nativeSql = new AlfaNativeSql();
                        nativeSql.SetText(anSql);
						dataSet = ms.Context.ModelSource.GetDataSetSql(nativeSql);
					}
					else
                        dataSet = ms.GetDataSetSql(anSql);
                    // When there are two or more columns, the first column holds each row's
                    // reference string. It is moved into the row's Reference and then removed. For
                    // example, columns REFSTR,NAME leave only NAME, with every row pointing to its
                    // object. A single-column result is returned as it is.
                    if (!AlfaDataSet.IsNullOrEmpty(dataSet) && dataSet.Columns.Count > 1)
                    {
                        for (int i = 0; i < dataSet.Count; i++)
                        {
                            dataSet[i].Reference = new AlfaReference(dataSet[i].GetString(0, true));
                        }
                        dataSet.RemoveColumn(0);
                    }
                    return dataSet;
                }
                catch (Exception e)
                {
                    // Query errors are logged at debug level and turn into a null result, which
                    // callers such as the link generator treat as "nothing to show".
                    LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
                    return null;
                }

            }
            else
            {
                try
                {                     
                    System.Collections.Specialized.NameValueCollection resultParms = new System.Collections.Specialized.NameValueCollection();
                    // AQL goes through the same parameter binding and then runs with
                    // ms.GetDataSet, without the reference-column handling used for native SQL.
                    anSql = AlfaSql.GetParametrizedSql(ms, anSql, new AlfaRefArray { aBaseRef }, QuanoLix.AlfaReference.Empty, resultParms);
                    dataSet = ms.GetDataSet(anSql);
                    return dataSet;
                }
                catch (Exception exc)
                {
                    LogHelper.WriteDebug(LogSubjects.General, exc.Message, exc);
                    return null;
                }                
            }            
        }
    }    
}
