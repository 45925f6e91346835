/*
 * Holds the cost-management settings and loads them from XML: the detailed planning period, a flag
 * for business support service costs, fiscal year and business case definitions, and two arrays of
 * monetary column settings. GetFromDB fetches the stored XML definition named CostManagerDef and
 * passes it to the public ReadXml. That method finds the CostManagerDef element and hands the
 * reader to the private ReadXml. The private ReadXml reads the attributes, then passes child
 * elements to the fiscal year and business case readers or to ReadCostColumns. Any setting absent
 * from the XML keeps the default set by the field initialisers and the constructor.
 */
using System;
using System.Xml;
using System.IO;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class MonetaryManagerDef
    {
        public const string ReadOnlyCostTypesProperty = "ReadOnlyCostTypes";
        public const string CostTypeReadOnlyClass = "CostTypeReadOnly";

        public enum DetailedPlanningPeriodType : int
        {
            Month = 1,
            Quarter = 2
        }
        /// <summary>
        /// Defaults to Month; ReadXml replaces it only when the attribute parses.
        /// </summary>
        public DetailedPlanningPeriodType DetailedFinancialPlanningPeriod { get; set; } = DetailedPlanningPeriodType.Month;

		private MonetaryColInfoArray costCentreCosts;
		private MonetaryColInfoArray architectureCosts;
		private bool bBusinessSupportServiceCosts = true;
		private FiscalYearDef fiscalYearDef = new FiscalYearDef();
		private BusinessCaseDef bcDef = new BusinessCaseDef();

		
		/// <summary>
		/// Both cost arrays start from MonetaryColInfoArray.GetDefault(). Reading XML only updates
		/// columns already in them, so this default set decides which columns exist.
		/// </summary>
		public MonetaryManagerDef()
		{
			costCentreCosts = MonetaryColInfoArray.GetDefault();
			architectureCosts = MonetaryColInfoArray.GetDefault();
		}
		
		public bool BusinessSupportServiceCosts
		{
			get { return bBusinessSupportServiceCosts; }
			set { bBusinessSupportServiceCosts = value; }
		}
		
		public FiscalYearDef FiscalYearDef
		{
			get { return fiscalYearDef; }
		}
		
		public MonetaryColInfoArray CostCentreCosts
		{
			get { return costCentreCosts; }
		}
		
		public MonetaryColInfoArray ArchitectureCosts
		{
			get { return architectureCosts; }
		}
		
		public BusinessCaseDef BusinessCaseDef
		{	
			get { return bcDef; }
		}
		
		/// <summary>
		/// Fiscal year calculations here and in the next two methods go to the FiscalYearDef, so
		/// they follow whatever ReadXml loaded into it.
		/// </summary>
		public int GetFiscalYear(DateTime aDate)
		{
			return fiscalYearDef.GetFiscalYear(aDate);
		}
		
		public DateTime	GetYearStart(int aFiscalYear)
		{
			return fiscalYearDef.GetYearStart(aFiscalYear);
		}
		
		public DateTime	GetYearEnd(int aFiscalYear)
		{
			return fiscalYearDef.GetYearEnd(aFiscalYear);
		}
		
		/// <summary>
		/// Returns at once for an empty string, leaving all defaults. The outer loop only looks for
		/// a CostManagerDef element. The private overload consumes the reader up to that element's
		/// end tag, so the next end tag seen here ends parsing.
		/// </summary>
		public void ReadXml(string aDef)
        {	
			if(aDef == "") return ;
			XmlTextReader reader = null;
			StringReader strReader = null;
			try
			{
				strReader = new StringReader(aDef);
				reader = new XmlTextReader(strReader);
				// Turns off resolution of external resources, such as DTDs, that the definition
				// refers to.
				reader.XmlResolver = null;
				while(reader.Read())
				{	
					switch(reader.NodeType)
					{	
						case XmlNodeType.Element:
							if(reader.Name == "CostManagerDef")
							    ReadXml(reader);
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				// Both readers are closed even when parsing throws; the exception still reaches
				// the caller.
				if(strReader != null) strReader.Close();
				if(reader != null) reader.Close();
			}
        }

		/// <summary>
		/// Expects the reader on the CostManagerDef start tag and returns after its matching end
		/// tag. For an empty element it returns right after reading the attributes.
		/// </summary>
		private void ReadXml(XmlTextReader reader)
        {
			for(int i = 0; i < reader.AttributeCount; i++)
			{	
				reader.MoveToAttribute(i);	
				if(reader.Name == "DetailedFinancialPlanningPeriod")
				{
					// Accepts the enum names or their numeric strings, e.g. "Quarter" or "2"; an
					// unparseable value keeps the current period.
					if (Enum.TryParse(reader.Value, out DetailedPlanningPeriodType parsed))
					{
						DetailedFinancialPlanningPeriod = parsed;
					}
				}
				else if(reader.Name == "BusinessSupportServiceCosts")
				{
					// XmlConvert rejects anything other than true, false, 1 or 0. The exception is
					// swallowed and the flag keeps its previous value, true by default.
					try 
					{
						bBusinessSupportServiceCosts = XmlConvert.ToBoolean(reader.Value);
					}
					catch 
					{
					}
				}
			}
			
			// Moves back from the attributes to the element itself so that IsEmptyElement
			// describes the element.
			reader.MoveToElement(); 
			if(reader.IsEmptyElement) return;
			while(reader.Read())
			{	
				switch(reader.NodeType)
				{	
					case XmlNodeType.Element:
						if(reader.Name == "FiscalYearDef")
						{
							fiscalYearDef.ReadXml(reader);
						}
						else if(reader.Name == "CostCentreCosts")
						{
							ReadCostColumns(costCentreCosts, reader);
						}
						else if(reader.Name == "ArchitectureCosts")
						{
							ReadCostColumns(architectureCosts, reader);
						}
						else if(reader.Name == "BusinessCaseDef")
						{	
							bcDef.ReadXml(reader);
						}
						break;
					// End tags of nested elements are skipped; only the CostManagerDef end tag
					// stops reading.
					case XmlNodeType.EndElement:
						if(reader.Name == "CostManagerDef")
							return;
						break;
				}
			}
        }

		/// <summary>
		/// Reads the CostColumn elements inside a cost container. Each is parsed into a fresh
		/// MonetaryColInfo and copied onto the existing column of the same name; columns the array
		/// lacks are dropped. Any end tag other than CostColumn is taken as the end of the
		/// container and stops reading.
		/// </summary>
		private void ReadCostColumns(MonetaryColInfoArray aCosts, XmlTextReader reader)
        {
            if(reader.IsEmptyElement) return;
			while(reader.Read())
			{	
				switch(reader.NodeType)
				{	
					case XmlNodeType.Element:
						if(reader.Name == "CostColumn")
						{
							MonetaryColInfo ci = new MonetaryColInfo();
							ci.ReadXml(reader);
							MonetaryColInfo cci = aCosts.FindByName(ci.Name);
							if(cci != null) cci.Set(ci);
						}
						break;
					case XmlNodeType.EndElement:
						if(reader.Name != "CostColumn")
							return;
						break;
				}
			}
		}
        
		/// <summary>
		/// Always returns an instance; when no stored definition exists, every setting keeps its
		/// default. Each call reads the definition again.
		/// </summary>
		public static MonetaryManagerDef GetFromDB(IAlfaContext aCntx)
		{
			MonetaryManagerDef costDef = new MonetaryManagerDef();
			AlfaXmlObject xmlObj = aCntx.ModelSource.ViewManager.GetXmlObjectDef("CostManagerDef");
			if(xmlObj != null)
				costDef.ReadXml(xmlObj.XmlDef);
			return costDef;
		}

		public static MonetaryManagerDef GetDefinition(IAlfaContext aCntx)
		{
			return GetFromDB(aCntx);
		}
    }
}
