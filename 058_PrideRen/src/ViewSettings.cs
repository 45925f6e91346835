/*
 * Records which page a view had open and the base reference of its collaboration object, keyed by
 * the view's Id and base reference.
 */
using QuanoLix;

namespace PrideRen
{
    public class ViewSettings
    {
        private string key = "";
        private string page = "";
        private AlfaReference collaborationRef = AlfaReference.Empty;

        /// <summary>
        /// The key is fixed here, while Page and CollaborationRef can be changed later.
        /// </summary>
        public ViewSettings(AlfaView aView)
        {
            key = CreateHashKey(aView);
            page = aView.GetCurrentPageId();
            if (aView.CollaborationPO != null)
                collaborationRef = aView.CollaborationPO.BaseReference;
            else
                collaborationRef = AlfaReference.Empty;

        }

        public static string CreateHashKey(AlfaView aView)
        {
            // For example, Id "Orders" with no base reference gives "VIEW_Orders_", since a null
            // reference adds nothing after the underscore.
            return "VIEW_" + aView.Id + "_" + aView.BaseReference?.ToString();

        }


        public string HashKey
        {
            get
            {
                return key;
            }

        }

        public string Page
        {
            get
            {
                return page;
            }
            set
            {
                page = value;
            }

        }
        public AlfaReference CollaborationRef { get => collaborationRef; set => collaborationRef = value; }
    }
}
