/*
 * Static helpers for theme data. They cover image type names and extensions derived from
 * UIThemeImageType, two raw SQL operations against the theme tables, and an ordered sequence of
 * group-qualified UI item names that can be turned into a string data set.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;
using System.Collections.Generic;
using System.Linq;

namespace AlfaCore.UIThemes
{
    public static class UIThemeUtility
    {
        // Load valid image types
        public static List<string> GetSupportedImageTypes()
        {
            //construct the list based on the enum
            return new List<string>(System.Enum.GetNames(typeof(UIThemeImageType)));
        }

        /// <summary>
        /// Each name from GetSupportedImageTypes gets a leading dot, keeping the enum's spelling
        /// and order, so a member named X becomes ".X".
        /// </summary>
        public static List<string> GetSupportedImageExtensionTypes()
        {
            List<string> imageExtensions = new List<string>();
            GetSupportedImageTypes().ForEach(value => { imageExtensions.Add("." + value); });
            return imageExtensions;
        }

        //Update Customer configurable property
        public static void UpdateCustomerConfigurable(AlfaModelSource ms, AlfaReference themeRef)
        {
            // Single quotes in the reference text are doubled so it stays inside the SQL string
            // literal. Only the row whose REFSTR equals that text is updated.
            string sSql = "UPDATE ALFA_UI_THEME SET ISCUSTOMERCONFIGURABLE=1 WHERE REFSTR='" + themeRef.ToString().Replace("'", "''") + "'";
            ms.ExecuteNativeSqlDirect(sSql);
        }

        public static AlfaDataSet GetStyleAttributeValue(IAlfaContext Cntx, AlfaReference theme)
        {
            // Joins theme, attribute values, attributes, styles and groups to return, for one
            // theme, the style group reference behind each of its attribute values. The reference
            // is selected twice, with the second copy named STYLEGROUP, and a group repeats once
            // per matching value.
            string sSql = "SELECT SG.REFSTR,SG.REFSTR 'STYLEGROUP' \r\n";
            sSql += " FROM ALFA_UI_THEME T, ALFA_UI_STYLEATTRIBUTEVALUE SAV, ALFA_UI_STYLE S, ALFA_UI_STYLEATTRIBUTE SA, ALFA_UI_STYLEGROUP SG \r\n";
            sSql += " WHERE SAV.THEME = T.REFSTR \r\n";
            sSql += " AND SAV.STYLEATTRIBUTE = SA.REFSTR \r\n";
            sSql += " AND SA.STYLE = S.REFSTR \r\n";
            sSql += " AND S.STYLEGROUP = SG.REFSTR \r\n";
            sSql += " AND T.REFSTR = '" + theme.ToString().Replace("'", "''") + "' \r\n";
            return Cntx.ModelSource.GetDataSetSql(sSql);
        }

        public static IEnumerable<UIItemQualifiedName> GetOrderedUIItemsQualifiedNames(UIThemeManager themeManager,
            System.Func<UIStyleGroup, bool> filter)
        {
            // Evaluation is deferred, so the filter runs only when the result is enumerated. The
            // result is sorted by group name first, then item name, with the default string
            // comparer.
            return
                themeManager.StyleGroups.Where(filter)
                    .SelectMany(gr => gr.UIStyles.Select(uist => new UIItemQualifiedName(uist.Name, gr.Name)))
                    .OrderBy(el => el.GroupName)
                    .ThenBy(el => el.ItemName);
        }

        public static AlfaDataSet CreateOrderedUIItemsQualifiedNamesDataSet(AlfaModelSource ms,
            System.Func<UIStyleGroup, bool> filter, bool bAddEmtpyValue)
        {
            var dbValues = new AlfaStrArray();
            var prsValues = new AlfaStrArray();
            // dbValues and prsValues are filled in step, so the same index in each describes the
            // same item.
            foreach (UIItemQualifiedName item in GetOrderedUIItemsQualifiedNames(ms.ThemeManager, filter))
            {
                dbValues.Add(item.DBValue);
                prsValues.Add(item.ToString());
            }
            return ms.Context.CreateStringDataSet(dbValues, prsValues, false, bAddEmtpyValue);
        }
    }
}
