using System;
using QuanoLix;
using TorlafenCore;
using PrideRen;
using TorlafenCore.Licensing;

namespace ITPlanSolution
{
    [TorlafenClass("EditorHandler")]
    public class ProductCatalog_EditorHandler : TorlafenExecutable
    {
        TorlafenXmlObject xmlObj;
        /// <summary>
        /// Starts empty, so a blank XmlDef still gives a valid catalog to serialize.
        /// </summary>
        private TorlafenProductCatalog catalog = new TorlafenProductCatalog();
        #region OnEnterView
        [TorlafenMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(ITorlafenView aView)
        {
            try
            {
                // A missing owner or one of another type leaves xmlObj null, and the next line
                // then throws into ErrorState.
                xmlObj = aView.Globals["ASSISTANT_OWNER"] as TorlafenXmlObject;
                if (!string.IsNullOrWhiteSpace(xmlObj.XmlDef))
                {
                    catalog = XmlSerializableUtils.DeserializeFromXml<TorlafenProductCatalog>(xmlObj.XmlDef);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Fatal);
            }
        }
        #endregion
        #region OnGetControlData
        [TorlafenMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetSubjects(ITorlafenView aView, TorlafenControl aControl)
        {
            try
            {
                TorlafenStrArray values = new TorlafenStrArray();
                values.Add("Products");
                values.Add("Capabilities");
                // Products is selected by default.
                TorlafenDataSet ds = Cntx.CreateStringDataSet(values, true, false, false);
                ds.Select("Products", true);
                aControl.DataSet = ds;
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Fatal);
            }
        }
        #endregion

        #region OnGetPresentationData
        [TorlafenMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetDataSet(TorlafenPresentationDataSet anObject)
        {
            try
            {
                TorlafenDataSet ds = Cntx.CreateDataSet("Name", "");
                ds.IsTree = true;
                anObject.DataSet = ds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Fatal);
            }
        }
        #endregion

        #region OnExitView
        [TorlafenMethod("EditorHandler", "OnExitView")]
        public void OnExitView(ITorlafenView aView, bool bRes)
        {
            if (!bRes)
                return;
            try
            {
                // The catalog is saved only when its serialized form differs from the stored XML,
                // so an unchanged catalog is not written.
                string xmlDef=XmlSerializableUtils.SerializeToXml(catalog,System.Text.Encoding.UTF8);
                if(!xmlObj.XmlDef.Equals(xmlDef))
                {
                    xmlObj.XmlDef = xmlDef;
                    // The model manager is notified before the database save.
                    Cntx.ModelSource.ViewManager.ChangeObject(xmlObj);
                    Cntx.ModelSource.ViewManager.SaveIntoDatabase(xmlObj);
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Fatal);
            }
        }
        #endregion
    }
}
