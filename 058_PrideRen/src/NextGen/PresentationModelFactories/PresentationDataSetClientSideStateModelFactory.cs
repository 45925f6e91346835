/*
 * Produces the client-side state of a data-set control, wrapped in a response tagged with the
 * control's Id. The control's internal state is converted first; if that state lists no selected
 * rows, they are rebuilt from the rows flagged as selected, and a null or empty data set clears
 * them.
 */
using PrideRen.Infrastructure;
using PrideRen.Model;
using PrideRen.PresentationDataSet;

using MibeNor.Model;
using MibeNor.Model.DatasetClientSideStateModel;
using MibeNor.Model.Response;

using System;
using System.Linq;
using System.Xml;



namespace PrideRen.NextGen.PresentationModelFactories
{
    internal class PresentationDataSetClientSideStateModelFactory : AlfaControlModelFactoryBase
    {
        /// <summary>
        /// Set by the caller before Create; a DatasetLevel above zero passes true to
        /// ToClientSideState, while a null target or a level of zero or less passes false.
        /// </summary>
        public MultiLevelDatasetLevelTarget LevelTarget { get; set; }

        public PresentationDataSetClientSideStateModelFactory(IAlfaPresentationManagerAccessor aPmAccessor)
            : base(aPmAccessor)
        {
        }
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var dataSetControl = aControl.PresentationObject as AlfaPresentationDataSet;

            if (dataSetControl == null)
            {
                throw new InvalidOperationException("AlfaPresentationDataSet is not provided.");
            }

            var internalState = dataSetControl.GetDatasetStateObjectForClientSide();
            // When the control has no internal state, state stays null and the response carries a
            // null ClientSideState.
            var state = internalState?.ToClientSideState(LevelTarget?.DatasetLevel > 0);

            if (state != null)
            {
                var dataSet = dataSetControl.DataSet;
                if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(dataSet))
                {
                    // Keys already in the converted state are kept; rows are scanned only when it
                    // has none.
                    if ((state.SelectedRowKeys == null) || !state.SelectedRowKeys.Any())
                    {
                        // XmlConvert gives the row ids a culture-independent text form; the query
                        // runs once, at ToArray.
                        var selectedRowIds = from row in dataSet.TraverseAllRows()
                                             where row.IsSelected
                                             select XmlConvert.ToString(row.RowID);

                        var selectedRowIndices = selectedRowIds.ToArray();

                        state.SelectedRowKeys = selectedRowIndices;
                    }
                }
                else
                {
                    // Keys from the converted state are dropped here, since an empty data set has
                    // no rows to select.
                    state.SelectedRowKeys = null;
                }
            }

            return new DatasetClientSideStateResponseModel()
            {
                ClientSideState = state,
                Owner = dataSetControl.Id
            };
        }
    }
}
