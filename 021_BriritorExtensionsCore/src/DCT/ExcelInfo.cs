/*
 * ExcelDataSet pairs an AlfaDataSet from DataSetManager.CreateAlfaReferenceDataSet with validation
 * and visibility flags, and ExcelDataSetArray is a plain list of them with nothing added.
 * ExcelInfo gathers a FlexCel XlsFile, row data, data sets, several references, an import status
 * and a status-detail list in one object that callers fill.
 */
using System.Collections.Generic;
using FlexCel.XlsAdapter;
using AlfaCore;
using QuanoLix;

#nullable enable

namespace Briritor.Extensions.Core.DCT
{
    public class ExcelDataSet
    {
        public AlfaDataSet ds { get; set; }

        public bool DataValidation { get; set; }
        public bool Visible { get; set; }

        public ExcelDataSet()
        {
            ds = DataSetManager.CreateAlfaReferenceDataSet();
        }
    }

    public class ExcelDataSetArray : List<ExcelDataSet>
    {
        public ExcelDataSetArray()
        {
        }
    }


    public class ExcelInfo
    {
        public ExcelInfo()
        {
            // Only StatusDetails is created here; all other members keep their default values
            // until a caller sets them.
            StatusDetails = new DCTStatusDetailArray();
        }

        public ExcelData? ExcelData;
        public ExcelData? AllExcelData;
        public string RuntimeTemplateReference { get; set; }

        public AlfaDataSetArray? ExcelSheets { get; set; }

        public AlfaReference? RTTReference { get; set; }
        public AlfaReference? DCTReference { get; set; }
        public AlfaReference? Event { get; set; }

        public AlfaDataSet dsExport { get; set; }
        public AlfaDataSet dsDCTDRef { get; set; }
        public AlfaReference? IDOCReference { get; set; }
        public AlfaReference? DCTUploadFile { get; set; }

        public XlsFile xls { get; set; }

        public ImportStatus iStatus { get; set; }

        public DCTStatusDetailArray StatusDetails { get; set; }
    }
}
