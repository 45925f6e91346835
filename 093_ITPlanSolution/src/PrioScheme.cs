/*
 * Prioritization schemes are weighted lists of evaluation or indicator types that turn indicator
 * values from a dataset into one weighted score. A PrioScheme holds PrioWeight entries, loaded by
 * Read from the context's PrioWeight records or by ReadXml from serialized XML. GetValues builds
 * one PrioValue per weight and fills it by averaging the matching indicator values, either read
 * from the dataset or computed through EvaluationManager. PrioValueArray.GetWeightingAverage then
 * combines those values by weight. Synchronize and UpdateWeightingValues reconcile weights with a
 * stored scheme and keep their running total within 100, and static helpers build editable
 * weighting datasets and serialize scheme lists to and from XML strings.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Data;
using System.Collections;
using System.Runtime;
using System.Reflection;
using System.Security.Cryptography;

namespace ITPlanSolution {
	/// <summary>
	/// Typed wrapper over ArrayList; the inherited Add accepts any object, but the indexer casts
	/// back to PrioValue, so only PrioValue items should be stored.
	/// </summary>
	public class PrioValueArray : ArrayList {
		public PrioValueArray() : base(2) {
        }
        public PrioValueArray(int aSize) : base(aSize) {
        }
        public new PrioValue this[int index] {
            get {
                return (PrioValue) base[index];
            }
            set {
                base[index] = value;
            }
        }
        /// <summary>
        /// Weighted mean sum(Value*Weight)/sum(Weight); for values 4 and 2 with weights 30 and 10
        /// the result is (120+20)/40 = 3.5. An empty list gives 0, or Double.MinValue when
        /// undefined values are ignored.
        /// </summary>
        public double GetWeightingAverage(bool bIgnoreUndefinedValues = false) {
			if (this.Count == 0) {
                if (!bIgnoreUndefinedValues) return 0;
                return Double.MinValue;
            }

            double val = 0;
            double s = 0;
            
            bool set = false;
            for (int i = 0; i < this.Count; i++) {
                PrioValue v = this[i];
                // Without the ignore flag every entry counts, including undefined ones with
                // whatever Value they currently hold.
                if (!bIgnoreUndefinedValues || v.IsDefined) {
                    double w = v.Weight.Value;

                    val += v.Value * w;
                    s += w;
                    set = true;
                }
            }

            // Guards the division when the weights sum to zero; val then stays the plain sum of
            // products.
            if (s > 0) {
                val /= s;
            }
            // Double.MinValue is the "no value" sentinel that callers test for, returned when
            // nothing was defined.
            if (bIgnoreUndefinedValues && (!set)) return Double.MinValue;

            return val;
        }

        /// <summary>
        /// Resets each entry but keeps them in the list, so Count is unchanged;
        /// SetPrioValueForObjectsIndicators relies on this to reuse one list for every row.
        /// </summary>
        public void Clear() {
            for (int i = 0; i < this.Count; i++) {
                this[i].Clear();
            }
        }        
    }

    public class PrioSchemeArray : ArrayList {		
        public PrioSchemeArray() : base(2) {
        }
        public PrioSchemeArray(int aSize) : base(aSize) {
        }
        public new PrioScheme this[int index] {
            get {
                return (PrioScheme) base[index];
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// A scheme is identified by its reference; ToString, Equals and GetHashCode all go through
    /// that reference, so two instances with the same reference compare equal whatever their
    /// weights.
    /// </summary>
    public class PrioScheme {		
		private IAlfaContext cntx;        
        /// <summary>
        /// Stays Empty until Read or ReadXml assigns it.
        /// </summary>
        private AlfaReference reference = AlfaReference.Empty;
        private PrioWeightArray weights = new PrioWeightArray();
        private string name = "";		
        /// <summary>
        /// When true, computable indicator types are evaluated via EvaluationManager for the base
        /// reference instead of taking the dataset's value.
        /// </summary>
        private bool bComputeIndicators;

        public PrioScheme(IAlfaContext aCntx) {
			this.cntx = aCntx;
        }
        
        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }
        public bool ComputeIndicators {
            get {
                return bComputeIndicators;
            }
            set {
                this.bComputeIndicators = value;
            }
        }
        /// <summary>
        /// When set, GetValues leaves entries without any indicator value untouched and the
        /// averaging skips undefined entries.
        /// </summary>
        public bool IgnoreUndefinedValues { get; set; }

        public IAlfaContext Cntx {
			get {
				return cntx;
			}
		}   
        public PrioWeightArray Weights {
			get {
                return weights;
			}
		}

        public bool IsEmpty {
            get {
                return weights.Count == 0;
            }
        }

        /// <summary>
        /// Prefers the RealValue column and falls back to Value when GetColIndex reports it missing
        /// with -1.
        /// </summary>
        private string GetValueColumn(AlfaDataSet dsIndicators) {                
            string vcol = "RealValue";
            if (dsIndicators.GetColIndex(vcol) == -1) vcol = "Value";

            return vcol;
        }

        public PrioValueArray GetValues(AlfaReference aBaseRef, AlfaDataSet dsIndicators) {
            return GetValues(aBaseRef, dsIndicators, false);
        }

        /// <summary>
        /// bPureIndicators chooses how dataset rows are keyed: by the row's own reference, or by
        /// the reference in its IndicatorType column, where rows with an empty reference are
        /// skipped.
        /// </summary>
        public PrioValueArray GetValues(AlfaReference aBaseRef, AlfaDataSet dsIndicators, bool bPureIndicators) {

            PrioValueArray vals = new PrioValueArray(weights.Count);            
            for (int i = 0; i < weights.Count; i++) {
                PrioValue val = new PrioValue(weights[i]);                
                vals.Add(val);                                
            }

            // With no dataset the values come back as constructed, with nothing filled in.
            if (dsIndicators == null) return vals;

            string vcol = this.GetValueColumn(dsIndicators);

            EvaluationManager evm = new EvaluationManager(cntx);
            evm.ComputeIndicators = this.bComputeIndicators;

            // Maps an indicator reference to the first row holding it; later duplicate rows are
            // ignored.
            Hashtable ht = new Hashtable();

            if (!bPureIndicators) {
                for (int r = 0; r < dsIndicators.Count; r++) {
                    AlfaReference irf = dsIndicators[r].Reference;
                    if (ht[irf] == null) ht.Add(irf, r);
                }
            } else {
                for (int r = 0; r < dsIndicators.Count; r++) {
                    AlfaReference irf = dsIndicators.GetReference(r, "IndicatorType");
                    if ((!irf.IsEmpty) && (ht[irf] == null)) ht.Add(irf, r);
                }
            }

            // copy values from dataset for defined weights            
            for (int v = 0; v < vals.Count; v++) {
                PrioValue val = vals[v];
                PrioWeight w = val.Weight;
                // Zero-weight entries are skipped, since they add nothing to the weighted average.
                if (w.Value != 0) {
                    IndicatorTypeArray itArr = new IndicatorTypeArray();
                    // A weight's TypeRef may name an indicator type directly, or an evaluation
                    // type whose indicator types are all averaged together.
                    if (evm.GetIndicatorType(w.TypeRef) != null) {
                        itArr.Add(evm.GetIndicatorType(w.TypeRef));
                    } else {
                        EvaluationType tp = evm.GetEvaluationType(w.TypeRef);
                        if (tp != null) {
                            for (int j = 0; j < tp.IndicatorTypes.Count; j++) {
                                itArr.Add(tp.IndicatorTypes[j]);
                            }
                        }
                    }                    
                    
                    double s = 0;
                    bool vd = false;
                    for (int j = 0; j < itArr.Count; j++) {
                        IndicatorType itp = itArr[j];
                        
                        // Only indicator types present in the dataset add to s, but the divisor is
                        // the full itArr.Count, so absent ones count as zero: three indicator
                        // types with only 6 and 3 present give 9/3 = 3.
                        if (ht[itp.Reference] != null) {
                            int dr = (int) ht[itp.Reference];
                            double rval = Double.MinValue;
                                                
                            // The computed path ignores row dr and evaluates against aBaseRef; the
                            // row only has to exist.
                            if (itp.IsComputable && bComputeIndicators) {                                
                                rval = evm.GetIndicatorComputedValue(aBaseRef, itp, null, false);
                            } else {                                
                                rval = dsIndicators.GetReal(dr, vcol);                                
                            }
                            if (rval != Double.MinValue) {
                                s += rval;
                                vd = true;
                            }
                            
                        }                        
                    }
                    // With IgnoreUndefinedValues set and no indicator yielding a value, the
                    // PrioValue keeps its initial state.
                    if ((itArr.Count > 0) && (((!IgnoreUndefinedValues) || vd))) {
                        val.Value = s / itArr.Count;
                        // A semantic value only has meaning for a single indicator type, so
                        // averaged evaluation types get none.
                        if (itArr.Count == 1) val.SemValue = itArr[0].GetSemanticValue(val.Value);
                    }
                }
            }            
            return vals;
        } 

        public double GetValue(AlfaReference aBaseRef, AlfaDataSet dsIndicators) {
            return this.GetValue(aBaseRef, dsIndicators, false);
        }

        public double GetValue(AlfaReference aBaseRef, AlfaDataSet dsIndicators, bool bPureIndicators) {
            PrioValueArray vals = GetValues(aBaseRef, dsIndicators, bPureIndicators);
            double aw = vals.GetWeightingAverage(IgnoreUndefinedValues);
            return aw;
        }

        /// <summary>
        /// aSemValue is written only when the scheme has exactly one weight; otherwise the caller's
        /// string is left as it was.
        /// </summary>
        public double GetValue(AlfaReference aBaseRef, AlfaDataSet dsIndicators, bool bPureIndicators, ref string aSemValue) {
			PrioValueArray vals = GetValues(aBaseRef, dsIndicators, bPureIndicators);            
            double v = vals.GetWeightingAverage(IgnoreUndefinedValues);
            if (vals.Count == 1) {
                PrioValue val = vals[0];
                if ((!IgnoreUndefinedValues) || val.IsDefined ) {
                    aSemValue = vals[0].SemValue;
                }                
            }
            return v;
        }

        /// <summary>
        /// Weights are appended to the current list. An unknown reference returns before anything
        /// changes, including the reference.
        /// </summary>
        public void Read(AlfaReference aSchemeRef) {
			AlfaInstance curInstance = cntx.GetInstance(aSchemeRef);
			if (curInstance == null) return;

            reference = aSchemeRef;

            this.name = cntx.GetStrValue(curInstance, "Name", true);
            string cn = curInstance.Class.Name;
			// An indicator or evaluation type reference is treated as a one-weight scheme instead
			// of querying PrioWeight records.
			if ((cn == "IndicatorType") || (cn == "EvaluationType")) {
				InitNotSchemeBase(cn);
				return;
			}

            // Each row's reference is the weighted type and WeightRef holds the PrioWeight record,
            // after the swap done in GetWeightingDataSet.
            AlfaDataSet ds = GetWeightingDataSet(cntx, this.reference);
            
            for (int i = 0; i < ds.Count; i++) {
                AlfaReference typeRef = ds[i].Reference;
                string name = ds.GetString(i, "Name");

                double weight = ds.GetReal(i, "Weight");
                AlfaReference weightRef = ds.GetReference(i, "WeightRef");
                PrioWeight w = new PrioWeight(name, typeRef, weight);
                w.Reference = weightRef;
                weights.Add(w);
            }
        }
        /// <summary>
        /// Synchronize all types from scheme 
        /// </summary>
        /// <param name="aSchemeRef"></param>
        public void Synchronize(AlfaReference aSchemeRef) {
            if (aSchemeRef.IsEmpty) return;
            PrioScheme s = new PrioScheme(cntx);
            s.Read(aSchemeRef);

            // check local weights            
            for (int i = weights.Count - 1; i >= 0; i--) {
                PrioWeight w = weights[i];                
                if (w.TypeRef.IsEmpty) {
                    weights.RemoveAt(i);
                } else if (s.Weights.FindByTypeRef(w.TypeRef) == null) {
                    weights.RemoveAt(i);
                }
            }

            // add not existing types from scheme
            for (int i = 0; i < s.Weights.Count; i++) {
                PrioWeight w = s.Weights[i];
                if ((!w.TypeRef.IsEmpty) && (weights.FindByTypeRef(w.TypeRef) == null)) {
                    weights.Add(s.Weights[i]);
                }
            }

            // Once a weight would push the total past 100, it is zeroed and sm is pinned at 100,
            // so every later nonzero weight is zeroed too: 60, 30, 20, 10 becomes 60, 30, 0, 0.
            double sm = 0;
            for (int i = 0; i < weights.Count; i++) {
                PrioWeight w = weights[i];
                double val = w.Value;

                if (sm + val <= 100) {
                    sm += val;
                } else {
                    sm = 100;
                    w.Value = 0;
                }
            }
        }
        

        /// <summary>
        /// Rows carry the weight's TypeRef as their reference, which is what SetValues matches on;
        /// weights with an empty TypeRef get no row.
        /// </summary>
        public AlfaDataSet CreateDataSet(bool bReadOnly) {
            AlfaDataSet ds = cntx.CreateDataSet("", "");            
            ds.AddColumn("Name", AlfaValueType.String, false);            
            ds.AddColumn("Weight", AlfaValueType.Real, false);            
            ds.AddColumn("WeightRef", AlfaValueType.Reference, false);

            for (int i = 0; i < weights.Count; i++) {
                PrioWeight w = weights[i];
                if (!w.TypeRef.IsEmpty) {
                    AlfaDataSetRow r = ds.AddEmptyRow();
                    r.Reference = w.TypeRef;
                    ds.SetValue(r, "Name", w.Name);
                    ds.SetValue(r, "Weight", w.Value);
                    ds.SetValue(r, "WeightRef", w.Reference);
                }
            }

            AlfaDataSetInfo dsInfo = new AlfaDataSetInfo();
            // Name is always read-only; only the Weight column's editability follows bReadOnly.
            dsInfo.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 50, true);
            dsInfo.CreateColInfo(SolTr.Translate("Weight"), ds.GetColIndex("Weight"), 10, bReadOnly);            

            ds.Info = dsInfo;            
            return ds;
        }

        /// <summary>
        /// Indicator types are mapped to their evaluation type, so several of them can yield the
        /// same entry more than once; unresolvable references are skipped.
        /// </summary>
        public EvaluationTypeArray GetEvaluationTypes() {
            EvaluationTypeArray arr = new EvaluationTypeArray();            
            EvaluationManager evm = new EvaluationManager(cntx);
            
            for (int i = 0; i < weights.Count; i++) {
                AlfaReference typeRef = weights[i].TypeRef;
                EvaluationType tp = null;

                tp = evm.GetEvaluationType(typeRef);
                if (tp == null) {
                    IndicatorType itp = evm.GetIndicatorType(typeRef);
                    if (itp != null) {
                        tp = itp.EvaluationType;
                    }
                }
                if (tp != null) {
                    arr.Add(tp);
                }
            }
            return arr;
        }

        public AlfaRefArray GetEvaluationTypeRefs() {
            AlfaRefArray arr = new AlfaRefArray();
            EvaluationTypeArray tps = this.GetEvaluationTypes();
            for (int i = 0; i < tps.Count; i++) {
                arr.Add(tps[i].Reference);                
            }
            return arr;
        }        
        
        /// <summary>
        /// Adds a PrioSchemeValue column to each row, reading indicator values from columns named
        /// after each indicator type's reference string. Unlike GetValues, nothing is computed and
        /// IgnoreUndefinedValues is not applied.
        /// </summary>
        public void SetPrioValueForObjectsIndicators(AlfaDataSet ds) {
            if (ds == null) return;
            if (this.weights.Count == 0) return;
            EvaluationManager evm = new EvaluationManager(cntx);

            ds.AddColumn("PrioSchemeValue", AlfaValueType.Real, false);
            if (ds.Info != null) {
                ds.Info.CreateColInfo("", -1).CreateColInfo(SolTr.Translate("Prioritization Scheme Value"), ds.GetColIndex("PrioSchemeValue"), 10);
            }

            PrioValueArray vals = new PrioValueArray(weights.Count);
            for (int i = 0; i < weights.Count; i++) {
                PrioValue val = new PrioValue(weights[i]);
                vals.Add(val);
            }

            // Maps a column name to its first index.
            Hashtable cols = new Hashtable();
            for (int i = 0; i < ds.Columns.Count; i++) {
                string col = ds.Columns[i];
                if (cols[col] == null) cols.Add(col, i);
            }

            for (int i = 0; i < ds.Count; i++) {
                // Resets the entries so the previous row's values do not carry over.
                vals.Clear();
                // copy values from dataset for defined weights            
                for (int v = 0; v < vals.Count; v++) {
                    PrioValue val = vals[v];
                    PrioWeight w = val.Weight;
                    if (w.Value != 0) {
                        IndicatorTypeArray itArr = new IndicatorTypeArray();
                        if (evm.GetIndicatorType(w.TypeRef) != null) {
                            itArr.Add(evm.GetIndicatorType(w.TypeRef));
                        } else {
                            EvaluationType tp = evm.GetEvaluationType(w.TypeRef);
                            if (tp != null) {
                                for (int j = 0; j < tp.IndicatorTypes.Count; j++) {
                                    itArr.Add(tp.IndicatorTypes[j]);
                                }
                            }
                        }

                        double s = 0;
                        for (int j = 0; j < itArr.Count; j++) {
                            IndicatorType itp = itArr[j];  

                            string itref = itp.Reference.ToString();
                            if (cols[itref] != null) {
                                int c = (int) cols[itref];
                                double rval = Double.MinValue;

                                rval = ds[i].GetReal(c);                                
                                // Sentinel cells are skipped, but they still count in the divisor
                                // below.
                                if (rval != Double.MinValue) {
                                    s += rval; 
                                }
                            }                            
                        }
                        if (itArr.Count > 0) {
                            val.Value = s / itArr.Count;
                        }
                    }
                }
                double aw = vals.GetWeightingAverage(false);
                // A zero or sentinel average leaves the cell unset rather than writing 0.
                if ((aw != Double.MinValue) && (aw != 0)) ds.SetValue(i, "PrioSchemeValue", aw);
            }
        }

        /// <summary>
        /// Queries the PrioWeight records whose Scheme contains the given scheme. After the rename,
        /// WeightRef first holds the type reference while the row reference is the PrioWeight
        /// record, and the loop swaps the two. Rows whose type no longer resolves are removed,
        /// iterating backwards so removals do not shift unvisited rows.
        /// </summary>
        public static AlfaDataSet GetWeightingDataSet(IAlfaContext aCntx, AlfaReference aSchemeRef) {
            AlfaSql sql = new AlfaSql("PrioWeight", "Type,Weight", "Type");
            sql.Where = "Scheme Contains " + aSchemeRef.ToSqlString();
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            ds.InsertColumn(0, "Name", AlfaValueType.String, false);
            ds.RenameColumn("Type", "WeightRef");

            EvaluationManager evm = new EvaluationManager(aCntx);
            for (int i = ds.Count - 1; i >= 0; i--) {
                AlfaReference WeightRef = ds.GetReference(i, "WeightRef");
                PrioWeight prw = new PrioWeight(WeightRef, 0);
                if (!SynchronizeType(prw, evm)) {
                    ds.Rows.RemoveAt(i);
                } else {
                    AlfaDataSetRow r = ds[i];
                    ds.SetValue(r, "Name", prw.Name);
                    // swap item reference
                    AlfaReference intref = r.Reference;
                    r.Reference = WeightRef;
                    ds.SetValue(r, "WeightRef", intref);
                }                
            }
            // Sorts once by Name, then clears the sort columns so a later Sort call does not reuse
            // them.
            ds.SortColumns.Clear();
            ds.SortColumns.Add("Name");
            ds.Sort();
            ds.SortColumns.Clear();
            return ds;
        }

        /// <summary>
        /// Matches rows to weights by row reference and TypeRef; a missing weight (Double.MinValue)
        /// becomes 0, and rows with no matching weight are ignored.
        /// </summary>
        public  void SetValues(AlfaDataSet ds) {
            for (int i = 0; i < ds.Count; i++) {
                PrioWeight pw = this.weights.FindByTypeRef(ds[i].Reference);
                if (pw != null) {
                    double v = ds.GetReal(i, "Weight");
                    if (v == Double.MinValue) v = 0;
                    pw.Value = v;
                }
            }
        }


        public static AlfaDataSet CreateSchemeDataSet(IAlfaContext aCntx, AlfaReference aSchemeRef, bool bReadOnly) {
            AlfaDataSet ds = GetWeightingDataSet(aCntx, aSchemeRef);

            AlfaDataSetInfo dsInfo = new AlfaDataSetInfo();
            dsInfo.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 50, true);            
            dsInfo.CreateColInfo(SolTr.Translate("Weight"), ds.GetColIndex("Weight"), 10, bReadOnly);

            ds.Info = dsInfo;
            return ds;
        }

        /// <summary>
        /// Writes each row's Weight back to the PrioWeight record named in WeightRef, turning a
        /// missing value into 0; rows without a WeightRef are skipped.
        /// </summary>
        public static void SetSchemeValues(IAlfaContext aCntx, AlfaDataSet ds, AlfaReference schemeRef) {
          if (ds.Count == 0) {
              return;
          }

          for (int i = 0; i < ds.Count; i++) {
              AlfaReference rf = ds.GetReference(i, "WeightRef");
              if (!rf.IsEmpty) {
                double val = ds.GetReal(i, "Weight");
                if (val == Double.MinValue) val = 0;
                AlfaInstance inst = aCntx.GetInstanceForUpdate(rf);
                aCntx.PutValue(inst, "Weight", val);
              }
          }
        }

        /// <summary>
        /// Gives the scheme one weight of 100 named after the type; any other class name, or an
        /// unresolvable type, adds nothing.
        /// </summary>
        private void InitNotSchemeBase(string aClassName) {   
			EvaluationManager evm = new EvaluationManager(cntx);
                
            if (aClassName == "IndicatorType") {
				IndicatorType itp = evm.GetIndicatorType(this.reference);
                if (itp != null) {
                    PrioWeight w = new PrioWeight(itp.Name, itp.Reference, 100);
                    weights.Add(w);
                }
                return;
            }
            
			if (aClassName == "EvaluationType") {
				EvaluationType tp = evm.GetEvaluationType(this.reference);
				if (tp != null) {
					PrioWeight w = new PrioWeight(tp.Name, tp.Reference, 100);
					weights.Add(w);
				}
				return;
			}            
        }

		/// <summary>
		/// Writes only the reference and the weights; ReadXml re-derives names and drops weights
		/// whose type no longer resolves.
		/// </summary>
		public void WriteXml(AlfaXmlWriter aWriter) {
            aWriter.WriteStartElement("PrioScheme");
            aWriter.WriteAttributeString("Reference", this.reference.ToString());            
            for (int i = 0; i < weights.Count; i++) {
                weights[i].WriteXml(aWriter);
            }
            aWriter.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the PrioScheme element. For a type reference, the child elements
        /// are skipped up to the matching end element, so the reader finishes where the normal path
        /// would.
        /// </summary>
        public void ReadXml(XmlReader aReader) {
			for (int i = 0; i < aReader.AttributeCount; i++) {
				aReader.MoveToAttribute(i);
				if (aReader.Name == "Reference") {                    
                    this.reference = new AlfaReference(aReader.Value);					
				}
			}
			aReader.MoveToElement();

			string cn = cntx.GetClassName(this.reference);
			if ((cn == "IndicatorType") || (cn == "EvaluationType")) {
				InitNotSchemeBase(cn);
				if (!aReader.IsEmptyElement) {
					int depth = aReader.Depth;
					while (aReader.Read() && !((aReader.NodeType == XmlNodeType.EndElement) && (aReader.Depth == depth))) {
					}
				}
				return;									
			}

            // An empty element has no end element, so returning here keeps the loop below from
            // consuming the following siblings.
            if (aReader.IsEmptyElement) {                    
                return;
            }

			EvaluationManager evm = new EvaluationManager(cntx) as EvaluationManager;

            // The first end element met is taken as the close of this PrioScheme.
            while (aReader.Read()) {
				switch (aReader.NodeType) {
					case XmlNodeType.Element:
						if (aReader.Name == "PrioWeight") {
							PrioWeight w = new PrioWeight();
							w.ReadXml(aReader);							

							// Refreshes the weight's name from its type and drops weights whose
							// type cannot be resolved.
							if (SynchronizeType(w, evm)) {
								weights.Add(w);
							}
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}    

        /// <summary>
        /// Looks up an evaluation type first, then an indicator type; the name is overwritten only
        /// when one is found, and the result reports whether either exists.
        /// </summary>
        private static bool SynchronizeType(PrioWeight aWeight, EvaluationManager evm) {
            string n = "";
            bool ex = false;

            EvaluationType tp = evm.GetEvaluationType(aWeight.TypeRef);                                        
            if (tp != null) {
                n = tp.Name;
                ex = true;
            } else {
                IndicatorType itp = evm.GetIndicatorType(aWeight.TypeRef);
                if (itp != null) {
                    n = itp.Name;
                    ex = true;
                }
            }
            if (ex)  aWeight.Name = n;

            return ex;
        }

        public override string ToString() {
            return reference.ToString();
        }
        /// <summary>
        /// A non-scheme argument is passed to the reference's own Equals, so a scheme can compare
        /// equal to a bare reference.
        /// </summary>
        public override bool Equals(object obj) {
            PrioScheme other = obj as PrioScheme;
            if (other != null) return reference.Equals(other.reference);
            return reference.Equals(obj);
        }
        public override int GetHashCode() {
            return reference.GetHashCode();
        }

        /// <summary>
        /// Copies values by TypeRef, then rescales: weights are summed until one would exceed 100,
        /// and from there on the remaining budget is split evenly. For 50, 40, 30, 20 the result is
        /// 50, 40, then (100-90)/2 = 5 and 5.
        /// </summary>
        public void UpdateWeightingValues(PrioScheme aScheme) {
            for (int i = 0; i < aScheme.Weights.Count; i++) {
                PrioWeight pw = aScheme.Weights[i];
                PrioWeight version = weights.FindByTypeRef(pw.TypeRef);
                if (version != null) {
                    version.Value = pw.Value;
                }
            }
            double s = 0;
            double nw = -1;
            for (int i = 0; i < weights.Count; i++) {
                PrioWeight w = weights[i];
                if (nw == -1) {
                    if (s + w.Value <= 100) {
                        s += w.Value;
                    } else {
                        int na = weights.Count - i;
                        nw = (100 - s) / na;
                        if (nw < 0) nw = 0;
                        w.Value = nw;
                    }
                } else {
                    w.Value = nw;
                }
            }
        }

        /// <summary>
        /// An empty string gives an empty array. DTDs are prohibited and no resolver is set, so no
        /// external entities are fetched. Each ReadXml call consumes its scheme's end element, so
        /// the first end element seen here closes the enclosing wrapper.
        /// </summary>
        public static PrioSchemeArray ReadSchemeArray(IAlfaContext aCntx, string anXml) {
            PrioSchemeArray schemes = new PrioSchemeArray();
            if (anXml == "") return schemes;

            XmlTextReader xmlTextReader = null;
            StringReader strReader = null;

            try {
                strReader = new StringReader(anXml);
                xmlTextReader = new XmlTextReader(strReader);
                xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
                xmlTextReader.XmlResolver = null;

                while (xmlTextReader.Read()) {
                    switch (xmlTextReader.NodeType) {
                        case XmlNodeType.Element:
                            if (xmlTextReader.Name == "PrioScheme") {
                                PrioScheme scheme = new PrioScheme(aCntx);
                                scheme.ReadXml(xmlTextReader);
                                schemes.Add(scheme);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return schemes;
                    }
                }
            } finally {
                if (strReader != null) strReader.Close();
                if (xmlTextReader != null) xmlTextReader.Close();
            }
            return schemes;
        }

        /// <summary>
        /// Wraps each scheme's XML in a PrioSchemeArray element, writing to a memory stream and
        /// returning it decoded as UTF-8.
        /// </summary>
        public static string WriteSchemeArray(IAlfaContext aCntx, PrioSchemeArray anArray) {
            MemoryStream mStr = new MemoryStream(1024);

            AlfaXmlWriter xmlWriter = null;
            StreamReader strmReader = null;
            string s = "";
            try {
                xmlWriter = new AlfaXmlWriter(mStr, Encoding.UTF8);
                xmlWriter.WriteStartElement("PrioSchemeArray");
                for (int i = 0; i < anArray.Count; i++) {
                    anArray[i].WriteXml(xmlWriter);
                }
                xmlWriter.WriteEndElement();

                // Flushing before rewinding makes sure buffered output has reached the stream
                // before it is read back.
                xmlWriter.Flush();
                mStr.Position = 0;
                strmReader = new StreamReader(mStr, Encoding.UTF8);
                s = strmReader.ReadToEnd();
            } finally {
                if (xmlWriter != null) xmlWriter.Close();
                if (strmReader != null) strmReader.Close();
            }
            return s;            
        }

    }
}
