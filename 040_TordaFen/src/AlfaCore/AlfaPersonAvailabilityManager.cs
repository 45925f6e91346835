using System;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Records and queries periods when a person is unavailable.
    /// </summary>
    public class AlfaPersonAvailabilityManager
    {
        public enum States { Unknown, Sick, Vacation };

        protected AlfaModelSource ms;
        public AlfaPersonAvailabilityManager(AlfaModelSource aModelSource)
        {
            ms = aModelSource;
        }

        /// <summary>
        /// Adds an availability record of a person
        /// </summary>
        /// <param name="aPerson">reference to the person</param>
        /// <param name="startDate"> date for starting the unavailability date</param>
        /// <param name="endDate"> date for ending the unavailability date</param>
        /// <param name="aState"> corresponds to the state</param>
        /// <param name="aDescr"> description of the record</param>
        /// <returns>returns reference to the created availability instance</returns>
        public AlfaReference AddItem(AlfaReference aPerson,
            DateTime startDate, DateTime endDate, States aState, string aDescr)
        {
            AlfaInstance availIns = ms.Context.CreateInstance("UserAvailability");
            availIns.PutValue("Description", aDescr);
            availIns.PutValue("Person", aPerson);
            availIns.PutValue("StartDate", startDate);
            availIns.PutValue("EndDate", endDate);
            // State is stored as the enum name text, e.g. "Vacation".
            availIns.PutValue("State", aState.ToString());

            return availIns.Reference;
        }

        /// <summary>
        /// Returns true when the query finds a matching absent record for the date, and false when
        /// none is found.
        /// </summary>
        public bool IsPersonAbsent(AlfaReference aPerson, DateTime aDate)
        {
            string sqlDate = AlfaSql.GetDateSql(aDate, ms.DatabaseDriver);
            AlfaSql sql = new AlfaSql("PersonAvailability", "");
            sql.Where = "(AND Person CONTAINS " + aPerson.ToSqlString() +
                " Absent = '1' "
                + "StartDate <= " + sqlDate + " EndDate >= " + sqlDate + ")";
            // A count above zero yields true.
            if (ms.GetDataSet(sql).Count > 0)
                return true;
            return false;
        }

    }

}
