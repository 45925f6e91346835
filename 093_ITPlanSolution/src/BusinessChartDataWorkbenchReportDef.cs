/*
 * Picks and serves per-value colors for a business chart whose data comes from a data workbench.
 * Check clears the color source and derives it again by walking the series columns and then the X
 * columns. It stops at the first column whose property is a colored enumeration, a Status with
 * non-default release-status colors, or an ObjectState with non-default state colors.
 * GetEnumBasedColor later turns a cell value into an HTML color string from the chosen source.
 * Release-status definitions, state names and state colors are fetched lazily through the
 * workbench model source and kept in fields, so the workbench must be set before Check or any
 * color lookup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using System.Collections.Concurrent;
using AlfaCore;
using QuanoLix;
using MibeNor;
using System.Security.Principal;
using System.Net.Mail;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Http;

namespace ITPlanSolution
{
	/// <summary>
	/// A chart definition that adds value-based coloring to the base chart report, using the
	/// workbench's class and model source for all lookups.
	/// </summary>
	public class BusinessChartDataWorkbenchReportDef : BusinessChartReportDef
	{
		/// <summary>
		/// The enumeration whose item colors drive coloring; when set, GetEnumBasedColor uses it
		/// ahead of both flags.
		/// </summary>
		protected AlfaEnum enumBasedColor;
		/// <summary>
		/// Set by the Status check when the workbench class, or one of its stereotypes, has
		/// release-status colors beyond the defaults.
		/// </summary>
		protected bool bStatusBasedColor;
		protected bool bObjectStateBasedColor;
		/// <summary>
		/// Created and initialised on the first status lookup, then reused for the life of this
		/// object.
		/// </summary>
		private AlfaReleaseStatusManager mngr;
		/// <summary>
		/// Loaded once on the first state-color lookup and kept afterwards.
		/// </summary>
		private AlfaStrArray stateNames;
		protected PrideRen.DataWorkbench.AlfaDataWorkbench _dw;
		protected String xColsConcatenate = "";
		/// <summary>
		/// Maps a raw object-state name to its Color, so each state is asked of the state manager
		/// only once.
		/// </summary>
		protected System.Collections.Hashtable stateColorsHash = new System.Collections.Hashtable();
		/// <summary>
		/// Maps a class name, or a "Class:Stereotype" key, to its release-status definition. An
		/// empty definition stored under a class name marks a class already found to have none.
		/// </summary>
		protected System.Collections.Hashtable statusDefHash = new System.Collections.Hashtable();

		public BusinessChartDataWorkbenchReportDef() : base()
		{
		}

		public BusinessChartDataWorkbenchReportDef(PrideRen.DataWorkbench.AlfaDataWorkbench dw) : base()
		{
			_dw = dw;
		}

		public PrideRen.DataWorkbench.AlfaDataWorkbench DataWorkbench
		{
			get
			{
				return _dw;
			}
			set
			{
				_dw = value;
			}
		}

		private Color GetStateColor(string objectState)
		{
			try
			{
				// Try to find objectState in available states
				if (stateNames == null)
				{
					// Filled only when null, so later calls reuse the names loaded here.
					stateNames = ObjectStateManager.GetStateNames(_dw.MS.Context);
				}
				string state = objectState;
				// A caller may pass either the raw or the translated state name; a match on either
				// maps it back to the raw name used as the cache key. If several names match, the
				// last one wins.
				for (int i = 0; i < stateNames.Count; i++)
				{
					if (stateNames[i] == objectState || Tr.TranslateMM(stateNames[i]) == objectState)
					{
						state = stateNames[i];
					}
				}

				// A missing key reads as null, which triggers the one-time fetch for that state.
				if (stateColorsHash[state] == null)
				{
					Color c = ObjectStateManager.GetStateColor(_dw.MS.Context, state);
					stateColorsHash[state] = c;
				}
				return (Color)stateColorsHash[state];

			}
			catch (Exception ex)
			{
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
				// Any failure, including an unset workbench, gives Color.Empty, which callers
				// treat as no color.
				return Color.Empty;
			}
		}

		// Tuple, Background-Color, Foreground-Color, Border-Color
		private Tuple<Color, Color, Color> GetStatusColor(string status, string className)
		{
			try
			{
				// Load from server or cache manager model, status names and colors
				if (mngr == null)
				{
					mngr = new AlfaReleaseStatusManager();
					mngr.Init(_dw.MS);
				}

				// Try to find type status def in cache
				AlfaReleaseStatusDef typeDef = null;
				// On the first request for a class the definition is fetched. When there is none,
				// an empty definition is cached so the server is not asked again, and empty colors
				// are returned.
				if (statusDefHash[className] == null)
				{
					typeDef = mngr.GetReleaseStatusDef(className);
					if (typeDef == null)
					{
						statusDefHash[className] = new AlfaReleaseStatusDef();
						return new Tuple<Color, Color, Color>(Color.Empty, Color.Empty, Color.Empty);
					}
					statusDefHash[className] = typeDef;
				}
				typeDef = (AlfaReleaseStatusDef)statusDefHash[className];

				// Search status colors in type def
				if (typeDef != null)
				{
					// A null Statuses list counts as zero entries. The first status whose raw or
					// translated name equals the value supplies background, foreground and border
					// colors.
					for (int i = 0; i < (typeDef.Statuses?.Count ?? 0); i++)
					{
						AlfaReleaseStatus aStatus = (AlfaReleaseStatus)typeDef.Statuses[i];
						if (aStatus != null)
						{
							if (aStatus.Name == status || Tr.TranslateMM(aStatus.Name) == status)
							{
								return new Tuple<Color, Color, Color>(aStatus.BgColor, aStatus.FgColor, aStatus.BorderColor);
							}

						}
					}
				}
			}
			catch (Exception ex)
			{			
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
			}
			// Reached when nothing matched or the lookup threw; all three colors are empty.
			return new Tuple<Color, Color, Color>(Color.Empty, Color.Empty, Color.Empty);
		}

		private bool HasStatusColor(string className)
		{
			bool bHasColor = false;
			try
			{
				// Load from server or cache manager model, status names and colors
				if (mngr == null)
				{
					mngr = new AlfaReleaseStatusManager();
					mngr.Init(_dw.MS);
				}

				// Try to find type status def in cache
				AlfaReleaseStatusDef typeDef = null;
				// When the class has no definition the method returns false before any stereotype
				// is examined.
				if (statusDefHash[className] == null)
				{
					typeDef = mngr.GetReleaseStatusDef(className);
					if (typeDef == null)
					{
						statusDefHash[className] = new AlfaReleaseStatusDef();
						return false;
					}
					statusDefHash[className] = typeDef;
				}

					AlfaClass c = _dw.MS.FindClassByName(className);
					// Stereotype definitions are examined on every lookup of a class, using the
					// cached definitions where available.
					if (c != null && c.HasStereotypes)
					{
						// for each styreotype we need to get the typeDef
						for (int i = 0; i < c.Stereotypes.Count; i++)
						{
							// Stereotype-specific definitions are keyed as class name, colon,
							// stereotype name; for example class "Server" with stereotype
							// "Virtual" gives "Server:Virtual".
							string classNameWithStereotype = c.Name + ":" + c.Stereotypes[i].Name;
							AlfaReleaseStatusDef typeDefStereo = null;
							if (statusDefHash[classNameWithStereotype] == null)
							{
								typeDefStereo = mngr.GetReleaseStatusDef(classNameWithStereotype);
								if (typeDefStereo == null)
								{
									statusDefHash[classNameWithStereotype] = new AlfaReleaseStatusDef();
								}
								statusDefHash[classNameWithStereotype] = typeDefStereo;
							}

							typeDefStereo = (AlfaReleaseStatusDef)statusDefHash[classNameWithStereotype];
							// One stereotype with non-default colors is enough to report true; the
							// loop still runs over the rest.
							if (typeDefStereo != null && typeDefStereo.StatusSet != null && !typeDefStereo.Statuses.OnlyDefaultColorsDefined())
							{
								bHasColor = true;
							}
						}
					}

				typeDef = (AlfaReleaseStatusDef)statusDefHash[className];

				// Search status colors in type def
				if (typeDef != null)
				{
					// The class definition itself also counts; a definition with a null StatusSet
					// contributes nothing.
					if (typeDef.StatusSet != null && !typeDef.Statuses.OnlyDefaultColorsDefined())
					{
						bHasColor = true;
					}
				}
			}
			catch (Exception ex)
			{
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
			}
			return bHasColor;
		}

		private bool HasObjectStateColor()
		{
			try
			{
				// State colors count only when something other than the defaults is defined; a
				// failure also reports false.
				if (ObjectStateManager.OnlyDefaultColorsDefined(_dw.MS.Context))
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			catch (Exception ex)
			{
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
			}
			return false;
		}

        public string GetEnumBasedColor(string value)
        {
			// Null or empty values get no color.
			if (String.IsNullOrEmpty(value))
			{
				return "";
			}

			if (enumBasedColor != null)
            {
                // Padding the value and each candidate with spaces makes the match whole-word
                // within the value. For example " High Risk " contains " High ", but " Highest "
                // does not.
                string sAux = " " + value + " ";
                Color color = new Color();
                for (int i = 0; i < (enumBasedColor.Items?.Count ?? 0); i++)
                {
                    AlfaEnumItem ei = (AlfaEnumItem)enumBasedColor.Items[i];
                    // The character color is preferred; the background color is used only when the
                    // item has no character color.
                    color = _dw.MS.EnumManager.GetCharColor(ei);
                    if (color == Color.Empty)
                    {
                        color = _dw.MS.EnumManager.GetBackgroundColor(ei);
                    }
                    if (color != Color.Empty && color != System.Drawing.Color.Empty)
                    {
                        String s1, s2, s3, s4;
                        s1 = ei.NativeValue;
                        s2 = Tr.TranslateMM(ei.NativeValue);
                        s3 = ei.Caption;
                        s4 = Tr.TranslateMM(ei.Caption);
                        // An item matches on its native value, its translated native value, its
                        // caption or its translated caption. Empty captions are skipped so that
                        // they cannot match the padding alone.
                        if (sAux.Contains(" " + s1 + " ", StringComparison.InvariantCultureIgnoreCase) ||
                            (!String.IsNullOrEmpty(s3) && sAux.Contains(" " + s3 + " ", StringComparison.InvariantCultureIgnoreCase)) ||
                            sAux.Contains(" " + s2 + " ", StringComparison.InvariantCultureIgnoreCase) ||
                            (!String.IsNullOrEmpty(s4) && sAux.Contains(" " + s4 + " ", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // The first matching colored item in enumeration order decides; the
                            // color is returned in HTML form through ColorTranslator.
                            return System.Drawing.ColorTranslator.ToHtml(color);
                        }
                    }
                }
                return "";
            }

            if (bStatusBasedColor)
            {
                try
                {
                    // Only the background color of the matched release status is used, looked up
                    // for the workbench class.
                    Color color = GetStatusColor(value, _dw.GetClass().Name).Item1;
                    if (color != Color.Empty && (" " + value + " ").Contains(" " + value + " "))
                    {
                        return System.Drawing.ColorTranslator.ToHtml(color);
                    } 
                }
                catch (Exception ex)
                {
                }
                return "";
            }

            if (bObjectStateBasedColor)
            {
                try
                {
                    Color color = GetStateColor(value);
                    if (color != Color.Empty && (" " + value + " ").Contains(" " + value + " "))
                    {
                        return System.Drawing.ColorTranslator.ToHtml(color);
                    }
                }
                catch (Exception ex)
                {
                }
                return "";
            }

			// No color source was chosen by Check, so every value is uncolored.
			return "";
        }

        public override void Check(AlfaCore.IAlfaContext aCntx)
        {
            // The base checks run first; the color source is then derived again from the current
            // column settings.
            base.Check(aCntx);
            SetEnumBasedColor(aCntx.ModelSource);
        }

		/// <summary>
		/// Returns true only when this property made one of the three color sources active. Only
		/// one branch runs for a given property, so at most one source is set here.
		/// </summary>
		protected bool SetEnumBasedColor(AlfaModelSource ms, AlfaProperty aProp)
		{
			if (aProp == null)
			{
				return false;
			}

			if (aProp.Type == AlfaValueType.Enum)
			{
				// An enum property with enum info qualifies as soon as any of its items has a
				// character or background color.
				if (!String.IsNullOrEmpty(aProp.EnumInfo))
				{
					AlfaEnum aEnum = ms.EnumManager.FindEnum(aProp.EnumInfo);
					if (aEnum != null)
					{
						for (int i = 0; i < (aEnum.Items?.Count ?? 0); i++)
						{
							if (ms.EnumManager.GetCharColor(aEnum.Items[i]) != Color.Empty || ms.EnumManager.GetBackgroundColor(aEnum.Items[i]) != System.Drawing.Color.Empty)
							{
								enumBasedColor = aEnum;
								return true;
							}
						}
					}
				}
				else if (aProp.Name == "Status")
				{
					// Find referenced release status
					bStatusBasedColor = HasStatusColor(this.DataWorkbench.GetClass().Name);
					// The flag is assigned even when false, which leaves any earlier false value
					// unchanged in effect.
					if (bStatusBasedColor)
					{
						return true;
					}
				}
				else if (aProp.Name == "ObjectState")
				{
					bObjectStateBasedColor = HasObjectStateColor();
					if (bObjectStateBasedColor)
					{
						return true;
					}
				}
			}
			return false;
		}

        protected void SetEnumBasedColor(AlfaModelSource ms, AlfaQueryProperty prop)
        {
            if (prop == null)
            {
                return;
            }

            PrideRen.DataWorkbench.AlfaDataWorkbench dw = _dw;
            // A plain property is resolved through its class in the model source; when it sets a
            // color source, the generic-attribute path is skipped.
            if (prop.Type == "Property")
            {
                AlfaClass c = ms.FindClassByName(prop.ClassName);
                if (c != null)
                {
                    AlfaProperty aProp = c.GetProperty(prop.Name);
                    if (SetEnumBasedColor(ms, aProp))
                    {
                        return;
                    }
                }
            }

            if (prop.Type == "GenericAttribute")
            {
                // The property is treated as a workbench config property to reach its generic
                // attribute name. Both parts of the returned pair must be present before the
                // attribute is used.
                Tuple<AlfaCore.DataWorkbench.GenericAttributeDataWorkbench, List<string>> dwGATuple = dw.GetFirstGenericAttributeFromAvailable(((AlfaDataWorkbencConfigProperty)prop).GenericAttributeName);
                if (dwGATuple.Item1 != null && dwGATuple.Item2 != null)
                {
                    AlfaCore.DataWorkbench.GenericAttributeDataWorkbench ga = dwGATuple.Item1;
                    if (ga.Type == AttributeType.StringEnum)
                    {
                        // The enumeration name is the text after the first colon of the raw type;
                        // for example a raw type of "X:Priority" gives "Priority". Without a colon
                        // nothing is set.
                        string[] parts = ga.RawType.Split(':');
                        if (parts.Length > 1)
                        {
                            AlfaEnum aEnum = ms.EnumManager.FindEnum(parts[1]);
                            if (aEnum != null)
                            {
                                for (int i = 0; i < (aEnum.Items?.Count ?? 0); i++)
                                {
                                    if (ms.EnumManager.GetCharColor(aEnum.Items[i]) != Color.Empty || ms.EnumManager.GetBackgroundColor(aEnum.Items[i]) != System.Drawing.Color.Empty)
                                    {
                                        enumBasedColor = aEnum;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears all three sources, then tries series columns before X columns and returns at the
        /// first column that sets one, so at most one source is active afterwards.
        /// </summary>
        protected void SetEnumBasedColor(AlfaModelSource ms)
        {
			// The enumeration and the status and object-state flags are cleared here and set
			// again by the property checks.
			enumBasedColor = null;
			bStatusBasedColor = false;
			bObjectStateBasedColor = false;
			if (_dw == null)
			{
				return;
			}

			try
			{
				PrideRen.DataWorkbench.AlfaDataWorkbench dw = _dw;
				AlfaClass c = dw.GetClass();
                // Column lists are stored as one '|'-separated string.
                AlfaStrArray colsArray = new AlfaStrArray(serieCols, '|');
				for (int j = 0; j < colsArray.Count; j++)
				{
					// The data-quality severity column has no query property of its own and is
					// checked through the class property DataQualityMaxSeverity instead.
					if (colsArray[j] == PrideRen.DataWorkbench.AlfaDataWorkbench.DQ_DataQualitySeverity_ColName)
					{
						AlfaProperty prop = c.GetProperty("DataQualityMaxSeverity");
						if (prop != null)
						{
							SetEnumBasedColor(ms, prop);
						}
						if (enumBasedColor != null || bStatusBasedColor || bObjectStateBasedColor)
						{
							return;
						}
					}

					// Each column is resolved to its first visible workbench property before the
					// property-level checks run.
					AlfaQueryProperty dwProp = dw.GetFirstVisibleProperty(colsArray[j], null);
					if (dwProp != null)
					{
						SetEnumBasedColor(ms, dwProp);
					}
					if (enumBasedColor != null || bStatusBasedColor || bObjectStateBasedColor)
					{
						return;
					}
				}

                AlfaStrArray xColsArray = new AlfaStrArray(xCols, '|');
                for (int j = 0; j < xColsArray.Count; j++)
                {
					if (xColsArray[j] == PrideRen.DataWorkbench.AlfaDataWorkbench.DQ_DataQualitySeverity_ColName)
					{
						AlfaProperty prop = c.GetProperty("DataQualityMaxSeverity");
						if (prop != null)
						{
							SetEnumBasedColor(ms, prop);
						}
						if (enumBasedColor != null || bStatusBasedColor || bObjectStateBasedColor)
						{
							return;
						}
					}

					AlfaQueryProperty dwProp = dw.GetFirstVisibleProperty(xColsArray[j], null);
					if (dwProp != null)
					{
						SetEnumBasedColor(ms, dwProp);
					}
					if (enumBasedColor != null || bStatusBasedColor || bObjectStateBasedColor)
					{
						return;
					}
				}
			}
			catch (Exception ex)
			{
                // A failure partway through leaves whatever source was already set, or none.
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
			}
        }

        /// <summary>
        /// Validates how series, X and Y columns combine before the chart is built, throwing a
        /// translated solution exception for a disallowed combination.
        /// </summary>
        protected override void CheckUniformChart()
        {
            AlfaStrArray serieColsList = new AlfaStrArray(serieCols, '|');
            AlfaStrArray xColList = new AlfaStrArray(xCols, '|');
            int count = 0;
            // The counts record only whether any X or series column is set, as 0 or 1.
            if (xColList != null && xColList.Count > 0)
            {
                count = 1;
            }
            int serCount = 0;
            if (serieColsList != null && serieColsList.Count > 0)
            {
                serCount = 1;
            }

            if (serCount > 1)
            {
                if (count > 1)
                {
                    throw new AlfaSolutionException(SolTr.Translate("If multiple series columns are selected in the Series Columns(s) field, only one column can be selected in the X-Value Column(s) field."));
                }
                else if (yCol != "")
                {
                    throw new AlfaSolutionException(SolTr.Translate("If multiple series columns are selected in the Series Columns(s) field, the Y-Value Column field must be undefined."));
                }
            }

            if (count > 1)
            {
                if (serCount > 1)
                {
                    throw new AlfaSolutionException(SolTr.Translate("If multiple series columns are selected in the Series Columns(s) field, only one column can be selected in the X-Value Column(s) field."));
                }
                else if (yCol != "")
                {
                    throw new AlfaSolutionException(SolTr.Translate("If multiple X-Value columns are selected in the X-Value Columns(s) field, the Y-Value Column field may not be defined."));
                }
            }
            else if (serCount == 1 && count == 1 && yCol == "")
            {
                throw new AlfaSolutionException(SolTr.Translate("Undefined column for Y-object."));
            }
        }
    }
}
