/*
 * Builds a column chooser list for a data workbench and applies the user's choice. OnEnterView
 * gets the workbench from the inserted presentation object's view definition. OnGetControlData
 * builds the list into propertiesDataSet and gives that same instance to the control.
 * OnButtonClick passes it, with the current visible columns, to a result helper. When the helper
 * reports a change, the chosen columns are saved, a new client-side state is stored for the list
 * perspective, workbench usage is updated and the presentation object is rescanned.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation;
using AlfaCore.DataWorkbench;
using PrideRen.DataWorkbench;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using System.Collections;
using System.Linq;
using static AlfaCore.DataWorkbench.DataWorkbenchPerspectiveDef;
using static PrideRen.SubViews.PresObjButtonOpSubviews.DataWorkbenchCustomizeColumnsSubviewFactory;


namespace PrideRen;

[AlfaClass("ViewHandler")]
public class DataWorkbenchCustomizeColumnsSubViewHandler : AlfaExecutable, IPresentationObjectInsertable
{
    /// <summary>
    /// Set in OnEnterView. It stays null unless the PresentationObject setter ran first, and both
    /// GetDataSet and OnSubmit read it.
    /// </summary>
    private AlfaDataWorkbench _dw;
    private DataWorkbenchDef wbDef;
    private AlfaPresentationObject mainPo;
    public AlfaPresentationObject PresentationObject
    {
        set { mainPo = value; }
    }
    /// <summary>
    /// Filled by OnRefreshListAfterClassChanged and read back by OnSubmit, so the submit sees the
    /// same instance the control was given.
    /// </summary>
    private AlfaDataSet propertiesDataSet;
    [AlfaMethod("ViewHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
        if (mainPo == null)
        {
            return;
        }
        _dw = ((AlfaPresentationDef)mainPo.View.ViewDef).OwnerTag as AlfaDataWorkbench;
        wbDef = _dw.Def;
    }

    /// <summary>
    /// Rows are added in two passes. First come the columns currently visible in the DataSet
    /// perspective, in that order and switched on. Then come all other available columns, switched
    /// off. For example, with A, B, C available and B, A visible, the rows are B on, A on, C off.
    /// </summary>
    private AlfaDataSet GetDataSet()
    {

        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("PropertyName", AlfaValueType.String, false);
        ds.AddColumn("Selected", AlfaValueType.Boolean, false);
        ds.AddColumn("Hint", AlfaValueType.String, false);

        var colName = ds.GetColIndex("PropertyName");
        var colSel = ds.GetColIndex("Selected");
        var colHint = ds.GetColIndex("Hint");

        ds.Info = new AlfaDataSetInfo();
        ds.Info.ShowRowNumbers = false;
        ds.Info.ShowSelectRowColumn = false;
        ds.Info.PersistClientSideState = false;
        ds.Info.CreateColInfo(Tr.TranslateMM("Column Name"), colName);
        ds.Info.CreateColInfo(Tr.TranslateMM("Hint"), colHint);
        ds.Info.CreateColInfo(Tr.TranslateMM("Visible"), colSel).BooleanStyle = CheckBoxStyle.Switch;


        // Available columns are indexed by class name, alias and name run together, so a
        // configured column gets a row only if it still has an available counterpart.
        AlfaQueryPropArray aa = _dw.AllAvailableColumns(true, "");
        Hashtable aaHashTable = new Hashtable();
        for (int i = 0; i < aa.Count; i++)
        {
            AlfaQueryProperty qp = aa[i];
            string key = qp.ClassName + qp.ClassAlias + qp.Name;
            aaHashTable[key] = qp;
        }

        List<string> addedProperties = new List<string>();

        // The first perspective of DataSet type decides which columns start out visible.
        DataWorkbenchPerspectiveDef listPerspective = _dw.Cnfg.Perspectives.Find(x => x.PerspectiveType == DataWorkbenchPerspectiveType.DataSet);

        AlfaQueryPropArray cnfgProps = _dw.GetVisibleColumnsByPerspective(listPerspective);
        DataWorkbenchConfigurationHelper DWCongifgHelper = new DataWorkbenchConfigurationHelper(Cntx.ModelSource, _dw.Def.ClassName);
        for (int i = 0; i < cnfgProps.Count; i++)
        {
            AlfaQueryProperty qp = cnfgProps[i];
            string key = qp.ClassName + qp.ClassAlias + qp.Name;
            AlfaQueryProperty qpProp = (AlfaQueryProperty)aaHashTable[key];
            if (qpProp != null)
            {
                string addedKey = GetAddedColKey(qpProp);
                addedProperties.Add(addedKey);
                ds.AddEmptyRow();
                // Generic attributes show the workbench's current name for the attribute, while
                // other columns show the translated show name followed by the measurement unit.
                if (qpProp.Type == "GenericAttribute")
                {
                    ds[ds.Count - 1].Values[colName] = new AlfaStrValue(qpProp.ShowName, _dw.GetCurrentGenericAttributeName(((AlfaDataWorkbencConfigProperty)qpProp).GenericAttributeName));
                }
                else
                {
                    ds[ds.Count - 1].Values[colName] = new AlfaStrValue(qpProp.ShowName + qpProp.MeasurmentUnitDisplay, Tr.TranslateMM(qpProp.ShowName) + qpProp.MeasurmentUnitDisplay);
                }
                ds[ds.Count - 1].Values[colSel] = new AlfaBoolValue(true);
                // Each row keeps its query property in Tag next to the displayed values.
                ds[ds.Count - 1].Tag = qpProp;
                ds[ds.Count - 1].Values[colHint].Set(DWCongifgHelper.GetQueryPropertyHint(qpProp));
                // The Visible switch of each row gets the SubmitDataSet change behaviour.
                ds.CreateCellInfo(ds.Count - 1, ds.GetColIndex("Selected"), false).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
            }
        }
        for (int i = 0; i < aa.Count; i++)
        {
            AlfaQueryProperty qp = aa[i];
            string addedKey = GetAddedColKey(qp);
            // The key list skips columns already listed in the first pass and repeats within the
            // available list itself.
            if (!addedProperties.Contains(addedKey))
            {
                addedProperties.Add(addedKey);
                ds.AddEmptyRow();
                if (qp.Type == "GenericAttribute")
                {
                    ds[ds.Count - 1].Values[colName] = new AlfaStrValue(qp.ShowName + qp.MeasurmentUnitDisplay, Tr.TranslateMM(qp.ShowName) + qp.MeasurmentUnitDisplay);
                }
                else
                {
                    ds[ds.Count - 1].Values[colName] = new AlfaStrValue(qp.ShowName + qp.MeasurmentUnitDisplay, Tr.TranslateMM(qp.ShowName) + qp.MeasurmentUnitDisplay);
                }
                ds[ds.Count - 1].Values[colSel] = new AlfaBoolValue(false);
                ds[ds.Count - 1].Tag = qp;
                ds[ds.Count - 1].Values[colHint].Set(DWCongifgHelper.GetQueryPropertyHint(qp));
                ds.CreateCellInfo(ds.Count - 1, ds.GetColIndex("Selected"), false).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
            }
        }

        // Row IDs are generated only after both passes, so they cover every row.
        ds.GenerateRowID();
        return ds;

    }

    /// <summary>
    /// Example: Type String, class Order, alias o, name Date gives String___Order___o___Date.
    /// Unlike the hashtable key, this one includes the type and separates the parts.
    /// </summary>
    private string GetAddedColKey(AlfaQueryProperty qp)
    {
        return qp.Type + "___" + qp.ClassName + "___" + qp.ClassAlias + "___" + qp.Name;
    }


    [AlfaMethod("ViewHandler", "OnButtonClick")]
    public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
    {
        DataWorkbenchConfig config = _dw.Cnfg;
        AlfaModelSource md = Cntx.ModelSource;

        // The helper compares the current visible columns with propertiesDataSet. A false
        // condition leaves the configuration untouched.
        DataSetCustomizeViewResultHelper result = new DataSetCustomizeViewResultHelper();
        (bool condition, AlfaQueryProperty[] columns) = result.GetCustomizationResult(wbDef.ClassName, config.VisibleColumns, propertiesDataSet);

        if (condition)
        {
            // When the list itself is displayed, its own client-side state is rewritten. Otherwise
            // the stored state of the DataSet perspective is updated, and a table visualization
            // data set supplies the columns.
            if (_dw.CurrentPerspective is DataWorkbenchDataSetDef)
            {
                AlfaPresentationDataSet po = (AlfaPresentationDataSet)mainPo;
                DatasetClientSideStateInternal css = po.ClientSideSettingsManager.GetClientSideState(md.DataCulture);
                // Visible columns are saved only when a client-side state exists, but usage is
                // updated either way.
                if (css != null)
                {
                    DataWorkbenchConfigurationHelper helper = new DataWorkbenchConfigurationHelper(md, wbDef.ClassName);

                    DatasetClientSideStateInternal ss = helper.CreateClientSideStateForTheCustomizedColumnsList(css, columns, po.DataSet);
                    _dw.SaveVisibleColumns(wbDef.ClassName, new AlfaQueryPropArray(columns));
                    po.ClientSideSettingsManager.SaveClientSideState(ss);
                }

                md.RuntimeDataWorkbenchManager.UpdateUsage(_dw.Def.Reference, _dw.Def.Name, md.User?.Reference, _dw.Cnfg, false, _dw.Def.ConfigName, _dw.PersistChanges);

                po?.RescanObject();
            }
            else
            {
                DataWorkbenchPerspectiveDef masterlist = _dw.GetPerspective(DataWorkbenchPerspectiveType.DataSet);
                DatasetClientSideStateInternal css = _dw.Cnfg.GetClientSideStateForPerspective(masterlist, md.DataCulture);

                if (css != null)
                {
                    DataWorkbenchConfigurationHelper helper = new DataWorkbenchConfigurationHelper(md, wbDef.ClassName);

                    AlfaDataSet dataSet = _dw.GetTableVisualizationDataSet(mainPo, null);
                    DatasetClientSideStateInternal ss = helper.CreateClientSideStateForTheCustomizedColumnsList(css, columns, dataSet);
                    _dw.SaveVisibleColumns(wbDef.ClassName, new AlfaQueryPropArray(columns));
                    _dw.Cnfg.SetClientSideStateForPerspective(ss, masterlist);
                }

                md.RuntimeDataWorkbenchManager.UpdateUsage(_dw.Def.Reference, _dw.Def.Name, md.User?.Reference, _dw.Cnfg, false, _dw.Def.ConfigName, _dw.PersistChanges);

                mainPo.RescanObject();
            }
        }

    }

    /// <summary>
    /// Rebuilds the column list on every control data request, replacing the previous
    /// propertiesDataSet.
    /// </summary>
    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnRefreshListAfterClassChanged(AlfaView view, AlfaControl control)
    {
        this.propertiesDataSet = GetDataSet();
        control.DataSet = propertiesDataSet;
    }
}
