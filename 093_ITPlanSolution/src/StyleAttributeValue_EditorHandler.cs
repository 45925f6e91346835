/*
 * Edits one stored style attribute value through an editable one-cell grid or a property grid,
 * then saves it as text. OnEnterView loads a working UIStyleAttributeSupport from a join of the
 * value row with its style attribute, or makes a default one named "Value". Every later handler
 * reads or changes that shared object, so OnEnterView must run first. The type list is locked for
 * existing records, and changing the type resets the value. On exit the grid cell, if that grid
 * was built, overrides the working value before it is written to VALUE.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes.Models;
using ZendeLin;
using PrideRen;
using System;
using System.Text;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class StyleAttributeValue_EditorHandler : AlfaExecutable
    {
        #region Fields
        private UIStyleAttributeSupport attr;
        /// <summary>
        /// One-row, one-column set built by OnGetValue; when it exists, its cell is the value
        /// OnExitView saves.
        /// </summary>
        private AlfaDataSet valueDS;
        #endregion Fields

        #region Constructors
        #endregion Constructors

        #region Methods
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Existing records show their style attribute's name in a locked Name control; new
                // records leave it editable.
                if (!Cntx.IsInstanceNew(aView.BaseReference))
                {
                    IAlfaControl ctrl = aView.FindControl("Name");
                    if (ctrl != null)
                    {
                        AlfaReference attrRef = Cntx.GetRefValue(aView.BaseReference, "STYLEATTRIBUTE");
                        string name = Cntx.GetStrValue(attrRef, "NAME");
                        ctrl.Data = name;
                        ctrl.Enabled = false;
                    }
                }
                attr = GetAttributeForEdit(aView.BaseReference);
                // Null means no joined row was found, as for a record not yet stored, so a blank
                // attribute named "Value" is edited instead.
                if (attr == null)
                {
                    attr = new UIStyleAttributeSupport();
                    attr.Name = "Value";
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        public void CreateControlInfo(UIStyleAttributeSupport anAttr, bool bSort = true, bool bAddEmptyLine = true)
        {
            // Resets ControlInfo to null; GetAttributeForEdit and OnTypeChanged call this after
            // setting a type.
            anAttr.ControlInfo = null;

            var lines = new AlfaStrArray(anAttr.RawType, ':');
        }

        public UIStyleAttributeSupport GetAttributeForEdit(AlfaReference aRef)
        {
            // Joins the value row whose REFSTR is aRef with its style attribute through
            // V.STYLEATTRIBUTE, fetching the attribute's name and type and the stored value; only
            // row 0 is used.
            string sql = "SELECT S.REFSTR STYLEATT_REF, S.NAME, S.A_TYPE, V.REFSTR V_REF, V.A_VALUE";
            sql += " FROM ALFA_UI_STYLEATTRIBUTE S, ALFA_UI_STYLEATTRIBUTEVALUE V";
            sql += " WHERE S.REFSTR = V.STYLEATTRIBUTE AND V.REFSTR = " + aRef.ToSqlString();
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return null;
            }

            string name = ds.GetString(0, "NAME");
            if (string.IsNullOrEmpty(name))
            {
                name = "Attribute Generic";
            }
            UIStyleAttributeSupport attr = new UIStyleAttributeSupport();
            attr.Name = name;
            attr.Reference = aRef;

            string type = ds.GetString(0, "A_TYPE", false);
            attr.SetType(type);

            string value = ds.GetString(0, "A_VALUE", false);
            attr.Value = value;
            CreateControlInfo(attr);
            AlfaReference styleAttRef = ds.GetReference(0, "STYLEATT_REF");
            // Style holds the style attribute's reference, not the value row's, which is kept in
            // Reference.
            attr.Style = styleAttRef;
            return attr;
        }

        public AlfaDataSet CreateValueDataSet(UIStyleAttributeSupport anAttr)
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.ModelSource = Cntx.ModelSource;

            AlfaValue value = anAttr.GetAlfaValue();
            // The column is typed by the attribute's own value type, so the grid cell edits a
            // value of that kind.
            ds.AddColumn("Value", value.Type, false);
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(Tr.Translate("Value"), 0);
            AlfaDataSetRow row = ds.AddEmptyRow();
            row[0].Set(value);

            AlfaDataSetCellInfo cellInfo = row.CreateCellInfo(0);
            // The cell is editable, and for Color attributes its subtype is Color; other types
            // keep no subtype.
            cellInfo.ReadOnly = false;

            switch (anAttr.Type)
            {
                case UIStyleAttributeValueType.Color:
                    cellInfo.SubType = AlfaDataSetColSubType.Color;
                    break;
                case UIStyleAttributeValueType.String:
                    break;
            }
            return ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaControl ctrl = (AlfaControl)aCtrl;
                ctrl.ClearData();

                Array types = Enum.GetValues(typeof(UIStyleAttributeValueType));

                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, false);
                // One row per UIStyleAttributeValueType member, storing the member name with its
                // translated display text.
                foreach (var type in types)
                {
                    ds.AddEmptyRow();
                    AlfaStrValue value = new AlfaStrValue(type.ToString(), Tr.TranslateMM(type.ToString()));
                    ds.PutValue(ds.Count - 1, "Name", value);
                }
                // Existing records cannot change type; the control is disabled and the stored TYPE
                // of the style attribute is preselected.
                if (!Cntx.IsInstanceNew(aView.BaseReference))
                {
                    aCtrl.Enabled = false;
                    AlfaReference attrRef = Cntx.GetRefValue(aView.BaseReference, "STYLEATTRIBUTE");
                    string type = Cntx.GetStrValue(attrRef, "TYPE");
                    ds.Select(type, true);
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetValue(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.HasToolBar = false;
                anObject.InlineEdit = true;

                // Kept in valueDS so OnExitView can read the edited cell back.
                valueDS = CreateValueDataSet(attr);
                anObject.DataSet = valueDS;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPropertyGrid(AlfaPresentationPropertyGrid anObject)
        {
            try
            {
                // The last grid edit goes into attr before the dictionary is rebuilt, then it is
                // cleared so it is not applied again.
                if (anObject.LastEditedValue != null)
                {
                    attr.Value = anObject.LastEditedValue.ToString();
                    anObject.LastEditedValue = null;
                }
                anObject.IsOneValueEditor = true;
                anObject.ViewType = AlfaPresentationPropertyGrid.ViewTypes.Categorized;
                UIStyleAttributeDictionary aDict = new UIStyleAttributeDictionary();
                aDict.Add(attr.Name, attr);
                // Image attributes get an extra File entry named "Upload" next to the value.
                if (attr.Type == UIStyleAttributeValueType.Image)
                {
                    UIStyleAttributeSupport f = new UIStyleAttributeSupport();
                    f.Name = "Upload";
                    f.Type = UIStyleAttributeValueType.File;
                    aDict.Add(f.Name, f);
                }

                UIStyleAttributeDictionary tech = aDict.CreateTechDictionary();
                // SelectedObject is cleared before the new descriptor is assigned, so the grid
                // takes up a fresh object.
                anObject.SelectedObject = null;
                var obj = new UIStyleAttributeDictionaryDescriptor(anObject, tech);
                anObject.SelectedObject = obj;
            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                if (!bRes)
                {
                    return;
                }
                if (valueDS != null)
                {
                    // The grid cell, when present, wins over any value set through the property
                    // grid.
                    AlfaValue value = valueDS[0][0];
                    attr.SetAlfaValue(value);
                }
                Cntx.PutValue(aView.BaseReference, "VALUE", attr.Value);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnTypeChanged(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string type = Cntx.GetStrValue(aView.BaseReference, "Type");
                attr.SetType(type);
                CreateControlInfo(attr);
                // The value is cleared, so a value entered under the previous type is not carried
                // over.
                attr.Value = "";
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
        #endregion Methods
    }
}
