using System;
using System.Collections.Generic;
using System.Linq;

namespace QuanoLix.Widgets
{
    /// <summary>
    /// The property grid's view of the UI item (UIGroup and UIItem as one entry): the designer
    /// hands in the theme's UI items (InitializeDesignTime in AlfaCore.UIThemes), each as its
    /// display text, group name and item name.
    /// </summary>
    public partial class AlfaWidgetItemMappedProperty
    {
        private readonly List<Tuple<string, string, string>> uiItemsDesignTime = new List<Tuple<string, string, string>>();

        public void SetUIItemsDesignTime(IEnumerable<Tuple<string, string, string>> uiItems)
        {
            uiItemsDesignTime.Clear();
            uiItemsDesignTime.AddRange(uiItems);
        }

        /// <summary>The display texts of the theme's UI items, in the order handed in.</summary>
        public IEnumerable<string> UIItemsDesignTimeCollectionStrings
        {
            get { return uiItemsDesignTime.Select(it => it.Item1); }
        }

        /// <summary>
        /// The display text of the selected UI item; setting one of the offered texts sets UIGroup
        /// and UIItem, an empty text clears them.
        /// </summary>
        public String UIItem_DesignTime
        {
            get
            {
                Tuple<string, string, string> it = uiItemsDesignTime.FirstOrDefault(t => t.Item2 == UIGroup && t.Item3 == UIItem);
                return it != null ? it.Item1 : UIItem;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    UIGroup = string.Empty;
                    UIItem = string.Empty;
                    return;
                }
                Tuple<string, string, string> it = uiItemsDesignTime.FirstOrDefault(t => t.Item1 == value);
                if (it != null)
                {
                    UIGroup = it.Item2;
                    UIItem = it.Item3;
                }
            }
        }
    }
}
