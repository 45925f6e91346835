/*
 * Editor handler that edits a product catalog stored as XML in an AlfaXmlObject, which the
 * assistant passes in the "ASSISTANT_OWNER" view global. On entering the view the catalog is
 * deserialized, and on confirmed exit it is serialized back. The object is changed and saved only
 * when the XML actually differs. The subject list and the tree dataset are produced here with
 * fixed content.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using AlfaCore.Licensing;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ProductCatalog_EditorHandler : AlfaExecutable
    {
        AlfaXmlObject xmlObj;
        /// <summary>
        /// When the owner's XML is blank, this field initializer is what remains, so an empty
        /// catalog is edited and saved.
        /// </summary>
        private AlfaProductCatalog catalog = new AlfaProductCatalog();
        #region OnEnterView
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                xmlObj = aView.Globals["ASSISTANT_OWNER"] as AlfaXmlObject;
                if (!string.IsNullOrWhiteSpace(xmlObj.XmlDef))
                {
                    catalog = XmlSerializableUtils.DeserializeFromXml<AlfaProductCatalog>(xmlObj.XmlDef);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
        #region OnGetControlData
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetSubjects(IAlfaView aView, AlfaControl aControl)
        {
            try
            {
                AlfaStrArray values = new AlfaStrArray();
                // The subject list always holds exactly these two entries, and "Products" is
                // preselected.
                values.Add("Products");
                values.Add("Capabilities");
                AlfaDataSet ds = Cntx.CreateStringDataSet(values, true, false, false);
                ds.Select("Products", true);
                aControl.DataSet = ds;
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
        #endregion

        #region OnGetPresentationData
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaDataSet ds = Cntx.CreateDataSet("Name", "");
                // An empty tree dataset with a Name column is returned, and no catalog entries are
                // added here.
                ds.IsTree = true;
                anObject.DataSet = ds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        #endregion

        #region OnExitView
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;
            try
            {
                // The string comparison below is ordinal, so any serializer difference in
                // formatting, even on an unchanged catalog, counts as a change and triggers a
                // save.
                string xmlDef=XmlSerializableUtils.SerializeToXml(catalog,System.Text.Encoding.UTF8);
                if(!string.Equals(xmlObj.XmlDef, xmlDef))
                {
                    xmlObj.XmlDef = xmlDef;
                    // The view manager is notified of the change before the object is written to
                    // the database.
                    Cntx.ModelSource.ViewManager.ChangeObject(xmlObj);
                    Cntx.ModelSource.ViewManager.SaveIntoDatabase(xmlObj);
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
        #endregion
    }
}
