/*
 * Loads two groups of settings from XML. The first maps calendar dates to fiscal years from a
 * start day, a start month and a year offset. The second holds business-case defaults for period,
 * tax rate and cost of capital. Each ReadXml expects the reader on the start element and reads the
 * attributes it knows. When a value fails to parse, the earlier value stays. The reader is then
 * consumed up to the matching end element.
 */
using System;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class FiscalYearDef
	{
		/// <summary>
		/// ReadXml normalises this to 0 or 1. With 1, a fiscal year starts in the calendar year
		/// before its own number, unless the start is 1 January.
		/// </summary>
		private int yearOffset = 0;

		private int day = 1;
		private int month = 1;

		public FiscalYearDef()
		{
		}

		public int Day
		{
			get
			{
				return day;
			}
		}

		public int Month
		{
			get
			{
				return month;
			}
		}

		public int YearOffset
		{
			get
			{
				return yearOffset;
			}
		}

		/// <summary>
		/// Example with a 1 April start and offset 1: fiscal year Y runs from 1 April Y-1 to 31
		/// March Y, so 10 May Y falls past that end and maps to Y+1. With offset 0, fiscal year Y
		/// starts 1 April Y, so 1 February Y maps to Y-1.
		/// </summary>
		public int GetFiscalYear(DateTime aDate)
		{
			if (yearOffset == 1)
			{
				DateTime dtYearEnd = GetYearEnd(aDate.Year);

				if (aDate.Date > dtYearEnd)
				{
					return aDate.Year + 1;
				}

			}
			else    //no additional year
			{
				DateTime dtYearStart = GetYearStart(aDate.Year);

				if (aDate < dtYearStart)
				{
					return aDate.Year - 1;
				}
			}

			return aDate.Year;
		}

		public DateTime GetYearStart(int aFiscalYear)
		{
			int workYear = yearOffset;

			// A 1 January start makes fiscal and calendar years the same, so the offset is
			// dropped. new DateTime throws if Day and Month do not form a valid date.
			if (day == 1 && month == 1) //calendar year
			{
				workYear = 0;
			}

			return new DateTime(aFiscalYear - workYear, month, day);
		}

		public DateTime GetYearEnd(int aFiscalYear)
		{
			// The end is the day before the next fiscal year starts. With a 1 April start and
			// offset 1, GetYearStart(Y+1) is 1 April Y, so fiscal year Y ends 31 March Y.
			return GetYearStart(aFiscalYear + 1).AddDays(-1);
		}

		public void ReadXml(XmlTextReader reader)
		{
			string aProperty;

			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);

				aProperty = reader.Name;

				if (aProperty == "Day")
				{
					try
					{
						day = Int32.Parse(reader.Value);
					}
					catch { }
				}
				else if (aProperty == "Month")
				{
					try
					{
						month = Int32.Parse(reader.Value);
					}
					catch { }
				}

				else if (aProperty == "YearOffset")
				{
					try
					{
						yearOffset = Int32.Parse(reader.Value);

						if (yearOffset != 0)
						{
							yearOffset = 1;
						}
					}
					catch { }
				}
			}

			reader.MoveToElement(); //Moves the reader back to the element node if it is currently positioned on an attribute node.

			if (reader.IsEmptyElement)
			{
				return;
			}
			// Skips any child content until the end tag named SolBd.FiscalYearDef, and leaves the
			// reader on that tag.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					if (reader.Name == SolBd.FiscalYearDef)
					{
						break;
					}
				}
			}
		}

	}

	public class BusinessCaseDef
	{
		private int period = 3;

		public const int DefaultPeriod = 3;
		public const double DefaultTaxRate = 0;
		public const double DefaultCostOfCapital = 10;

		private double taxRate = 0.00;
		private double costOfCapital = 10;

		public BusinessCaseDef()
		{
		}

		public int Period
		{
			get
			{
				return period;
			}
			set
			{
				period = value;
			}
		}

		public double TaxRate
		{
			get
			{
				return taxRate;
			}
			set
			{
				taxRate = value;
			}
		}

		public double CostOfCapital
		{
			get
			{
				return costOfCapital;
			}
			set
			{
				costOfCapital = value;
			}
		}

		public void ReadXml(XmlTextReader reader)
		{
			string aProperty;

			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				aProperty = reader.Name;

				if (aProperty == SolBd.Period)
				{
					try
					{
						// XmlConvert parses without regard to culture, unlike the Int32.Parse used
						// in FiscalYearDef.
						period = XmlConvert.ToInt32(reader.Value);
					}
					catch { }
				}
				else if (aProperty == SolBd.CostOfCapital)
				{
					try
					{
						costOfCapital = XmlConvert.ToDouble(reader.Value);
					}
					catch { }
				}
				else if (aProperty == SolBd.TaxRate)
				{
					try
					{
						taxRate = XmlConvert.ToDouble(reader.Value);
					}
					catch { }
				}
			}

			reader.MoveToElement(); //Moves the reader back to the element node if it is currently positioned on an attribute node.

			if (reader.IsEmptyElement)
			{
				return;
			}

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					if (reader.Name == SolBd.BusinessCaseDef)
					{
						break;
					}
				}
			}
		}
	}
}
