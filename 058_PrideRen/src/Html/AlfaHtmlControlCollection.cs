namespace PrideRen.Html
{
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// The child controls of an HTML control. Adding a control makes the owner its Parent (and
    /// takes it out of the collection of its former parent); removing it clears the Parent.
    /// </summary>
    public class AlfaHtmlControlCollection : Collection<AlfaHtmlControlCommonBase>
    {
        private readonly AlfaHtmlControlCommonBase owner;

        public AlfaHtmlControlCollection(AlfaHtmlControlCommonBase anOwner)
        {
            owner = anOwner;
        }

        public AlfaHtmlControlCommonBase Owner
        {
            get { return owner; }
        }

        protected override void InsertItem(int index, AlfaHtmlControlCommonBase item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            // Moving a control within this collection: its removal shifts the later positions.
            int existing = ReferenceEquals(item.Parent, owner) ? IndexOf(item) : -1;
            Detach(item);
            if (existing >= 0 && existing < index)
                index--;
            base.InsertItem(index, item);
            item.Parent = owner;
        }

        protected override void SetItem(int index, AlfaHtmlControlCommonBase item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            AlfaHtmlControlCommonBase old = this[index];
            if (ReferenceEquals(old, item))
                return;
            Detach(item);
            base.SetItem(IndexOf(old), item);
            old.Parent = null;
            item.Parent = owner;
        }

        protected override void RemoveItem(int index)
        {
            AlfaHtmlControlCommonBase old = this[index];
            base.RemoveItem(index);
            old.Parent = null;
        }

        protected override void ClearItems()
        {
            foreach (AlfaHtmlControlCommonBase item in this)
                item.Parent = null;
            base.ClearItems();
        }

        /// <summary>
        /// A control has one parent: it leaves the collection it is in before it joins another.
        /// </summary>
        private static void Detach(AlfaHtmlControlCommonBase item)
        {
            AlfaHtmlControlCommonBase formerParent = item.Parent;
            if (formerParent != null && formerParent.HasControls())
                formerParent.Controls.Remove(item);
        }
    }
}
