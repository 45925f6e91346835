/*
 * Renders a portfolio chart of a set of objects as SVG business graphics. OnGetData stores the
 * presentation object and runs Init, which collects the objects and view settings and picks a
 * portfolio. CreatePortfolio then loads the objects' display columns, filters them by object state
 * and has SolutionPortfolio fill the graphic. The object list comes first from
 * GetPortfolioObjects; if that is empty, the view parameters supply a query or a relation. The
 * Objects context value is cleared after every request, whether it succeeds or fails.
 */
using System;
using System.Web;
using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ITPlanSolution {
	[AlfaClass("PresentationObjectHandler")]
	public class GroupObjectsAspectPortfolioSvg : AlfaExecutable {
		protected AlfaRefArray semObjects;
		protected AlfaPresentationBusinessGraphics presObj;
		protected string showProps = "";
		protected string sortProps = "";
		protected string objectState = "";
		protected AlfaReference portfolioRef = AlfaReference.Empty;
		public GroupObjectsAspectPortfolioSvg() : base() {
		}
		private void Init(AlfaPresentationBusinessGraphics anObject) {
			// objectState is reset here, while showProps and sortProps keep any values from an
			// earlier call.
			objectState = "";
			semObjects = GetPortfolioObjects(anObject);
			if (anObject.ViewParameters != "") {
				ObjectDataSetDef viewDef = new ObjectDataSetDef(base.Cntx);
				viewDef.ReadXml(anObject.ViewParameters);
				AlfaClass cls = base.Cntx.ModelSource.FindClassByName(viewDef.ClassName);
				showProps = viewDef.GetShowColumns();
				sortProps = viewDef.SortProps;
				objectState = base.Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);
				// The state filter applies only when the context holds a state and the view's
				// class has an ObjectState property.
				if (objectState == "" || cls.GetProperty("ObjectState") == null) objectState = "";
				if (semObjects.Count == 0) {
					AlfaDataSet ds = default;
					if (viewDef.DataSetSql != "") {
						AlfaSql sql1 = new AlfaSql(cls.Name, viewDef.GetDataSetColumns(), viewDef.SortProps);
						sql1.Where = AlfaSql.GetParametrizedSql(base.Cntx, viewDef.DataSetSql, anObject.BaseReference, anObject.ContextReference);
						// Quotes in the state are doubled, and the state condition is ANDed with
						// the parametrised where clause in the prefix form this SQL string uses.
						if (objectState != "") sql1.Where = "(AND ObjectState = '" + objectState.Replace("'", "''") + "' " + sql1.Where + ")";
						ds = base.Cntx.GetDataSet(sql1);
						semObjects = ds.GetRowsReferences();
					}
					else {
						// Without a query, the objects come from the view's relation on the base
						// object.
						AlfaValue vs = base.Cntx.ModelSource.GetValue(anObject.BaseReference, viewDef.Relation);
						if (vs == default) {
							return;
						}
						semObjects = vs.GetReferences();
						semObjects.RemoveIfClass(cls.Id, false);
					}
				}
			}
			portfolioRef = GetPortfolioReference(anObject);
		}
		/// <summary>
		/// The class name defaults to the base object's class and is replaced by the view
		/// definition's class when its parameters parse. A parse failure is ignored.
		/// </summary>
		protected AlfaReference GetPortfolioReference(AlfaPresentationObject anObject) {
			string className = base.Cntx.GetClassName(anObject.BaseReference);
			try {
				ObjectDataSetDef viewDef = new ObjectDataSetDef(base.Cntx);
				viewDef.ReadXml(anObject.ViewParameters);
				className = viewDef.ClassName;
			}
			catch {
			}
			AlfaReference aRef = base.Cntx.GetRefValue(anObject.ContextReference, "ITPortfolio");
			ClassConfigurationManager man = new ClassConfigurationManager(base.Cntx);
			AlfaRefArray ra = man.GetConfRefArray(className, "ITPortfolios");
			ra = PortfolioManager.FilterPotfoliosByUserProfiles(base.Cntx, ra);
			// If no configured portfolio remains after filtering by the user's profiles, the
			// stored ITPortfolio context value is cleared and an empty reference is returned.
			if (ra.Count == 0) {
				base.Cntx.ClearValue(anObject.ContextReference, "ITPortfolio");
				return AlfaReference.Empty;
			}
			// A stored choice is kept if it is still allowed; otherwise the first allowed
			// portfolio is taken. The result is written back to the context either way.
			if (!ra.Contains(aRef)) {
				aRef = ra[0];
			}
			base.Cntx.PutValue(anObject.ContextReference, "ITPortfolio", aRef);
			return aRef;
		}
		/// <summary>
		/// The base version returns an empty list, so Init falls back to the view parameters.
		/// </summary>
		protected virtual AlfaRefArray GetPortfolioObjects(AlfaPresentationObject anObject) {
			return new AlfaRefArray();
		}
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationBusinessGraphics anObject) {
			presObj = anObject;
			try {
				Init (anObject);
				CreatePortfolio();
			}
			catch (Exception e) {
				anObject.ErrorState.Set(e);
			}
			finally {
				base.Cntx.ClearValue(anObject.ContextReference, "Objects");
			}
		}
		private void CreatePortfolio() {
			AlfaPortfolioGraphics graph = new AlfaPortfolioGraphics();
			graph.SelectionEnabled = true;
			graph.Header = Tr.TranslateMM(presObj.Control.View.ViewDef.Caption);
			SolutionPortfolio sp = null;
			try {
				sp = new SolutionPortfolio(base.Cntx, presObj.BaseReference);
				sp.Init(portfolioRef);
				// Name is the default for both the display and the sort columns.
				if (showProps == "") showProps = "Name";
				if (sortProps == "") sortProps = "Name";
				AlfaStrArray ar = new AlfaStrArray(showProps, ',');
				AlfaStrArray arg = new AlfaStrArray(sortProps, ',');
				// Sort columns, and ObjectState when filtering, are added to the requested columns
				// so they exist in the data set.
				ar.Adjoin(arg);
				if (objectState != "") ar.Adjoin("ObjectState");
				AlfaDataSet ds = base.Cntx.GetDataSet(semObjects, ar.ToCommaString(), sortProps);
				if (ds.Count == 0) return;
				if (objectState != "") {
					// Iterating backwards keeps the indices valid while rows are removed.
					for (int i = ds.Count - 1; i >= 0; i--) {
						if (objectState != ds.GetString(i, "ObjectState", false)) {
							ds.Rows.RemoveAt(i);
						}
					}
				}
				// No graphic is assigned when no rows remain.
				if (ds.Count == 0) return;
				// ObjectState is needed only for filtering, so it is removed before the portfolio
				// data set is built.
				ds.RemoveColumn("ObjectState");
				AlfaDataSet ds2 = sp.CreatePortfolioDataSet(ds, showProps);
				sp.FillSvgPortfolio(graph, ds2);
				presObj.GraphicObject = graph;
			}
			catch (Exception e) {
				presObj.ErrorState.Set(e);
			}
			finally {
				// sp is disposed on every path, including the early returns.
				if (sp != null) sp.Dispose();
			}
		}
	}
}
