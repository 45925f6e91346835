/*
 * Holds one monetary figure and mirrors it into a model instance, creating, updating or deleting
 * that instance depending on whether a value is set. BenefitValue only changes the stored class.
 * BenefitTrackingManager configures the inherited manager for income figures, using BenefitValue
 * objects and showing only Current and Budget columns.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class CashoutValue
	{
		#region Variables
		protected AlfaReference reference = AlfaReference.Empty;
		/// <summary>
		/// Double.MinValue marks "no value"; Update deletes the stored instance when the value is
		/// still this marker.
		/// </summary>
		protected double mValue = Double.MinValue;
		protected string mUnit = "T€";
		protected AlfaReference monetaryType = AlfaReference.Empty;
		protected DateTime date = DateTime.Today;
		protected string monetaryCodeId = "";
		protected AlfaReference owner = AlfaReference.Empty;
		protected AlfaReference currency = AlfaReference.Empty;
		#endregion

		#region Constructors
		public CashoutValue()
		{
		}
		#endregion

		#region Properties
		public AlfaReference Reference
		{
			set { reference = value; }
			get { return reference; }
		}
		public double Value
		{
			set { mValue = value; }
			get { return mValue; }
		}
		public DateTime Date
		{
			set { date = value; }
			get { return date; }
		}
		public AlfaReference MonetaryType
		{
			set { monetaryType = value; }
			get { return monetaryType; }
		}
		public string MonetaryUnit
		{
			set { mUnit = value; }
			get { return mUnit; }
		}
		public string MonetaryCodeId
		{
			set { monetaryCodeId = value; }
			get { return monetaryCodeId; }
		}
		public AlfaReference Owner
		{
			set { owner = value; }
			get { return owner; }
		}
		public AlfaReference Currency
		{
			set { currency = value; }
			get { return currency; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Writes the fields set once at creation. The reference must already point to an instance,
		/// so Update calls this only right after creating one. The unit is never written.
		/// </summary>
		public void PutInitProperties(IAlfaContext aCntx)
		{
			aCntx.PutValue(reference, "Date", date);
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
		/// With a value, an existing instance is fetched for update, or a new one is created and
		/// initialised; then Value and Currency are written. Without a value, any existing instance
		/// is deleted and the reference emptied, so a later Update creates a fresh one.
		/// </summary>
		public void Update(IAlfaContext aCntx)
		{
			if (mValue != Double.MinValue) {
				if (!reference.IsEmpty) {
					aCntx.GetInstanceForUpdate(reference);
				} else {
					AlfaInstance inst = CreateInstance(aCntx);
					reference = inst.Reference;
					PutInitProperties(aCntx);
				}
				PutValue(aCntx);
			}
			else {
				if (!reference.IsEmpty) {
					aCntx.DeleteInstance(reference);
					reference = AlfaReference.Empty;
				}
			}
		}

		/// <summary>
		/// Subclasses override this to choose the stored class; Update uses it for every new
		/// instance.
		/// </summary>
		protected virtual AlfaInstance CreateInstance(IAlfaContext aCntx)
		{
			return aCntx.CreateInstance("CashoutValue");
		}
		#endregion
	}

	public class BenefitValue : CashoutValue
	{
		#region Constructors
		public BenefitValue() : base()
		{
		}
		#endregion

		#region Methods
		protected override AlfaInstance CreateInstance(IAlfaContext aCntx)
		{
			return aCntx.CreateInstance("BenefitValue");
		}
		#endregion
	}

	public class BenefitTrackingManager : CashoutManager
	{

		#region Constructors
		public BenefitTrackingManager(IAlfaContext aCntx) : base(aCntx)
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// Project income types replace cost types, sorted by name. Request, Obligation and
		/// Forecast columns are hidden.
		/// </summary>
		protected override void InitConfiguration()
		{
			valueClass = "BenefitValue";
			costConf = mm.GetIncomeTypes("Project");
			costConf.SortByName();
			colInfo = MonetaryColInfoArray.GetDefault();
			colInfo[MonetaryCode.Request].Visible = false;
			colInfo[MonetaryCode.Obligation].Visible = false;
			colInfo[MonetaryCode.Forecast].Visible = false;
			monetaryCode = MonetaryCode.Current | MonetaryCode.Budget;
		}

		/// <summary>
		/// Locks every column, then unlocks Current and Budget, so only those two stay editable
		/// whichever object is passed.
		/// </summary>
		public override void UpdateMonetaryColInfo(AlfaReference anObjRef) 
		{
			MonetaryCode mon = MonetaryCode.Current | MonetaryCode.Budget;
			// First set all read only
			SetColumnsReadOnly(MonetaryCode.All, true);
			// Then remove the rights of displayed columns
			SetColumnsReadOnly(mon, false);
		}

		protected override string GetCostTypeColumnCaption()
		{
			return SolTr.Translate("Income Type");
		}

		protected override CashoutValue CreateValueObject()
		{
			return new BenefitValue();
		}
		#endregion

	}
}
