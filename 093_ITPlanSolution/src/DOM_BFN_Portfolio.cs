using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Business graphics handler showing the portfolio chart of a domain.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DOM_BFN_Portfolio : AlfaExecutable
    {
        /// <summary>
        /// This is create instance.
        /// </summary>
        public DOM_BFN_Portfolio()
            : base()
        {
        }

        /// <summary>
        /// Called when data is fetched.
        /// </summary>
        /// <remarks>Set the GraphicObject property with the Svg chart of the Portfolio
        /// </remarks>
        /// <param name="anObject">The presentation object that called the method. </param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
				string aClassName = Cntx.GetClassName(anObject.BaseReference);
				// Without a portfolio on the context object, no chart is set.
				AlfaReference aPortfolioRef = Cntx.GetRefValue(anObject.ContextReference, "ITPortfolio");
				if(aPortfolioRef.IsEmpty)
					return;

				AlfaSql aSql = new AlfaSql("BusinessFunction", "LevelID,Name", "LevelIDNum,Name");

				// The base reference is quoted into the query text, so its string form must be
				// valid inside the quotes.
				aSql.Where = "Domain Contains '" + anObject.BaseReference + "'";
				AlfaDataSet aBFDS = Cntx.GetDataSet(aSql);
				// Business functions show as "LevelID Name" joined into the Name column, so the
				// subdomains added next line up on Name.
				aBFDS.JoinColumns("LevelID,Name", "Name");

				aSql = new AlfaSql("Domain", "Name", "Name");

				aSql.Where = "BelongsTo Contains '" + anObject.BaseReference + "'";
				AlfaDataSet aDBDS = Cntx.GetDataSet(aSql);

				// Subdomains of the domain are appended after the business functions, which are
				// sorted by LevelIDNum.
				aBFDS.AddDataSet(aDBDS, false);

				// When there are no functions and no subdomains, no chart is set.
				if(aBFDS.Count==0)
					return;

				AlfaPortfolioGraphics aGraphics = new AlfaPortfolioGraphics();
				aGraphics.SelectionEnabled = true;
				aGraphics.Header = Tr.TranslateMM(anObject.Control.View.ViewDef.Caption);
				SolutionPortfolio aController = new SolutionPortfolio(Cntx);
				aController.Init(aPortfolioRef);
				// The portfolio rows are keyed on the combined Name column.
				AlfaDataSet aDS = aController.CreatePortfolioDataSet(aBFDS, "Name");
				
				aController.FillSvgPortfolio(aGraphics, aDS);

				anObject.GraphicObject = aGraphics;
			}
			catch(Exception aExc)
			{
				anObject.ErrorState.Set(aExc, AppError.Error);
			}

        }
    }
}
