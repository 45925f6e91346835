using System.Collections.Generic;

namespace PrideRen
{
    /// <summary>
    /// Base class of the data a system dialog exchanges with the code that opens it. The opener
    /// stores the object in the view globals, the dialog handler reads it and sets
    /// <see cref="DialogResult"/> when the dialog is confirmed. Extra values that the opener needs
    /// on its second pass are kept by name through the indexer.
    /// </summary>
    public class SystemDialogData
    {
        private readonly string dialogCaption;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public SystemDialogData(string dlgCaption)
        {
            dialogCaption = dlgCaption;
        }

        /// <summary>
        /// Caption shown in the dialog's title.
        /// </summary>
        public string DialogCaption
        {
            get { return dialogCaption; }
        }

        /// <summary>
        /// True when the dialog was confirmed; false while it is open or when it was cancelled.
        /// </summary>
        public bool DialogResult { get; set; }

        /// <summary>
        /// A value stored by the opener under the given name, or null when none is stored.
        /// </summary>
        public object this[string aKey]
        {
            get
            {
                object value;
                return values.TryGetValue(aKey, out value) ? value : null;
            }
            set { values[aKey] = value; }
        }
    }
}
