/*
 * Forms a tree of caption and value pairs for a view summary. Each node holds its children in an
 * AlfaViewSummaryItemArray, and IsRoot marks a node as the top of a tree.
 */
using QuanoLix;
using System;

namespace PrideRen
{
    public class AlfaViewSummaryItem
    {
        private string caption = "";
        private string value = "";
        private bool bIsRoot = false;
        private AlfaViewSummaryItemArray items = new AlfaViewSummaryItemArray();

        public String Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
            }
        }

        public String Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public bool IsRoot
        {
            get
            {
                return bIsRoot;
            }
            set
            {
                bIsRoot = value;
            }
        }

        public AlfaViewSummaryItemArray Items
        {
            get
            {
                return items;
            }
        }

        /// <summary>
        /// Counts only children: a node with a caption and value but no children is still empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return items.Count == 0;
            }
        }

        /// <summary>
        /// Appends every descendant to children in depth-first pre-order, each node before its own
        /// children. For example, A with child A1, followed by B, gives A, A1, B. The node itself
        /// is never added.
        /// </summary>
        public void GetAllChildren(AlfaViewSummaryItemArray children)
        {
            if (items == null || items.Count == 0) return;

            for (int i = 0; i < items.Count; i++)
            {
                AlfaViewSummaryItem item = (AlfaViewSummaryItem)items[i];
                children.Add(item);
                item.GetAllChildren(children);
            }

        }


    }
}
