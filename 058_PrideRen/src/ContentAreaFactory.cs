/*
 * Builds content-area models from an AlfaView. CreateFromView picks the area type from the view's
 * object view. For object-view based areas it then copies the id and translated caption and builds
 * one page per top-level menu item of the content root, each page holding one view item per child
 * menu item. The selected page is taken from the button states under the tab root.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class ContentAreaFactory : BasePresentationFactory
    {
        public ContentAreaFactory(PrideRen.Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : 
            base(aPmAccessor)
        {
        }

        /// <summary>
        /// Returns null for a null view. A view without an object view gets an ImmutableContentArea
        /// with no id, caption or pages set; otherwise a non-empty BaseReference selects
        /// ClassBasedContentArea and anything else NonClassBasedContentArea.
        /// </summary>
        public ContentAreaBase CreateFromView(AlfaView aView)
        {
            ContentAreaBase caBase = null;

            if (aView != null)
            {
                if (aView.ObjectView != null)
                {
                    if (aView.ObjectView.BaseReference != null && !aView.ObjectView.BaseReference.IsEmpty)
                    {
                        caBase = CreateClassBasedContentArea(aView);
                    }
                    else
                    {
                        caBase = CreateNonClassBasedContentArea(aView);
                    }
                }
                else
                {
                    caBase = CreateImmutableContentArea(aView);
                }
            }

            return caBase;
        }

        private ContentAreaBase CreateClassBasedContentArea(AlfaView aView)
        {
            ClassBasedContentArea ca = new ClassBasedContentArea(pm, aView);
            CreateBaseStructureFromObjectView(ca, aView.ObjectView);

            return ca;
        }

        private ContentAreaBase CreateNonClassBasedContentArea(AlfaView aView)
        {
            NonClassBasedContentArea ca = new NonClassBasedContentArea(pm, aView);
            CreateBaseStructureFromObjectView(ca, aView.ObjectView);

            return ca;
        }

        private ContentAreaBase CreateImmutableContentArea(AlfaView aView)
        {
            ImmutableContentArea ca = new ImmutableContentArea(pm, aView);
            return ca;
        }

        private void CreateBaseStructureFromObjectView(ContentAreaBase ca, AlfaObjectView objectView)
        {
            ca.Id = objectView.Id;
            ca.Caption = AlfaCore.Tr.TranslateMM(objectView.Caption);
            CreatePages(ca, objectView);
        }

        /// <summary>
        /// Throws InvalidOperationException when the content root has no menu items. The selected
        /// index is the first item whose same-id button under the tab root is Selected: with three
        /// items where items 1 and 2 are selected it is 1, and with none selected it falls back to
        /// 0.
        /// </summary>
        private void CreatePages(ContentAreaBase ca, AlfaObjectView objectView)
        {
            int? selectedIndex = null;

            AlfaButtonArray menuItems = objectView.ContentRoot.MenuItems;
            if (menuItems.Count == 0)
            {
                throw new InvalidOperationException("Content area cannot be created because it doesn't contain any items.");
            }

            AlfaButton tabRoot = objectView.TabRoot;
            List<ContentAreaPage> pages = new List<ContentAreaPage>();

            for (int i = 0, count = menuItems.Count; i < count; i++)
            {
                AlfaButton menuItem = menuItems[i];
                // Page captions are copied as-is, unlike the area caption, which goes through
                // Tr.TranslateMM.
                ContentAreaPage page = new ContentAreaPage(pm)
                {
                    Caption = menuItem.Caption,
                    Id = menuItem.Id
                };

                pages.Add(page);

                if (selectedIndex == null)
                {
                    AlfaButton selectedButton = tabRoot.FindButtonById(menuItem.Id);
                    if (selectedButton?.Selected == true)
                    {
                        selectedIndex = i;
                    }
                }

                // CreateItems is lazy, so ToArray forces the view items to be built here, in menu
                // order.
                page.Items.AddRange(CreateItems(ca, menuItem).ToArray());
            }

            ca.SelectedPageIndex = selectedIndex ?? (pages.Any() ? 0 : null);
            // Pages reach the area only after every page is built, so an exception part way
            // through leaves ca.Pages empty.
            ca.Pages.AddRange(pages);
        }

        private IEnumerable<ContentAreaPageItemBase> CreateItems(ContentAreaBase ca, AlfaButton aBtn)
        {
            string headerId = aBtn.Id;

            foreach (AlfaButton btn in aBtn.MenuItems)
            {
                ContentAreaPageViewItem viewItem = new ContentAreaPageViewItem(pm)
                {
                    Caption = btn.Caption,
                    Id = btn.Id
                };

                yield return viewItem;
            }
        }
    }
}
