using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Runtime control of a "SimpleTab" definition: a strip of tabs read from the definition's
    /// XmlDef, of which one is selected.
    /// </summary>
    public class AlfaSimpleTabControl : AlfaControl
    {
        private readonly SimpleTabItemArray items = new SimpleTabItemArray();

        /// <summary>
        /// The tab items are read from the XmlDef of aControlDef; an empty XmlDef gives no tabs.
        /// </summary>
        public AlfaSimpleTabControl(AlfaView aView, AlfaControlDef aControlDef, string anId)
            : base(aView, aControlDef, anId)
        {
            items.ReadXml(XmlDef);
        }

        /// <summary>
        /// The tabs in their display order.
        /// </summary>
        public SimpleTabItemArray Items
        {
            get { return items; }
        }

        /// <summary>
        /// Index of the selected tab, -1 when none is selected. Setting it selects that tab only
        /// (a value out of range selects none) and writes the tabs back to XmlDef, so the control
        /// is rendered with the new selection.
        /// </summary>
        public int SelectedIndex
        {
            get { return items.SelectedIndex; }
            set
            {
                items.SelectedIndex = value;
                XmlDef = items.GetXMLString();
            }
        }

        /// <summary>
        /// The selected tab, or null when none is selected.
        /// </summary>
        public SimpleTabItem SelectedItem
        {
            get { return items.Selected; }
        }
    }
}
