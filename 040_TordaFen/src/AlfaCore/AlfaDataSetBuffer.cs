using System;
using System.Data;
using System.Text;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>Внутренняя реализация интерфейса данных таблицы.\n
    /// Предназначена для использования в системе Alfa.
    /// DataSetBuffer предназначен для обеспечения сетевой связи при выводе таблицы.
    /// После таблица в этом формате будет передана на клиентский узел, где будет
    /// использована для визуализации, печати, и т.д.\n
    /// Класс имеет методы для записи таблицы в буфер (Write...)
    /// и для чтения таблицы из буфера (Read...)
    /// </summary>
    public class AlfaDataSetBuffer : AlfaBuffer
    {
        AlfaStrArray columns = new AlfaStrArray();
        /// <summary>
        /// Parallel to columns, one type per column, and extended only by AddColumn.
        /// </summary>
        AlfaValueType[] valueTypes;
        AlfaDataSetInfo dsInfo;
        AlfaStrArray sortCols = new AlfaStrArray();
        string curSortColumn = "";
        SqlSortOrder sortOrder;
        bool bOverflow;
        int rowCount;
      
        public AlfaDataSetBuffer() : base(1024) { }

        public AlfaDataSetBuffer(Encoding anEncoding) : base(1024) 
        {
            this.encoding = anEncoding;
        }

        public AlfaDataSetBuffer(int aSize) : base(aSize) { }

        public AlfaDataSetBuffer(int aSize, Encoding anEncoding) : base(aSize) 
        {
            this.encoding = anEncoding; 
        }

        /// <summary>
        /// Copies mem into the buffer and rewinds, so reading starts at the header.
        /// </summary>
        public AlfaDataSetBuffer(byte[] mem) : base(mem.Length)
        {
            this.Put(mem);
            this.Position = 0;
        }

        /// <summary>Returns the rows count at the buffer.</summary>
        public int RowCount
        {
            get { return rowCount; }
            set { rowCount = value; }
        }

        /// <summary>Container for informations about data that stored in a dataset.</summary>
        public AlfaDataSetInfo Info
        {
            get { return this.dsInfo; }
            set { this.dsInfo = value; }
        }

        /// <summary> Container for  storing columns names.</summary>
        /// <returns> Array of column names.</returns>
         public AlfaStrArray Columns
        {
            get { return this.columns; }
        }

        public AlfaStrArray SortColumns
        {
            get { return this.sortCols; }
        }

        /// <summary>Returns the columns names that are used for data selection.</summary>
        public string CurrentSortColumn
        {
            get { return this.curSortColumn; }
            set { this.curSortColumn = value; }
        }

        /// <summary>Contains the sort order for current sort columns.</summary>
        public SqlSortOrder SortOrder
        {
            get { return this.sortOrder; }
            set { this.sortOrder = value; }
        }

        /// <summary>This property indicates that the rows count exceeded the MaxRowReturns.</summary>
        public bool Overflow
        {
            get { return this.bOverflow; }
            set { this.bOverflow = value; }
        }

        /// <summary> This method add column to the data set. The order of values adding is very
        /// important, because AlfaDataRow.Value indexer with number uses index in 
        /// sequential order of values addition, started from 0.
        /// </summary>
        /// <param name="aName">Object memberColumn name.</param>
        /// <param name="aType">Kind of column valueTypes.</param>
        public void AddColumn(string aName, AlfaValueType aType)
        {
            this.columns.Add(aName);
            if (this.valueTypes == null)
            {
                this.valueTypes = new AlfaValueType[1];
                this.valueTypes[0] = aType;
            }
            else
            {
                AlfaValueType[] m = this.valueTypes;
                this.valueTypes = new AlfaValueType[this.columns.Count];
                for (int i = 0;i < m.Length; i++)
                {
                    this.valueTypes[i] = m[i];
                }
                this.valueTypes[this.valueTypes.Length - 1] = aType;
            }
        }

        /// <summary> Writes main data set information to the beginning of the buffer.</summary>
        public void WriteDataSetHeader()
        {
            // Writes from position 0, so it has to be called before any row is written. RowCount
            // must also be set first, because it is stored here.
            this.Position = 0;
            columns.PutIntoBuffer(this);
            this.sortCols.PutIntoBuffer(this);
            if (valueTypes == null)
            {
                this.Put(0);
            }
            else
            {
                this.Put((int)valueTypes.Length);
                for (int i=0;i<valueTypes.Length;i++)
                {
                    // Each type is stored as one byte, so AlfaValueType values must fit in 0..255.
                    this.Put((byte)valueTypes[i]);
                }
            }

            if (dsInfo == null)
            {
                this.Put(false);
            }
            else
            {
                this.Put(true);
                dsInfo.PutIntoBuffer(this);
            }

            // These trailing fields must stay in the same order as ReadDataSetHeader reads them.
            this.Put(this.curSortColumn);
            this.Put((int)sortOrder);
            this.Put(bOverflow);
            this.Put(rowCount);
        }
        
        /// <summary> Writes a header of data row to the end of the dataset buffer</summary>
        /// <param name="aRef">Referense ot the object represented by the data row.</param>
        /// <param name="mandate">Mandat of the referenced object.</param>
        public void WriteRowHeader(string aRef, int mandate)
        {
            // A row is laid out as reference, mandate, one tagged value per column, stereotype,
            // then data-quality severity and score. ReadRow expects exactly this order.
            this.Put(aRef);
            this.Put(mandate);
        }

        /// <summary>Writes the value header for the string value to the end of the dataset buffer</summary>
        /// <param name="aType">Value type.</param>
        /// <param name="aVal">Value.</param>
        public void WriteRowValue(AlfaValueType aType, string aVal)
        {
            // Null and empty strings are both sent as VtInvalid, so an empty string reads back as
            // an undefined value.
            if (string.IsNullOrEmpty(aVal))
            {
				this.Put((byte)AlfaValueType.Unknown);
			}
			else
            { 
				this.Put((byte)aType);
				this.Put(aVal);
			}
        }

        /// <summary>Writes the value header for the integer value to the end of the dataset buffer</summary>
        /// <param name="aType">Value type.</param>
        /// <param name="aVal">Value.</param>
        public void WriteRowValue(AlfaValueType aType, int aVal)
        {
            // int.MinValue is the undefined sentinel, so it cannot be sent as a real value. The
            // same applies to double.MinValue and DateTime.MinValue below.
            if (aVal == int.MinValue) // Undefined
            {
                this.Put((byte)AlfaValueType.Unknown);
                return;
            }
            this.Put((byte)aType);
            this.Put(aVal);
        }

        /// <summary>Writes the value header for the floating point value to the end of the dataset buffer</summary>
        /// <param name="aType">Value type.</param>
        /// <param name="aVal">Value.</param>
        public void WriteRowValue(AlfaValueType aType, double aVal)
        {
            if (aVal == double.MinValue) // Undefined
            {
                this.Put((byte)AlfaValueType.Unknown);
                return;
            }
            this.Put((byte)aType);
            this.Put(aVal);
        }

        /// <summary>Writes the value header for the date value to the end of the dataset buffer</summary>
        /// <param name="aType">Value type.</param>
        /// <param name="aVal">Value.</param>
        public void WriteRowValue(AlfaValueType aType, DateTime aVal)
        {
            if (aVal == DateTime.MinValue)// Undefined
            {
                this.Put((byte)AlfaValueType.Unknown);
                return;
            }
            this.Put((byte)aType);
            // Only Ticks are stored, so DateTimeKind is lost; the reader builds the value with
            // Kind Unspecified.
            this.Put(aVal.Ticks);
        }

        /// <summary>Writes the value header for the boolean value to the end of the dataset buffer</summary>
        /// <param name="aType">Value type.</param>
        /// <param name="aVal">Value.</param>
        public void WriteRowValue(AlfaValueType aType, bool aVal)
        {
            // For booleans, "undefined" is signalled by the type argument, not by the value.
            if (aType == AlfaValueType.Unknown) // Undefined
            {
                this.Put((byte)AlfaValueType.Unknown);
                return;
            }
            this.Put((byte)aType);
            this.Put(aVal);
        }

        /// <summary>Writes the value header for the value of the binary data type to the end of the dataset buffer</summary>
        /// <param name="aType">Value type.</param>
        /// <param name="aVal">Value.</param>
        public void WriteRowValue(AlfaValueType aType, byte[] aVal)
        {
            if (aVal == null)
            {
                this.Put((byte)AlfaValueType.Unknown);
                return;
            }
            this.Put((byte)aType);
            this.Put(aVal.Length);
            this.Put(aVal);
        }

        /// <summary>Writes the stereotype value (see AlfaStereotypes) to the end of the dataset buffer</summary>
        /// <param name="aStereotype">AlfaStereotypes value.</param>
        public void WriteRowSterotype(int aStereotype)
        {
            // Written after all column values of the row.
            this.Put(aStereotype);
        }

        public void WriteRowDataQuality(string severity, int score)
        {
            this.Put(severity);
            this.Put(score);
        }

        /// <summary>Reads the whole dataset from the buffer</summary>
        public AlfaDataSet ReadDataSet()
        {
            // First create a dataset.
            AlfaDataSet ds = new AlfaDataSet();

            // Second create data rows within the dataset.
            ds.CreateRows(rowCount);

            // Next read the dataset's meta data.
            ReadDataSetHeader(ds);

            // Next read the rows.
            for (int i = 0; i < rowCount; i++)
            {
                // By this point rowCount holds the count read from the header.
                this.ReadRow(ds);
            }
            return ds;
        }

       /// <summary>Reads a dataset's meta data from the buffer</summary>
        /// <param name="ds">The dataset that receives the meta data.</param>
        public void ReadDataSetHeader(AlfaDataSet ds)
        {
            // Header reading always starts at position 0, mirroring WriteDataSetHeader.
            this.Position = 0;
            ds.Columns.GetFromBuffer(this);
            ds.SortColumns.GetFromBuffer(this);
            int nTypes = this.GetInt();
            // More types than columns is rejected. A count of 0 leaves ds.ValueTypes unchanged.
            if (nTypes < 0 || nTypes > ds.Columns.Count)
            {
                throw new AlfaCoreException(Tr.Translate("The number of value types in the dataset buffer is out of range."));
            }
            if (nTypes > 0)
            {
                AlfaValueType[] alfaTypes = new AlfaValueType[nTypes];

                 for (int i=0;i<nTypes;i++)
                {
                    AlfaValueType valueType = (AlfaValueType)this.GetByte();
                    alfaTypes[i] = valueType;
                }
                ds.ValueTypes = alfaTypes;

            }

            if (this.GetBoolean())
            {
                ds.Info = new AlfaDataSetInfo();
                ds.Info.GetFromBuffer(this,0);
            }

            ds.CurrentSortColumn = this.GetString();
            ds.SortOrder = (SqlSortOrder)this.GetInt();
            ds.Overflow = this.GetBoolean();
            rowCount = this.GetInt();
        }

        /// <summary>Reads a single row from the buffer</summary>
        /// <param name="ds">The dataset that receives the row.</param>
        public void ReadRow(AlfaDataSet ds)
        {
            // The row is added before its values are read, so a read failure leaves a partial row
            // in ds.Rows.
            AlfaDataSetRow dsRow = new AlfaDataSetRow(ds.Columns.Count);
             ds.Rows.Add(dsRow);
            dsRow.Reference = new AlfaReference(this.GetString());
            dsRow.Mandates = this.GetInt();

            for (int i=0;i<ds.Columns.Count;i++)
            {
                // The tag byte decides which payload follows. The value object is made from the
                // column's declared type, not from the tag.
                AlfaValueType vt = (AlfaValueType)this.GetByte();
				AlfaValue value = AlfaValue.MakeValue(ds.ValueTypes[i]);
				dsRow.Values.Add(value);
                
                switch (vt)
                {
					// An undefined value has no payload after its tag and stays as MakeValue
					// created it.
					case AlfaValueType.Unknown:
                        break;
					case AlfaValueType.Bindata:
                        break;
					case AlfaValueType.VtMetaClass:
                        break;
					case AlfaValueType.VtMetaStruct:
                        break;
					case AlfaValueType.Enum:
						value.Set(this.GetString());
						break;
					case AlfaValueType.VtMetaProp:
						value.Set(this.GetString());
						break;
					case AlfaValueType.String:
						value.Set(this.GetString());
						break;
					case AlfaValueType.Url:
                        ((AlfaUrlValue)value).SetFromText(this.GetString());
                        break;
					case AlfaValueType.Email:
                        ((AlfaEmailValue)value).SetFromText(this.GetString());
                        break;
					case AlfaValueType.SingleRelation:
                        AlfaReference dr = new AlfaReference(this.GetString());
                        value.Set(dr);
                        break;
					case AlfaValueType.Integer:
                        value.Set(this.GetInt());
                        break;
					case AlfaValueType.Real:
                        value.Set(this.GetDouble());
                        break;
					case AlfaValueType.Boolean:
                        value.Set(this.GetBoolean());
                        break;
					case AlfaValueType.Date:
					case AlfaValueType.DateTime:
					case AlfaValueType.Time:
						long vTicks = this.GetLong();
                        // Rebuilt from ticks with Kind Unspecified.
                        DateTime dtDate = new DateTime(vTicks);
						value.Set(dtDate);
						break;
					case AlfaValueType.Reference:
                        // Object payloads are length-prefixed; a negative length is rejected
                        // before any bytes are read.
                        int chunkSize = this.GetInt();
                        if (chunkSize < 0)
                        {
                            throw new AlfaCoreException(Tr.Translate("The chunk size in the dataset buffer is out of range."));
                        }
                        byte[] chuncBytes = this.GetBytes(chunkSize);
                        value.Set((object)chuncBytes);
                        break;
                }

            }
            // Stereotype and data-quality fields follow the last column value, in the order the
            // Write methods put them.
            int mask = this.GetInt(); // Stereotype
            dsRow.Stereotype = mask;

            dsRow.DataQualityMaxSeverity = this.GetString();
            dsRow.DataQualityScore = this.GetInt();
        }
    }
}
