/*
 * Draws a risk portfolio graphic for the shown object. OnGetData stores the presentation object,
 * calls the virtual Init to fill semObjects and portfolioRef, then calls CreatePortfolio;
 * subclasses change the result by overriding Init and CreatePortfolioObject. CreatePortfolio reads
 * the chosen objects and has a SolutionPortfolio place them on an AlfaPortfolioGraphics. It then
 * adds a 4 by 4 zone colouring and a dotted threshold line, and assigns the graphic.
 * RiskObjectPortfolio supplies each point's damage and probability values, taken from Indicator
 * records for a RiskObject or from cached Risk columns for a Risk.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISKJOBJ_RisksPortfolio : AlfaExecutable
    {
        /// <summary>
        /// Assigned in OnGetData before Init and CreatePortfolio, both of which read it.
        /// </summary>
        protected AlfaPresentationBusinessGraphics presObj;
        /// <summary>
        /// Holds the last graphic built, even when building stopped before it was assigned.
        /// </summary>
        protected AlfaPortfolioGraphics tmpSvg;
        protected bool bConsiderMitigation;

        /// <summary>
        /// Comma-separated lists. When empty, "Name" is used, and CreatePortfolio stores that
        /// default back into the field.
        /// </summary>
        protected string showProps = "";
        protected string sortProps = "";
        /// <summary>
        /// The objects placed on the portfolio; Init rebuilds this list on every data request.
        /// </summary>
        protected AlfaRefArray semObjects = new AlfaRefArray();

        protected string objectState = "";

        protected AlfaReference portfolioRef = AlfaReference.Empty;
        protected AlfaReference aspect = AlfaReference.Empty;

        /// <summary>
        /// Only the first OnGetData on this handler instance clears runtime settings and sets the
        /// zoom, so later reloads keep the user's changes.
        /// </summary>
        protected bool bFirstVisit = true;

        public RISKJOBJ_RisksPortfolio()
        {
        }

        // объекта Portfolio находим из Objective Group.RiskTemplate.RiskPortfolio
        protected virtual void Init(AlfaPresentationBusinessGraphics anObject)
        {
            semObjects.Clear();
            // Follows the shown object's Group to its template's portfolio definition.
            portfolioRef = Cntx.GetRefValue(anObject.BaseReference, "Group.RiskTemplate.RiskPortfolio");

            // составляем список объектов, попадающих в квадрат из того, к чему привязан Risk Management
            AlfaSql aSql = new AlfaSql("Risk", "Name", "Name");
            // The base version takes every Risk linked to the shown risk object, with no rank or
            // limit filter.
            aSql.Where = "RiskObject Contains '" + anObject.BaseReference + "'";
            AlfaDataSet ds_objs = Cntx.GetDataSet(aSql);
            semObjects = ds_objs.GetRowsReferences();
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            if (bFirstVisit)
            {
                // занулить СТАРЫЕ праметры вкладок
                anObject.RunTimeSettings.Clear();

                bFirstVisit = false;
                // Сразу установить значение zoom по умолчанию
                anObject.Zoom.Factor = 1.4f;
            }

            presObj = anObject;
            try
            {
                // считываем данные (создаем список объектов, индексы и т.д.)
                Init(anObject);
                // пересоздаем графику
                CreatePortfolio();
            }
            catch (System.Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
            finally
            {
                // Runs after success or failure, clearing the context's Objects value.
                Cntx.ClearValue(anObject.ContextReference, "Objects");
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        protected virtual SolutionPortfolio CreatePortfolioObject()
        {
            // Passes on the mitigation flag set by Init before CreatePortfolio calls
            // Init(portfolioRef) on the result.
            SolutionPortfolio projObj = new RiskObjectPortfolio(Cntx, presObj.BaseReference);
            ((RiskObjectPortfolio)projObj).ConsiderMitigation = bConsiderMitigation;

            return projObj;
        }

        private void CreatePortfolio()
        {
            AlfaPortfolioGraphics aGraphics = new AlfaPortfolioGraphics();
            aGraphics.SelectionEnabled = true;
            aGraphics.Header = Tr.TranslateMM(presObj.Control.View.ViewDef.Caption);
            tmpSvg = aGraphics;

            SolutionPortfolio projObj = null;
                
            try
            {
                projObj = CreatePortfolioObject();

                projObj.Init(portfolioRef);
                projObj.Aspect = this.aspect;

                // Returning here skips assigning the graphic, so presObj.GraphicObject is not
                // replaced; the finally block still disposes projObj.
                if (semObjects.Count == 0) return;

                if (showProps == "")
                {
                    showProps = "Name";
                }
                
                if (sortProps == "") sortProps = "Name";

                AlfaStrArray props = new AlfaStrArray(showProps, ',');
                AlfaStrArray sprops = new AlfaStrArray(sortProps, ',');
                // The sort properties are joined to the shown ones so that the data set read holds
                // the columns it is sorted by.
                props.Adjoin(sprops);
                // read objects
                AlfaDataSet ds_objs = Cntx.GetDataSet(semObjects, props.ToCommaString(), sortProps);
                if (ds_objs.Count == 0) return;

                // create summary dataset from all selected objects
                // little bit tricky - it must also contain all attributes used in program (such as locked etc.)
                AlfaDataSet summaryDataSet = projObj.CreatePortfolioDataSet(ds_objs, showProps);

                // parse objects and fill portfolio
                projObj.FillSvgPortfolio(aGraphics, summaryDataSet);

                // paint graphic
                aGraphics.GrindLines = true;

                // The zone grid runs from green to yellow to red along each row, and each later
                // row turns red sooner, so the last cells are red.
                aGraphics.ZoneColors = new Color[][]{new Color[]{Color.LimeGreen, Color.LimeGreen, Color.LimeGreen, Color.Yellow}, 
                new Color[]{Color.LimeGreen, Color.LimeGreen, Color.Yellow, Color.Yellow}, 
                new Color[]{Color.LimeGreen, Color.Yellow, Color.Yellow, Color.Red},
                new Color[]{Color.Yellow, Color.Yellow, Color.Red, Color.Red}};

                AlfaPortfolioLine aLine = new AlfaPortfolioLine();
                aLine.Color = Color.Black;
                aLine.Style = DashStyle.Dot;
                aLine.Width = 2;
                // Example with MinX 0 and MaxX 100: x is 25, the first quarter mark, and x_l is
                // 102.5, a tenth of a quarter past the maximum. y and y_l follow the same rule on
                // the Y axis.
                float x = (float)(aGraphics.MinX + (aGraphics.MaxX - aGraphics.MinX) / 4);
                float x_l = (float)(aGraphics.MaxX + ((aGraphics.MaxX - aGraphics.MinX) / 4) / 10);
                float y = (float)(aGraphics.MinY + (aGraphics.MaxY - aGraphics.MinY) / 4);
                float y_l = (float)(aGraphics.MaxY + ((aGraphics.MaxY - aGraphics.MinY) / 4) / 10);
                // The line runs from (x, y_l) to (x, y) and then to (x_l, y), forming an L that
                // borders the area beyond both quarter marks.
                aLine.Points = new PointF[3];
                aLine.Points[0] = new PointF(x, y_l);
                aLine.Points[1] = new PointF(x, y);
                aLine.Points[2] = new PointF(x_l, y);

                aGraphics.Lines = new AlfaPortfolioLineArray();
                aGraphics.Lines.Add(aLine);

                presObj.GraphicObject = aGraphics;
            }
            catch (System.Exception e)
            {
                presObj.ErrorState.Set(e, AppError.Exception);
            }
            finally
            {
                // Runs on every path, including the early returns.
                if (projObj != null) projObj.Dispose();
            }
        }
    }

    public class RiskObjectPortfolio : SolutionPortfolio
    {
        /// <summary>
        /// All Risk rows of a RiskObject, read in one query by the constructor. It stays null when
        /// the base object is a RiskGroup or any other class.
        /// </summary>
        AlfaDataSet dsRisks;

        bool bConsiderMitigation;

        AlfaReference baseRef = AlfaReference.Empty;
        AlfaReference damageIndType = AlfaReference.Empty;
        AlfaReference probabilityIndType = AlfaReference.Empty;

        public RiskObjectPortfolio(IAlfaContext aCntx, AlfaReference aBaseRef) : base(aCntx)
        {
            baseRef = aBaseRef;
            // Indicator types depend on the base class: a RiskObject uses its own types, a
            // RiskGroup uses the group's types, and any other class leaves both empty.
            string className = cntx.GetClassName(aBaseRef);
            RiskManager mngr = new RiskManager(cntx);

            if (className == "RiskObject")
            {
                mngr.GetRiskIndicatorTypesForObject(baseRef, ref damageIndType, ref probabilityIndType);

                // за один приход запоминаем все риски
                AlfaSql aSql = new AlfaSql("Risk", "Damage,Probability,Damage_M,Probability_M");
                aSql.Where = "RiskObject CONTAINS '" + baseRef + "'";
                dsRisks = cntx.GetDataSet(aSql);
            }
            if (className == "RiskGroup")
            {
                mngr.GetGroupRiskIndicatorTypes(baseRef, ref damageIndType, ref probabilityIndType);
            }
        }

        public bool ConsiderMitigation
        {
            get
            {
                return bConsiderMitigation;
            }
            set
            {
                bConsiderMitigation = value;
            }
        }

        /// <summary>
        /// Returns one point's indicator rows: Indicator records for a RiskObject, two built rows
        /// for a Risk, and null for any other class.
        /// </summary>
        public override AlfaDataSet GetObjectIndicators(AlfaReference aRef)
        {
            AlfaDataSet ds;
            
            // получаем дата сет для одного объекта или для одного риска - только для этих классов

            string className = cntx.GetClassName(aRef);
            if (className == "RiskObject")
            {
                AlfaRefArray indTypes = new AlfaRefArray(damageIndType);
                indTypes.Add(probabilityIndType);

                AlfaSql q = new AlfaSql("Indicator", "Value,IndicatorType,EvaluationType,Object");
                // With mitigation, the query keeps indicators whose Aspect contains the object
                // itself; without it, only indicators with no Aspect. Either way, only the damage
                // and probability types are read.
                if (bConsiderMitigation)
                    q.Where = "(AND Aspect Contains '" + aRef + "' Object Contains '" + aRef + "' IndicatorType CONTAINSOR '" + indTypes.ToCommaString() + "')";
                else
                    q.Where = "(AND Aspect IS NULL Object Contains '" + aRef + "' IndicatorType CONTAINSOR '" + indTypes.ToCommaString() + "')";
                
                ds = cntx.GetDataSet(q);
                return ds;
            }
            if (className == "Risk")
            {
                // используем ТОЛЬКО те индикаторы, которые заданы в ДСИ (из Gruoup'а). При том
                // любой из них может отсутствовать в группе, для этого типа рисков используется
                // по дефолту
                ds = cntx.CreateDataSet();
                // Uses the same columns as the RiskObject query, though EvaluationType is left
                // unset here.
                ds.AddColumn("Value", AlfaValueType.Real, false);
                ds.AddColumn("IndicatorType", AlfaValueType.Reference, false);
                ds.AddColumn("EvaluationType", AlfaValueType.Reference, false);
                ds.AddColumn("Object", AlfaValueType.Reference, false);

                if (dsRisks != null)
                {
                    // A Risk missing from the cached rows, or a null dsRisks, yields the data set
                    // with columns but no rows.
                    int rowIndex = dsRisks.Rows.IndexOf(aRef);
                    if (rowIndex != -1)
                    {
                        string damageColName = "Damage";
                        string probColName = "Probability";
                        // A non-empty inherited aspectRef switches to the mitigated Damage_M and
                        // Probability_M columns.
                        if (!aspectRef.IsEmpty)
                        {
                            damageColName = "Damage_M";
                            probColName = "Probability_M";
                        }

                        double val = dsRisks.GetReal(rowIndex, damageColName);
                        // Adds exactly two rows, damage first and then probability, each tagged
                        // with its indicator type and the risk.
                        ds.AddEmptyRow();
                        ds.PutValue(ds.Count - 1, "Value", val);
                        ds.PutValue(ds.Count - 1, "IndicatorType", damageIndType);
                        ds.PutValue(ds.Count - 1, "Object", aRef);

                        val = dsRisks.GetReal(rowIndex, probColName);
                        ds.AddEmptyRow();
                        ds.PutValue(ds.Count - 1, "Value", val);
                        ds.PutValue(ds.Count - 1, "IndicatorType", probabilityIndType);
                        ds.PutValue(ds.Count - 1, "Object", aRef);
                    }
                }
                return ds;
            }
            return null;
        }
    }
}
