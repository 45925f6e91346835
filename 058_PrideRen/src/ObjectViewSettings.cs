/*
 * Takes a snapshot of an object view's selected tab name and selected content item id, keyed by
 * the view's name and class.
 */
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
    public class ObjectViewSettings
    {
        public ObjectViewSettings(AlfaObjectView anObjView)
        {
            // For example, view "Main" of class "Sales.Order" gives the key "OV_Main_Sales.Order".
            key = CreateHashKey(anObjView);
            AlfaButton bt = anObjView.TabRoot.GetSelectedButton();
            // Tab and item stay "" when no button is selected.
            if (bt != null)
            {
                tab = bt.Name; 
            }
            bt = anObjView.ContentRoot.GetSelectedButton();
            if (bt != null)
            {
                item = bt.Id;
            }
        }

        public static string CreateHashKey(AlfaObjectView anObjView)
        { return "OV_" + anObjView.Name + "_" + anObjView.FullClassName;}

        public string HashKey
        { get { return key; } }

        public string Tab
        {
            get { return tab; }
            set { tab = value; }
        }

        public string Item
        {
            get { return item; }
            set { item = value; }
        }

        private string key = "";
        private string tab="";
        private string item = "";

    }
}
