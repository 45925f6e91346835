/*
 * Builds the dataset for exporting automatic instance translations. It runs one SQL query that
 * joins the auto-translation table, the translation vocabulary and the class table. It then turns
 * each row's integer culture id into a culture name in the TO_CULTURE column.
 */
using System;
using QuanoLix.Utilities;

namespace ITPlanSolution
{
    [AlfaCore.AlfaClass("ADIF_ExportHandler")]
    public class ADIF_AutomatedTranslationsExport : AlfaCore.AlfaExecutable
    {
        public ADIF_AutomatedTranslationsExport() : base() { }

        [AlfaCore.AlfaMethod("ADIF_ExportHandler", "OnProcess")]
        public AlfaCore.AlfaDataSet OnProcessEntry(AlfaCore.ADIF_Export anExport, AlfaCore.ADIF_ExportEntry anEntry)
        {
            AlfaCore.AlfaDatabase db = anExport.Database;

            // Each row describes one translated property of one referenced instance. TO_CULTURE
            // starts as the '-' placeholder and is filled in by the loop below.
            string query = " SELECT C.CLASSNAME AS CLASS_NAME, A.A_REF AS INSTANCE_REFERENCE, A.PROP_NAME AS PROPERTY_NAME, ";

            query += " A.CULTURE AS TO_CULTURE_INT, '-' TO_CULTURE, ";

            // When the instance's culture equals the vocabulary entry's target culture, ORIGINAL
            // and TRANSLATION are taken as stored. Otherwise the two texts are swapped, so the
            // pair is read from the other side.
            query += " CASE WHEN A.CULTURE = B.TO_CULTURE THEN B.ORIGINAL ELSE B.TRANSLATION END ORIGINAL,";
            query += " CASE WHEN A.CULTURE = B.TO_CULTURE THEN B.TRANSLATION ELSE B.ORIGINAL END TRANSLATION";
            query += " , IS_RICH_TEXT";

            query += " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOCABULARY B, ALFACLASS C ";
            query += " WHERE A.A_TR_REF = B.REFSTR AND A.A_REF IS NOT NULL AND C.CLASSID = A.A_CLASS_ID ";
            query += " AND B.TRANSLATION IS NOT NULL AND B.ORIGINAL IS NOT NULL ";
            query += " ORDER BY A.A_CLASS_ID, A.A_REF ";

            AlfaCore.AlfaDataSet ds = db.GetDataSet(query);
            for(int i = 0; i < ds.Count; i++)
            {
                // A failing row, for example one whose integer is not a known culture id, is only
                // logged. That row keeps '-' as TO_CULTURE and the loop goes on.
                try
                {
                    QuanoLix.AlfaReference aRef = ds.GetReference(i, "INSTANCE_REFERENCE");

                    string cultId = System.Globalization.CultureInfo.GetCultureInfo(ds.GetInt(i, "TO_CULTURE_INT")).Name;
                    ds.PutValue(i, "TO_CULTURE", cultId);
                }
                catch(Exception exc)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, exc.Message, exc);
                }
            }
            return ds;
        }
    }
}
