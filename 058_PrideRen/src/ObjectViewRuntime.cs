/*
 * Per-button runtime data for object view content items, stored in AlfaButton.Tag and created on
 * demand, plus a helper that makes identifier-safe strings.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PrideRen
{
    public class ObjectViewRuntimeTagOptions
    {
        public AlfaObjectCockpitDef Cockpit { get; set; }
        public AlfaControlDef CockpitItemControldef { get; set; }
        public AlfaViewEntry ViewEntry { get; set; }
        public List<AlfaViewDef> ViewDefs { get; set; }
        public AlfaWorkSpaceDef WorkspaceDef { get; set; }
        public AlfaViewDef ViewDef { get; set; }
        public AlfaReport Report { get; set; }
        public DataWorkbenchDef DataWBDef { get; set; }
        public Object ViewObject { get; set; }
        public AlfaViewDef PreviewViewDef { get; set; }
        public AlfaView PreviewView { get; set; }
        public bool ViewHasBeenSubmitted { get; set; }
        public string PersistentNameForContentArea { get; set; } = string.Empty;
        public bool AllowMoveItems { get; set; } = true;
        
        public CategorizedVisualItem CVIObject { get; set; }

        public AlfaPresentationObject DummyPO { get; set; }

        public ContentAreaRuntimeInfo CAInfo { get; set; }

        public ObjectViewRuntimeTagOptions()
        {
        }

        /// <summary>
        /// True when none of the seven view sources is set. Cockpit, control def, preview,
        /// CVIObject, DummyPO, CAInfo and the flags are ignored, so an object holding only those
        /// still counts as Empty.
        /// </summary>
        public bool Empty
        {
            get
            {
                return ViewEntry == null && WorkspaceDef == null && ViewDef == null && ViewDefs == null && Report == null && DataWBDef == null && ViewObject == null;
            }
        }
    }
    

    public static class OVButtonExtentions
    {
        /// <summary>
        /// The options object is created and stored on the first call, so later callers share the
        /// same instance. A Tag of any other type makes the cast throw InvalidCastException.
        /// </summary>
        public static ObjectViewRuntimeTagOptions OvRuntimeOptions(this AlfaButton aBtn)
        {
            if(aBtn.Tag == null)
            {
                var info = new ObjectViewRuntimeTagOptions();
                aBtn.Tag = info;
            }
            return (ObjectViewRuntimeTagOptions)(aBtn.Tag);
        }

        public static string EnsureValidId(this string input)
        {
            // Each run of characters other than ASCII letters, digits and underscore becomes a
            // single underscore, so "Order Item-2" becomes "Order_Item_2" and "a  b" becomes
            // "a_b".
            return _invalidChars.Replace(input, "_");
        }

        private static readonly Regex _invalidChars = new Regex("[^0-9a-zA-Z_]+", RegexOptions.Compiled);
    }
}
