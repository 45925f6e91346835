/*
 * Holds currency records and their exchange rates in memory. A Currency is filled from one dataset
 * row, and can be linked under a parent currency, which then lists it in its Currencies. Factor
 * gives how many units of the parent one unit of the child is worth. CurrencyExchangeRate ties a
 * from currency and a to currency to a start date and a rate.
 */
using System;
using System.Collections.Generic;
using System.Data;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public class Currency
    {
        public Currency()
        { }

        public Currency(string aName, string aCode, string aSymbol)
        { name = aName; code = aCode; symbol = aSymbol; }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string Code
        {
            get { return code; }
            set { code = value; }
        }
        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }
        public int Factor
        {
            get { return factor; }
            set { factor = value; }
        }
        public Currency Parent
        {
            get { return parent; }
            set { parent = value; }
        }
        public bool IsEBC
        {
            get { return bEBC; }
            set { bEBC = value; }
        }
        public bool IsDefault
        {
            get { return bDefault; }
            set { bDefault = value; }
        }
        /// <summary>
        /// Builds a new reference-and-symbol pair on every get, so later changes to Reference or
        /// Symbol show up in the next read.
        /// </summary>
        public AlfaRefImage RefImage
        {
            get { return new AlfaRefImage(reference, symbol); }
        }
        public List<Currency> Currencies
        {
            get { return currencies; }
        }

        /// <summary>
        /// Copies one row's columns into the fields, but never the Parent column.
        /// CurrencyManager.Reset links parents in a second pass through AddParent, after every row
        /// has been read.
        /// </summary>
        public void ReadFromDataSetRow(AlfaDataSet ds, int iRow)
        {
            reference = ds[iRow].Reference;
            name = ds.GetString(iRow, "Name");
            code = ds.GetString(iRow, "Code");
            symbol = ds.GetString(iRow, "Symbol");
            factor = ds.GetInt(iRow, "Factor");
            bEBC = ds.GetBool(iRow, "EBC");
            bDefault = ds.GetBool(iRow, "IsDefault");
        }
        /// <summary>
        /// Links both ways: it sets Parent and appends this currency to the parent's Currencies.
        /// Nothing removes an entry, so each call adds one more.
        /// </summary>
        public void AddParent(Currency aParent)
        {
            parent = aParent;
            aParent.Currencies.Add(this);
        }
        /// <summary>
        /// Goes up only one level, so it returns the parent or, for a root, the currency itself.
        /// With a deeper chain it returns the direct parent, not the root.
        /// </summary>
        public Currency GetPrimaryCurrency()
        {
            if (parent == null) return this;
            return parent;
        }
        private bool bEBC;
        private bool bDefault;
        Currency parent = null;
        private AlfaReference reference = AlfaReference.Empty;
        private string name = "";
        private string code = "";
        private string symbol = "";
        /// <summary>
        /// With the default 1, multiplying or dividing by Factor in the conversions leaves a value
        /// unchanged.
        /// </summary>
        private int factor = 1;
        private List<Currency> currencies = new List<Currency>();
    }

    /// <summary>
    /// The manager stores each rate under its ToCurrency, with an IsEBC currency as FromCurrency.
    /// Rate is read as units of ToCurrency per one unit of FromCurrency.
    /// </summary>
    public class CurrencyExchangeRate
    {
        public CurrencyExchangeRate()
        { }
        public CurrencyExchangeRate(Currency aFromCur, Currency aToCur, DateTime aStart, double aRate)
        { fromCurrency = aFromCur; toCurrency = aToCur; start = aStart; rate = aRate; }

        public Currency FromCurrency
        {
            get { return fromCurrency; }
            set { fromCurrency = value; }
        }

        public Currency ToCurrency
        {
            get { return toCurrency; }
            set { toCurrency = value; }
        }

        public DateTime Start
        {
            get { return start; }
            set { start = value; }
        }

        public double Rate
        {
            get { return rate; }
            set { rate = value; }
        }
        private Currency fromCurrency;
        private Currency toCurrency;
        /// <summary>
        /// DateTime.MinValue stands for "no start"; Reset skips rate rows that carry it.
        /// </summary>
        private DateTime start = DateTime.MinValue;
        private double rate = 1.0;
    }

}
