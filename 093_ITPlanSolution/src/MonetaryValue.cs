/*
 * Holds one yearly monetary amount with its type, owner, code id and currency, and writes it
 * through an IAlfaContext or into a dataset row. Update chooses the store action from Value. A
 * real value either creates a "BudgetValue" instance with its initial properties or opens the
 * existing one, then writes Value and Currency. The double.MinValue sentinel deletes an existing
 * instance instead.
 */
using System;

using QuanoLix;
using AlfaCore;
using ITPlanSolution;

namespace ITPlanSolution
{
	public class MonetaryValue
	{
		public const string DefaultMonetaryUnit = "T€";
		public const int DefaultCostColumnWidth = 14;

        private AlfaReference reference = AlfaReference.Empty;
		/// <summary>
		/// double.MinValue means no amount; Update treats it as a request to remove the stored
		/// instance.
		/// </summary>
		private double mValue = double.MinValue;
		/// <summary>
		/// The unit is not written by PutInitProperties, PutValue or AddValueRow, so it exists only
		/// on this object.
		/// </summary>
		private string mUnit = DefaultMonetaryUnit;
        private AlfaReference monetaryType = AlfaReference.Empty;
		/// <summary>
		/// Takes the year current when the object is created, not when it is stored.
		/// </summary>
		private int year = DateTime.Today.Year;
		private string monetaryCodeId = "";
        private AlfaReference owner = AlfaReference.Empty;
        private AlfaReference currency = AlfaReference.Empty;

        public MonetaryValue()
		{
		}
		public AlfaReference Reference
		{
			get{return reference;}
			set{reference = value;}
		}
		public double Value
		{
			get{return mValue;}
			set{mValue = value;}
		}
		public int Year
		{
			get{return year;}
			set{year = value;}
		}
		public AlfaReference MonetaryType
		{
			get{return monetaryType;}
			set{monetaryType = value;}
		}
		public string MonetaryUnit
		{
            get { return mUnit; }
            set { mUnit = value; }
		}
		public string MonetaryCodeId
		{
			get{return monetaryCodeId;}
			set{monetaryCodeId = value;}
		}
		public AlfaReference Owner
		{
			get{return owner;}
			set{owner = value;}
		}
        public AlfaReference Currency
        {
            get { return currency; }
            set { currency = value; }
        }

        /// <summary>
        /// Writes the descriptive properties that Update sets only on a freshly created instance;
        /// reference must already point to that instance.
        /// </summary>
        public void PutInitProperties(IAlfaContext aCntx)
		{
			aCntx.PutValue(reference, "Year", year);
			aCntx.AddRelation(reference, "MonetaryType", monetaryType);
			aCntx.AddRelation(reference, "Owner", owner);
			aCntx.PutValue(reference, "MonetaryCodeId", monetaryCodeId);
            aCntx.PutValue(reference, "Currency", currency);

        }
		public void PutValue(IAlfaContext aCntx)
		{
			aCntx.PutValue(reference, "Value", mValue);
            aCntx.PutValue(reference, "Currency", currency);

        }
        /// <summary>
        /// A value of 12.5 with an empty reference creates an instance, keeps its reference, writes
        /// Year, type, owner, code id and currency, then writes Value. Setting Value back to
        /// double.MinValue and calling again deletes the instance and clears reference, so a later
        /// call creates a new one.
        /// </summary>
        public void Update(IAlfaContext aCntx)
        {
            if (mValue != double.MinValue)
            {
                if (!reference.IsEmpty)
                    aCntx.GetInstanceForUpdate(reference);
                else
                {
                    AlfaInstance instance = aCntx.CreateInstance("BudgetValue");
                    reference = instance.Reference;
                    PutInitProperties(aCntx);
                }
                PutValue(aCntx);
            }
            else
            {
                if (!reference.IsEmpty)
                {
                    aCntx.DeleteInstance(reference);
                    reference = AlfaReference.Empty;
                }
            }
        }

        /// <summary>
        /// The row's reference is set even when empty, and Value is written as is, including the
        /// double.MinValue sentinel.
        /// </summary>
        public AlfaDataSetRow AddValueRow(AlfaDataSet ds)
		{
			AlfaDataSetRow row = (AlfaDataSetRow) ds.AddEmptyRow();
			row.Reference = reference;
			ds.SetValue(row, "Value", mValue);
			ds.SetValue(row, "Owner", owner);
			ds.SetValue(row, "MonetaryType", monetaryType);
			ds.SetValue(row, "MonetaryCodeId", monetaryCodeId);
			ds.SetValue(row, "Year", year);
            ds.SetValue(row, "Currency", currency);
            return row;
		}
    }
}
