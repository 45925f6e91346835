/*
 * Base view handler for artifact views that fills a status list and two search caption lists. Each
 * caption list pairs untranslated values, which are what the view context stores, with translated
 * captions kept in the same order. The lists are filled lazily on first use through virtual Init
 * methods, which subclasses can override to supply other entries. aClassName selects the class
 * whose statuses CreateStatusDataSet returns.
 */
using AlfaCore;
using QuanoLix;
using System;
// ReSharper disable FieldCanBeMadeReadOnly.Global  UnusedMember.Global
//  UnusedParameter.Local EmptyStatement EmptyNamespace RedundantNameQualifier UnusedField.Global PartialTypeWithSinglePart

namespace ITPlanSolution
{
    /// <summary>
    ///Class which creates ViewHandler interface.Contains standard requesterss for ViewHandler.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class ArtifactViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Class whose statuses OnGetStatusSet lists; it is empty unless a subclass assigns it.
        /// </summary>
        protected string aClassName = "";

        /// <summary>
        /// Untranslated date search values and their translated captions, aligned by index.
        /// </summary>
        protected AlfaStrArray dtSrchCapts = new AlfaStrArray();
        protected AlfaStrArray dtTrSrchCapts = new AlfaStrArray();

        /// <summary>
        /// Untranslated organisation search values and their translated captions, aligned by index.
        /// </summary>
        protected AlfaStrArray orgaSrchCapts = new AlfaStrArray();
        protected AlfaStrArray orgaTrSrchCapts = new AlfaStrArray();

        public ArtifactViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(PrideRen.IAlfaView aView)
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetStatusSet(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.DataSet = ArtifactManager.CreateStatusDataSet(Cntx, aView.ContextReference, aClassName, true, true);
                // Copies the first column of the first selected row into the control's Data; with
                // nothing selected, Data is left unchanged.
                if(aCtrl.DataSet.SelectedIndexes.Count > 0)
                {
                    int rowNr = aCtrl.DataSet.SelectedIndexes[0];
                    aCtrl.Data = aCtrl.DataSet[rowNr].GetString(0, true);
                }
            }
            catch(Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetDateSrchCaptions(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            // Filled once per instance. An override of InitDateSrchCaptions that adds nothing is
            // called again on every request.
            if(this.dtSrchCapts.Count == 0)
                InitDateSrchCaptions();

            try
            {
                AlfaDataSet ds = (AlfaDataSet)Cntx.CreateStringDataSet(this.dtSrchCapts, false);
                PrideRen.CommonUtil.TranslateStringDataSet(ds, this.dtTrSrchCapts);

                string currVal = Cntx.GetStrValue(aView.ContextReference, "DateSrchCapt");
                // An unknown or empty stored value falls back to index 0, for example "Creation
                // date before".
                int selInd = this.dtSrchCapts.IndexOf(currVal);
                if(selInd == -1)
                    selInd = 0;
                ds.Select(selInd, true);
                aCtrl.DataSet = ds;
            }
            catch(Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetSrchOrgaCaptions(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            // Same lazy fill as the date captions, checked on every request.
            if(this.orgaSrchCapts.Count == 0)
                InitOrgaSrchCaptions();

            try
            {
                AlfaDataSet ds = (AlfaDataSet)Cntx.CreateStringDataSet(this.orgaSrchCapts, false);
                PrideRen.CommonUtil.TranslateStringDataSet(ds, this.orgaTrSrchCapts);

                string currVal = Cntx.GetStrValue(aView.ContextReference, "SrchOrgaCapt");
                // An unknown or empty stored value falls back to index 0, "Responsible".
                int selInd = this.orgaSrchCapts.IndexOf(currVal);
                if(selInd == -1)
                    selInd = 0;
                ds.Select(selInd, true);
                aCtrl.DataSet = ds;
            }
            catch(Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Overrides must add to both lists in matching order, because index i of one list pairs
        /// with index i of the other.
        /// </summary>
        protected virtual void InitDateSrchCaptions()
        {
            this.dtSrchCapts.Add("Creation date before");
            this.dtSrchCapts.Add("Creation date after");

            this.dtTrSrchCapts.Add(SolTr.Translate("Creation Date Before"));
            this.dtTrSrchCapts.Add(SolTr.Translate("Creation Date After"));
        }

        /// <summary>
        /// Same pairing rule as InitDateSrchCaptions: the untranslated value and its translated
        /// caption must be added at the same position.
        /// </summary>
        protected virtual void InitOrgaSrchCaptions()
        {
            this.orgaSrchCapts.Add("Responsible");
            this.orgaSrchCapts.Add("Stakeholder");

            this.orgaTrSrchCapts.Add(SolTr.Translate("Responsible"));
            this.orgaTrSrchCapts.Add(SolTr.Translate("Stakeholder"));
        }

    }
}
