/*
 * Builds a portfolio bubble chart for a business-graphics presentation object and prepares the
 * colour-editing table for it. OnGetData first stores the presentation object and runs Init, which
 * fills fields with the object references, display and sort columns, the state filter and the
 * chosen portfolio. CreatePortfolio then reads those fields to load the rows, pass them through
 * SolutionPortfolio and attach the resulting graphic, so Init must run before it on the same
 * instance. OnBeforeEdit later reads the attached graphic back to build an editable colour table.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class GroupObjectsPortfolioSvg : AlfaExecutable
	{
		/// <summary>
		/// References of the objects to plot. Init fills it from GetPortfolioObjects or from the
		/// view definition, then removes duplicates.
		/// </summary>
		protected AlfaRefArray semObjects;
		protected AlfaPresentationBusinessGraphics presObj;
		protected AlfaPortfolioGraphics tmpSvg;

		/// <summary>
		/// Comma-separated column lists. CreatePortfolio substitutes "Name" for either one when it
		/// is empty.
		/// </summary>
		protected string showProps = "";
		protected string sortProps = "";
		/// <summary>
		/// When not empty, only rows whose ObjectState equals this value are plotted. Init keeps it
		/// only if the context holds a value and the class has an ObjectState property.
		/// </summary>
		protected string objectState = "";

		/// <summary>
		/// Portfolio configuration record handed to SolutionPortfolio.Init. It stays Empty when no
		/// portfolio is configured for the class or none is allowed for the user.
		/// </summary>
		protected AlfaReference portfolioRef = AlfaReference.Empty;

		public GroupObjectsPortfolioSvg()
		{
		}

		protected virtual void Init(AlfaPresentationBusinessGraphics anObject)
		{
			objectState = "";
			// Subclasses may supply objects here. The view definition below is used to fetch
			// objects only when this yields none.
			semObjects = GetPortfolioObjects(anObject);
			if (anObject.ViewParameters != "")
			{
				ObjectDataSetDef def = new ObjectDataSetDef(Cntx);
				def.ReadXml(anObject.ViewParameters);
				AlfaClass cls = Cntx.ModelSource.FindClassByName(def.ClassName);
				showProps = def.GetShowColumns();
				sortProps = def.SortProps;
				objectState = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);
				if (objectState == "" || cls.GetProperty("ObjectState") == null)
				{
					objectState = "";
				}

				if (semObjects.Count == 0)
				{	// Fetch objects from Object Data Set Definition
					AlfaClassEntry classEntry = def.Entries.Find(def.ClassName);
					// Source priority: the class entry's queries first, then the data set SQL,
					// then the relation value of the base object.
					if (classEntry != null && classEntry.Queries.Count > 0)
					{
						semObjects = GetQueryObjects(classEntry, anObject);
					}
					else
					{
						AlfaDataSet ds = null;
						if (def.DataSetSql != "")
						{
							AlfaSql sql = new AlfaSql(cls.Name, def.GetDataSetColumns(), def.SortProps);
							sql.Where = AlfaSql.GetParametrizedSql(Cntx, def.DataSetSql, anObject.BaseReference, anObject.ContextReference);
							if (objectState != "")
							{
								// Prepends the state condition to the parametrized WHERE and
								// doubles single quotes. For example, state O'K becomes 'O''K'
								// inside the condition.
								sql.Where = "(AND ObjectState = '" + objectState.Replace("'", "''") + "' " + sql.Where + ")";
							}
							ds = Cntx.GetDataSet(sql);
							semObjects = ds.GetRowsReferences();
						}
						else
						{
							AlfaValue val = Cntx.ModelSource.GetValue(anObject.BaseReference, def.Relation);
							if (val == null)
							{
								// Returning here skips deduplication and the portfolio lookup, so
								// portfolioRef keeps its previous value.
								return;
							}
							semObjects = val.GetReferences();
							semObjects.RemoveIfClass(cls.Id, false);
						}
					}
				}
			}
			semObjects.RemoveDuplications();
			portfolioRef = GetPortfolioReference(anObject);
		}

		protected AlfaRefArray GetQueryObjects(AlfaClassEntry aClassEntry, AlfaPresentationObject anObject)
		{
			// Results of all non-blank queries are accumulated into this one hash array before
			// being returned.
			RefHashArray hash = new RefHashArray();
			foreach (AlfaSearchEntry queryEntry in aClassEntry.Queries)
			{
				if (!String.IsNullOrWhiteSpace(queryEntry.Query))
				{
					string sql = queryEntry.Query;
					sql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, sql, anObject.BaseReference, anObject.ContextReference, null);
					AlfaSqlQuery query = AlfaSqlParser.GetParser(sql, Cntx.ModelSource).CreateQuery(sql);
					// Restricts each query to the current user's mandates before it runs.
					query.Mandates = Cntx.UserMandateMask;
					CommonUtil.UpdateSolutionQuery(Cntx, query);

					AlfaRefArray refArray = Cntx.ModelSource.GetDataSet(query).GetRowsReferences();
					hash.Adjoin(refArray);
				}
			}
			return hash.RefArray;
		}

		protected AlfaReference GetPortfolioReference(AlfaPresentationObject anObject)
		{
			// The allowed portfolios are configured on a class. By default this is the base
			// object's class; when ViewParameters parse, the view definition's class replaces it.
			// A parse failure is swallowed and the base class is kept.
			string className = Cntx.GetClassName(anObject.BaseReference);
			try
			{
				ObjectDataSetDef def = new ObjectDataSetDef(Cntx);
				def.ReadXml(anObject.ViewParameters);
				className = def.ClassName;
			}
			catch { }
			AlfaReference resultRef = Cntx.GetRefValue(anObject.ContextReference, "ITPortfolio");
			AlfaRefArray portfRefs = new ClassConfigurationManager(Cntx).GetConfRefArray(className, "ITPortfolios");
			portfRefs = PortfolioManager.FilterPotfoliosByUserProfiles(Cntx, portfRefs);
			// With no allowed portfolio, the selection stored in the context is cleared and an
			// empty reference is returned.
			if (portfRefs.Count == 0) {
				Cntx.ClearValue(anObject.ContextReference, "ITPortfolio");
				return AlfaReference.Empty;
			}
			// Keeps the portfolio already selected in the context if it is still allowed;
			// otherwise it falls back to the first allowed one. Writing the choice back makes it
			// persist for later calls.
			if (!portfRefs.Contains(resultRef)) {
				resultRef = portfRefs[0];
			}
			Cntx.PutValue(anObject.ContextReference, "ITPortfolio", resultRef);
			return resultRef;
		}

		protected virtual AlfaRefArray GetPortfolioObjects(AlfaPresentationObject anObject)
		{
			return new AlfaRefArray();
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationBusinessGraphics anObject)
		{
			presObj = anObject;
			try
			{
				Init(anObject);
				CreatePortfolio();
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Info);
			}
			finally
			{
				// The context's Objects value is cleared after every call, whether or not building
				// succeeded.
				Cntx.ClearValue(anObject.ContextReference, "Objects");
			}
		}

		protected virtual SolutionPortfolio CreatePortfolioObject()
		{
			return new SolutionPortfolio(Cntx);
		}

		private void CreatePortfolio()
		{
			AlfaPortfolioGraphics portfSvg = new AlfaPortfolioGraphics();
			portfSvg.SelectionEnabled = true;
			portfSvg.Header = Tr.TranslateMM(presObj.Control.View.ViewDef.Caption);
			tmpSvg = portfSvg;

			SolutionPortfolio portf = null;
			try
			{
				portf = CreatePortfolioObject();
				portf.Init(portfolioRef);
				if (showProps == "")
				{   // If not defined, use object name
					showProps = "Name";
				}
				if (sortProps == "")
				{
					sortProps = "Name";
				}
				// Example: showProps "Name,Owner" and sortProps "Priority" request the columns
				// Name, Owner and Priority. ObjectState is added as well when filtering by state.
				AlfaStrArray cols = new AlfaStrArray(showProps, ',');
				AlfaStrArray sortCols = new AlfaStrArray(sortProps, ',');
				cols.Adjoin(sortCols);
				if (objectState != "")
				{
					cols.Adjoin("ObjectState");
				}
				AlfaDataSet ds = Cntx.GetDataSet(semObjects, cols.ToCommaString(), sortProps);
				// An empty result returns without setting GraphicObject. The finally block still
				// disposes the portfolio.
				if (ds.Count == 0)
				{
					return;
				}

				if (objectState != "")
				{
					// Iterates backwards so that removing a row does not shift the indices still
					// to be visited.
					for (int i = ds.Count - 1; i >= 0; i--)
					{
						if (objectState != ds.GetString(i, "ObjectState", false))
						{
							ds.Rows.RemoveAt(i);
						}
					}
				}
				if (ds.Count == 0)
				{
					return;
				}
				// The state column was fetched only for filtering and is dropped before the rows
				// become portfolio data.
				ds.RemoveColumn("ObjectState");

				AlfaDataSet portfDataSet = portf.CreatePortfolioDataSet(ds, showProps);
				portf.FillSvgPortfolio(portfSvg, portfDataSet);
				presObj.GraphicObject = portfSvg;
			}
			catch (Exception ex)
			{
				presObj.ErrorState.Set(ex, AppError.Info);
			}
			finally
			{
				if (portf != null)
				{
					portf.Dispose();
				}
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaPresentationHtml aDiagram, AlfaActionInfo anInfo)
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationBusinessGraphics anObject, AlfaActionInfo anInfo)
		{
			try
			{  // set color
				if (anInfo.Name == "EditColors")
				{ // Create dataset for editing
					// The cast throws if the graphic is not a portfolio graphic. Like the no-data
					// exception below, that ends up in ErrorState.
					AlfaPortfolioGraphics svg = (AlfaPortfolioGraphics)anObject.GraphicObject;
					if (svg == null || svg.PortfolioData == null || svg.PortfolioData.Count == 0)
					{
						throw new AlfaSolutionException(SolTr.Translate("There are no objects to edit."));
					}
					AlfaDataSet ds = Cntx.CreateDataSet();
					ds.AddColumn("Name", AlfaValueType.String, false);
					ds.AddColumn("AssignedColor", AlfaValueType.String, false);
					ds.AddColumn("Color", AlfaValueType.String, false);
					ObjectColorMap colorMap = svg.GetColorMap();
					for (int i = 0; i < svg.PortfolioData.Count; i++)
					{
						AlfaPortfolioItem item = svg.PortfolioData[i];
						// Rows are keyed by the item's reference. AssignedColor holds the colour
						// the item carries, and Color holds the colour the map returns for that
						// reference.
						AlfaDataSetRow row = ds.AddEmptyRow(item.Reference);
						ds.SetValue(row, "Name", item.Text);
						ds.SetValue(row, "AssignedColor", GetColorString(item.Color));
						ds.SetValue(row, "Color", GetColorString(colorMap.GetDBColor(item.Reference)));
					}
					ds.SortColumns.Add("Name");
					ds.Sort();

					ds.Info = new AlfaDataSetInfo();
					ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 60);
					ds.Info.CreateColInfo(SolTr.Translate("Assigned Color"), ds.GetColIndex("AssignedColor"), 10).SubType = AlfaDataSetColSubType.Color;
					// ReadOnly is cleared only on this Color column.
					AlfaDataSetColInfo colInfo = ds.Info.CreateColInfo(SolTr.Translate("Color"), ds.GetColIndex("Color"), 30);
					colInfo.SubType = AlfaDataSetColSubType.Color;
					colInfo.ReadOnly = false;

					anObject.Globals["ObjectColorDataSet"] = ds;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Info);
			}
		}

		/// <summary>
		/// Returns "" for Color.Empty and otherwise the HTML form from ColorTranslator; for
		/// example, Color.FromArgb(255, 0, 0) gives "#FF0000".
		/// </summary>
		private string GetColorString(System.Drawing.Color aColor)
		{
			if (aColor == System.Drawing.Color.Empty)
			{
				return "";
			}
			else
			{
				return System.Drawing.ColorTranslator.ToHtml(aColor);
			}
		}
	}
}
