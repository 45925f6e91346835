/*
 * Holds one proxy record: a person and the deputy who stands in for them, under a category and its
 * subcategory names. The references default to empty and the category to Unknown.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
    //<summary>
    //This class maps all properties of a given Instance of PersonProxy in Model.
    //</summary>
    public class AlfaPersonProxy
    {
        public enum Categories { Unknown, General, Assignments, Monitors, Workflows };

        /// <summary>
        /// Any parse failure, including null or a name outside the enum, is logged and gives
        /// Unknown. Matching is case-sensitive.
        /// </summary>
        public static Categories ParseCategory(string aStr)
        {
            Categories cat = Categories.Unknown;
            try
            {
                cat = (Categories)Enum.Parse(typeof(Categories), aStr);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
                cat = Categories.Unknown;
            }
            return cat;
        }

        protected AlfaReference person = AlfaReference.Empty;
        protected AlfaReference deputy = AlfaReference.Empty;
        protected Categories category = Categories.Unknown;
        /// <summary>
        /// Each proxy starts with its own empty list, which the manager fills from query rows.
        /// </summary>
        protected AlfaStrArray subCategories = new AlfaStrArray();

        public AlfaPersonProxy()
        {
        }

        public AlfaReference Person
        {
            get { return person; }
            set { person = value; }
        }

        public AlfaReference Deputy
        {
            get { return deputy; }
            set { deputy = value; }
        }

        public Categories Category
        {
            get { return category; }
            set { category = value; }
        }

        public AlfaStrArray SubCategories
        {
            get { return subCategories; }
            set { subCategories = value; }
        }
    }
}
