/*
 * Loads currencies and exchange rates from the context into lookups and converts amounts between
 * currencies through the base (IsEBC) currency. The constructor runs Reset, which fills
 * currenciesHash, rootCurrencies, baseCur and exchangeHash, and every other member reads those.
 * GetEBCValue and GetCurrencyValueFromEBC convert to and from baseCur, using Factor for child
 * currencies and FindExchangeRate for dated rates. ConvertCurrency chains the two. The manager
 * also builds datasets for choosing a currency symbol and for editing rates, writes edited rate
 * rows back, and StandardCurrenciesDS loads a list of standard currencies from an embedded XML
 * resource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public class CurrencyManager
    {
        /// <summary>
        /// The rounding method is read once here; call Reset again to reload data after the stored
        /// currencies or rates change.
        /// </summary>
        public CurrencyManager(IAlfaContext aCntx)
        {
            cntx = aCntx;
            System.Func<double, int, double> customerFacedRounder = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod;
            // Each converted result passes through the runtime's customer-facing rounding method
            // with a fixed second argument of 2.
            _currencyRound = (aCurr) => customerFacedRounder(aCurr, 2);
            Reset();
        }

        public List<Currency> RootCurrencies
        {
            get { return rootCurrencies; }
        }
        public Currency BaseCurrency
        {
            get { return baseCur; }
        }
        /// <summary>
        /// Returns the first IsDefault currency found in Hashtable order, which is unspecified when
        /// several are flagged, or baseCur when none is flagged.
        /// </summary>
        public Currency DefaultCurrency
        {
            get
            {
                IDictionaryEnumerator de = currenciesHash.GetEnumerator();
                while (de.MoveNext())
                {
                    Currency cur = de.Value as Currency;
                    if (cur.IsDefault) return cur;
                }
                return baseCur;
            }
        }

        /// <summary>
        /// Returns null for an unknown reference, because the Hashtable indexer yields null for a
        /// missing key.
        /// </summary>
        public Currency FindCurrency(AlfaReference aCurRef)
        {
            return currenciesHash[aCurRef] as Currency;
        }
        /// <summary>
        /// A linear scan with an invariant-culture, case-insensitive compare, so "eur" matches
        /// "EUR"; returns null when nothing matches.
        /// </summary>
        public Currency FindCurrencyByCode(string aCode)
        {
            IDictionaryEnumerator de = currenciesHash.GetEnumerator();
            while (de.MoveNext())
            {
                Currency cur = de.Value as Currency;
                if (cur.Code.Equals(aCode, System.StringComparison.InvariantCultureIgnoreCase)) return cur;
            }
            return null;
        }

        /// <summary>
        /// True only for a currency that received at least one rate row that passed Reset's filters
        /// as a ToCurrency.
        /// </summary>
        public bool ExchangeRateDefined(AlfaReference aCurRef)
        {
            return exchangeHash.ContainsKey(aCurRef);
        }

        /// <summary>
        /// Rebuilds all state from scratch in a fixed order: currencies first, then parent links,
        /// then rates. The rate filter needs currenciesHash and the IsEBC flags already in place.
        /// </summary>
        public void Reset()
        {
            currenciesHash.Clear();
            rootCurrencies.Clear();
            exchangeHash.Clear();

            // This built-in currency is the fallback base when no root row has EBC set. It is
            // never put into currenciesHash, so FindCurrency cannot return it.
            baseCur = new Currency("Euro", "EUR", "€");
            baseCur.IsEBC = true;

            AlfaSql sql = new AlfaSql("Currency", "Name,Code,Symbol,Parent,EBC,Factor,IsDefault", "Symbol");
            AlfaDataSet ds = cntx.GetDataSet(sql);
            for (int iRow = 0; iRow < ds.Count; iRow++)
            {
                AlfaReference parentRef = ds.GetReference(iRow, "Parent");
                Currency cur = new Currency();
                cur.ReadFromDataSetRow(ds, iRow);
                currenciesHash[cur.Reference] = cur;
                // Only rows without a parent become roots; if several roots have EBC set, the last
                // row read becomes baseCur.
                if (parentRef.IsEmpty)
                {
                    rootCurrencies.Add(cur);
                    if (cur.IsEBC) baseCur = cur;
                }
            }

            // A second pass is needed because a child row can come before its parent's row, and
            // the parent must already be in currenciesHash before AddParent is called.
            for (int iRow = 0; iRow < ds.Count; iRow++)
            {
                Currency cur = currenciesHash[ds[iRow].Reference] as Currency;
                if (cur != null)
                {
                    AlfaReference parentRef = ds.GetReference(iRow, "Parent");
                    if (!parentRef.IsEmpty)
                    {
                        Currency parent = currenciesHash[parentRef] as Currency;
                        if (parent != null)
                        {
                            cur.AddParent(parent);
                        }
                    }
                }
            }

            // A row is kept only when both currencies exist, the from currency is IsEBC, and Start
            // and Rate are not their MinValue markers. Kept rows are grouped by ToCurrency
            // reference, in the order they arrive, which is the order FindExchangeRate scans.
            sql = new AlfaSql("CurrencyExchangeRate", "FromCurrency,ToCurrency,Start,Rate", "Start");
            ds = cntx.GetDataSet(sql);
            for (int iRow = 0; iRow < ds.Count; iRow++)
            {
                AlfaReference fromCurRef = ds.GetReference(iRow, "FromCurrency");
                if (fromCurRef.IsEmpty) continue;
                Currency fromCur = currenciesHash[fromCurRef] as Currency;
                if (fromCur == null) continue;
                if (!fromCur.IsEBC) continue;
                AlfaReference toCurRef = ds.GetReference(iRow, "ToCurrency");
                if (toCurRef.IsEmpty) continue;
                Currency toCur = currenciesHash[toCurRef] as Currency;
                if (toCur == null) continue;
                DateTime start = ds.GetDate(iRow, "Start");
                if (start == DateTime.MinValue) continue;
                double rate = ds.GetReal(iRow, "Rate");
                if (rate == double.MinValue) continue;
                CurrencyExchangeRate cer = new CurrencyExchangeRate(fromCur, toCur, start, rate);
                List<CurrencyExchangeRate> crateList = exchangeHash[toCurRef] as List<CurrencyExchangeRate>;
                if (crateList == null)
                {
                    crateList = new List<CurrencyExchangeRate>();
                    exchangeHash[toCurRef] = crateList;
                }
                crateList.Add(cer);
            }
        }

        /// <summary>
        /// Lists each root currency followed by its direct children, one row per currency, with the
        /// symbol as the name. The row whose reference equals aSelection is marked selected.
        /// </summary>
        public AlfaDataSet CreateSymbolsDataSet(AlfaReference aSelection)
        {
            AlfaDataSet ds = cntx.CreateDataSet();
            ds.AddColumn("Name", AlfaValueType.String, false);
            int sel = -1;
            for (int iRootCur = 0; iRootCur < rootCurrencies.Count; iRootCur++)
            {
                Currency curRoot = rootCurrencies[iRootCur];
                ds.AddEmptyRow();
                ds[ds.Count - 1].Reference = curRoot.Reference;
                ds.PutValue(ds.Count - 1, "Name", curRoot.Symbol);
                if (curRoot.Reference.Equals(aSelection))
                {
                    sel = ds.Count - 1;
                    ds[ds.Count - 1].IsSelected = true;
                }
                for (int iCur = 0; iCur < curRoot.Currencies.Count; iCur++)
                {
                    Currency cur = curRoot.Currencies[iCur];
                    ds.AddEmptyRow();
                    ds[ds.Count - 1].Reference = cur.Reference;
                    ds.PutValue(ds.Count - 1, "Name", cur.Symbol);
                    if (aSelection!=null && cur.Reference.Equals(aSelection))
                    {
                        sel = ds.Count - 1;
                        ds[ds.Count - 1].IsSelected = true;
                    }
                }
            }
            // When nothing matched aSelection and the list is not empty, baseCur's reference is
            // selected instead.
            if (sel == -1 && ds.Count != 0) ds.Select(baseCur.Reference, true);
            return ds;
        }

        /// <summary>
        /// The year overload converts at the first of January of that year; the other year
        /// overloads below do the same.
        /// </summary>
        public double GetEBCValue(AlfaReference anInputCur, double anInputValue, int aYear)
        {
            DateTime d = new DateTime(aYear, 1, 1);
            return GetEBCValue(anInputCur, anInputValue, d);
        }
        /// <summary>
        /// Converts an amount into the base currency. A child amount is first multiplied by Factor
        /// to get the primary amount, which is then divided by the rate. Example: Factor 100, value
        /// 2.5 gives 250; with rate 4 that is 62.5 in the base currency.
        /// </summary>
        public double GetEBCValue(AlfaReference anInputCur, double anInputValue, DateTime aDate)
        {
            Currency cur = currenciesHash[anInputCur] as Currency;
            // Throws for an unknown input currency, not returning null or the input value.
            if (cur == null) throw new AlfaSolutionException(SolTr.Translate("Input currency does not exist"));
            Currency primCur = cur.GetPrimaryCurrency();
            if (cur != primCur)
            {
                anInputValue = anInputValue * cur.Factor;
            }
            // When the primary currency is IsEBC, the scaled value comes back without rounding.
            if (primCur.IsEBC) return anInputValue;
            CurrencyExchangeRate cer = FindExchangeRate(primCur.Reference, aDate);
            // When the primary currency has no rate, the value comes back in its own units, not
            // converted.
            if (cer == null) return anInputValue;
            return _currencyRound(anInputValue / cer.Rate);
        }

        public double GetCurrencyValueFromEBC(AlfaReference aTargetCurRef, double aVal, int aYear)
        {
            DateTime d = new DateTime(aYear, 1, 1);
            return GetCurrencyValueFromEBC(aTargetCurRef, aVal, d);
        }
        /// <summary>
        /// Converts a base-currency amount into the target. The amount is multiplied by the primary
        /// currency's rate and then divided by Factor for a child. Example: 10 at rate 4 gives 40,
        /// and a Factor of 100 makes that 0.4.
        /// </summary>
        public double GetCurrencyValueFromEBC(AlfaReference aTargetCurRef, double aVal, DateTime aDate)
        {
            Currency cur = currenciesHash[aTargetCurRef] as Currency;
            if (cur == null) throw new AlfaSolutionException(SolTr.Translate("A currency definition does not exist. A currency must be defined."));
            if (cur == baseCur) return aVal;
            Currency primCur = cur.GetPrimaryCurrency();
            // A child of baseCur needs no rate: 5 base units with Factor 100 give 0.05.
            if (primCur == baseCur)
            {
                return _currencyRound(aVal / cur.Factor);
            }
            CurrencyExchangeRate cer = FindExchangeRate(primCur.Reference, aDate);
            // Without a rate, aVal is returned as given, with no Factor division and no rounding.
            if (cer == null) return aVal;
            aVal = aVal * cer.Rate;
            if (cur != primCur) aVal = aVal / cur.Factor;
            return _currencyRound(aVal);
        }

        public double ConvertCurrency(AlfaReference aFromCurRef, AlfaReference aToCurRef, double aVal, int aYear)
        {
            DateTime d = new DateTime(aYear, 1, 1);
            return ConvertCurrency(aFromCurRef, aToCurRef, aVal, d);
        }
        /// <summary>
        /// Direct parent and child pairs are converted by Factor alone, with no rate and no date.
        /// Any other pair goes through the base currency in two steps.
        /// </summary>
        public double ConvertCurrency(AlfaReference aFromCurRef, AlfaReference aToCurRef, double aVal, DateTime aDate)
        {
            // An empty source reference, or the same currency on both sides, returns the value as
            // given, without rounding or checking that the currency exists.
            if (aFromCurRef.IsEmpty || aFromCurRef.Equals(aToCurRef)) return aVal;
            Currency fromCur = currenciesHash[aFromCurRef] as Currency;
            Currency toCur = currenciesHash[aToCurRef] as Currency;
            if (fromCur == null || toCur == null)
                throw new AlfaSolutionException(SolTr.Translate("A currency definition does not exist. A currency must be defined."));
            if (fromCur.GetPrimaryCurrency() == toCur)
            {
                return _currencyRound(aVal * fromCur.Factor);
            }
            if (toCur.GetPrimaryCurrency() == fromCur)
            {
                return _currencyRound(aVal / toCur.Factor);
            }

            aVal = GetEBCValue(aFromCurRef, aVal, aDate);
            // When the target is the base currency the second step is skipped, since GetEBCValue
            // already gave base units.
            if (!baseCur.Reference.Equals(aToCurRef))
                aVal = GetCurrencyValueFromEBC(aToCurRef, aVal, aDate);
            return _currencyRound(aVal);
        }

        /// <summary>
        /// Returns the last rate whose Start is on or before aDate; the early break assumes the
        /// list is in ascending Start order. With rates starting at t1 &lt; t2, a date between them
        /// gives t1's rate and a date after t2 gives t2's. A date before t1 falls back to t1's
        /// rate, and null is returned only when the currency has no list.
        /// </summary>
        public CurrencyExchangeRate FindExchangeRate(AlfaReference aPrimCur, DateTime aDate)
        {
            List<CurrencyExchangeRate> exrList = exchangeHash[aPrimCur] as List<CurrencyExchangeRate>;
            if (exrList == null) return null;
            CurrencyExchangeRate rValue = null;
            for (int i = 0; i < exrList.Count; i++)
            {
                CurrencyExchangeRate exr = exrList[i];
                if (exr.Start > aDate) break;
                rValue = exr;
            }
            if (rValue == null && exrList.Count > 0) rValue = exrList[0];
            return rValue;
        }

        /// <summary>
        /// Builds an editing grid for the rates from the IsEBC root currency to one root, non-EBC
        /// currency. It looks for that root among rootCurrencies, so the built-in fallback base
        /// never qualifies. The stored rows come first, followed by blank rows, with labelled
        /// columns where the two name columns are read-only.
        /// </summary>
        public AlfaDataSet CreateExchangeRateDataSet(AlfaReference aCurRef)
        {
            Currency cur = currenciesHash[aCurRef] as Currency;
            if (cur == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Currency has not been found."));
            }
            if (cur.IsEBC || cur.Parent != null)
            {
                throw new AlfaSolutionException(SolTr.Translate("The selected currency cannot have currency exchange rates."));
            }

            Currency ebcCur = null;
            for (int i = 0; i < rootCurrencies.Count; i++)
            {
                Currency testCur = rootCurrencies[i];
                if (testCur.IsEBC)
                {
                    ebcCur = testCur;
                    break;
                }
            }
            if (ebcCur == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("The enterprise base currency has not been found."));
            }

            AlfaSql sql = new AlfaSql("CurrencyExchangeRate", "FromCurrency,ToCurrency,Start,Rate", "Start");
            sql.Where = "(AND FromCurrency = '" + ebcCur.Reference.ToString() + "' ToCurrency = '" + cur.Reference.ToString() + "')";
            AlfaDataSet ds = cntx.GetDataSet(sql);
            ds.AddColumn("Name1", AlfaValueType.String, false);
            ds.AddColumn("Name2", AlfaValueType.String, false);

            // The ten blank rows give room for new entries; UpdateCurrencyExchangeRates skips any
            // left without a Start or Rate.
            for (int i = 0; i < 10; i++) ds.AddEmptyRow();
            // Every row, stored or blank, gets the display names and both currency references, so
            // new rows are saved with the right pair.
            for (int iRow = 0; iRow < ds.Count; iRow++)
            {
                ds.PutValue(iRow, "Name1", "1 " + ebcCur.Symbol);
                ds.PutValue(iRow, "FromCurrency", ebcCur.Reference);
                ds.PutValue(iRow, "Name2", cur.Symbol);
                ds.PutValue(iRow, "ToCurrency", cur.Reference);
            }

            ds.Info = new AlfaDataSetInfo();
            AlfaDataSetColInfo colInf;
            colInf = ds.Info.CreateColInfo(ebcCur.Name + " (" + ebcCur.Code + ")", ds.GetColIndex("Name1"));
            colInf.ReadOnly = true;
            colInf = ds.Info.CreateColInfo(SolTr.Translate("Valid From"), ds.GetColIndex("Start"));
            colInf.ReadOnly = false;
            colInf = ds.Info.CreateColInfo(SolTr.Translate("Currency Exchange Rate"), ds.GetColIndex("Rate"));
            colInf.ReadOnly = false;
            colInf = ds.Info.CreateColInfo(cur.Name + " (" + cur.Code + ")", ds.GetColIndex("Name2"));
            colInf.ReadOnly = true;
            return ds;
        }

        /// <summary>
        /// Applies an edited grid row by row. A row missing Start or Rate deletes its stored
        /// instance, or is skipped when it has none. Any other row creates or updates an instance
        /// with all four values.
        /// </summary>
        public void UpdateCurrencyExchangeRates(AlfaDataSet ds)
        {
            for (int iRow = 0; iRow < ds.Count; iRow++)
            {
                AlfaReference curRef = ds[iRow].Reference;
                DateTime start = ds.GetDate(iRow, "Start");
                double rate = ds.GetReal(iRow, "Rate");
                if (start == DateTime.MinValue || rate == double.MinValue)
                {
                    if (curRef.IsEmpty) continue; // This is an empty row.
                    cntx.DeleteInstance(curRef);
                    continue;
                }
                // A zero or negative rate throws partway through, after the earlier rows have
                // already been written to the context.
                if (rate <= 0)
                {
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Invalid currency exchange rate {0}"), rate));
                }
                AlfaInstance inst = null;
                if (curRef.IsEmpty)
                {
                    inst = cntx.CreateInstance("CurrencyExchangeRate");
                }
                else
                {
                    inst = cntx.GetInstanceForUpdate(curRef);
                }
                inst.PutValue("FromCurrency", ds.GetReference(iRow, "FromCurrency"));
                inst.PutValue("ToCurrency", ds.GetReference(iRow, "ToCurrency"));
                inst.PutValue("Start", start);
                inst.PutValue("Rate", rate);
            }
        }

        /// <summary>
        /// Runs the same currency checks as CreateExchangeRateDataSet but uses baseCur as the
        /// source. It returns the stored rows only, with no blank rows, names or column info.
        /// </summary>
        public AlfaDataSet GetExchangeRateDataSet(AlfaReference aCurRef)
        {
            Currency cur = currenciesHash[aCurRef] as Currency;
            if (cur == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Currency has not been found."));
            }
            if (cur.IsEBC || cur.Parent != null)
            {
                throw new AlfaSolutionException(SolTr.Translate("The selected currency cannot have currency exchange rates."));
            }

            var ebcCur = baseCur;
            if (ebcCur == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("The enterprise base currency has not been found."));
            }

            AlfaSql sql = new AlfaSql("CurrencyExchangeRate", "FromCurrency,ToCurrency,Start,Rate", "Start");
            sql.Where = "(AND FromCurrency = '" + ebcCur.Reference.ToString() + "' ToCurrency = '" + cur.Reference.ToString() + "')";
            AlfaDataSet ds = cntx.GetDataSet(sql);
            return ds;
        }

        /// <summary>
        /// Set by every Reset, either to the built-in currency or to an IsEBC root.
        /// </summary>
        Currency baseCur = null;

        List<Currency> rootCurrencies = new List<Currency>();
        /// <summary>
        /// Maps an AlfaReference to its Currency, for every row loaded in Reset.
        /// </summary>
        Hashtable currenciesHash = new Hashtable();
        /// <summary>
        /// Maps a ToCurrency reference to its List of CurrencyExchangeRate, in load order.
        /// </summary>
        Hashtable exchangeHash = new Hashtable();
        IAlfaContext cntx;
        System.Func<double, double> _currencyRound;
    }

    /// <summary>
    /// A dataset of standard currencies with Name, Code and Symbol columns and translated headers.
    /// Any failure to read the embedded resource is swallowed, which leaves the set without rows.
    /// </summary>
    public class StandardCurrenciesDS : AlfaDataSet
    {
        public StandardCurrenciesDS(IAlfaContext aCntx)
        {
            ModelSource = aCntx.ModelSource;
            AddColumn("Name", AlfaValueType.String, false);
            AddColumn("Code", AlfaValueType.String, false);
            AddColumn("Symbol", AlfaValueType.String, false);
            this.Info = new AlfaDataSetInfo();
            Info.CreateColInfo(SolTr.Translate("Name"), GetColIndex("Name"));
            Info.CreateColInfo(SolTr.Translate("Currency Code"), GetColIndex("Code"));
            Info.CreateColInfo(SolTr.Translate("Symbol"), GetColIndex("Symbol"));

            string resourceDef = null;
            try
            {
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                resourceDef = AlfaEmbeddedResources.GetEmbeddedResourceAsText(asm, "ITPlan.BusinessObjects.Resources.StandardCurrencies.xml");
            }
            catch { }
            if (!string.IsNullOrEmpty(resourceDef))
                ReadXml(resourceDef);
        }

        /// <summary>
        /// Walks the document and adds one row for each ImportCurrency element. It stops at the
        /// first end tag its own loop reaches, normally the closing tag of the enclosing element.
        /// </summary>
        void ReadXml(string aDef)
        {
            if (aDef == "") return;
            XmlTextReader xmlReader = null;
            System.IO.StringReader sr = null;
            try
            {
                sr = new System.IO.StringReader(aDef);
                xmlReader = new XmlTextReader(sr);
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (xmlReader.Name == "ImportCurrency")
                                ReadXml(xmlReader);
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // Both readers are closed in the finally block, so they are released even when
                // parsing throws.
                if (sr != null) sr.Close();
                if (xmlReader != null) xmlReader.Close();
            }
        }
        /// <summary>
        /// Adds a row and writes each attribute into the column of the same name, so attribute
        /// names must match Name, Code or Symbol. For an element with content, it then reads ahead
        /// to the next end tag so the calling loop continues after it.
        /// </summary>
        void ReadXml(XmlReader reader)
        {
            AddEmptyRow();
            for (int iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                reader.MoveToAttribute(iAttr);
                PutValue(Count - 1, reader.Name, reader.Value);
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;
            while (true)
            {
                if (reader.NodeType == XmlNodeType.EndElement) break;
                if (!reader.Read()) break;
            }
        }
    }
}
