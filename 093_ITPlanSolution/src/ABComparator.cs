/*
 * Builds the rows of a version-comparison tree for a TreeList. Each Compare method adds one
 * category row under aMainRow, with the translated title in cell 0 and aCategoryInfo as its
 * RowInfo. It then adds one child row per item of the first data set, holding that item's
 * reference and a display name in cell 1. Cell 2 gets "x" when the second data set has a matching
 * item. The methods share no state and can be called in any order. Each one adds nothing at all
 * when its first data set is empty.
 */
using System;
using System.Data;

using AlfaCore;
using QuanoLix;

using ZendeLin;

namespace ITPlanSolution
{
    public class ABComparator
    {
        //-------------------------------------------------------------
        //-------------------- BusinessSupport ------------------------

        /// <summary>
        /// Подготовка dataset-а сравнения поддержки бизнес-процессами для TreeList
        /// </summary>
        public static void CompareBusinessSupport(IAlfaContext aCntx, AlfaDataSetRow aMainRow, AlfaDataSet dsBS1, AlfaDataSet dsBS2, AlfaDataSet dsProcess, AlfaDataSet dsOrgas, AlfaDataSet dsProduct, AlfaDataSetRowInfo aCategoryInfo)
        {
            // An empty first set returns before any row is created, so the tree never shows an
            // empty "Business Support" heading.
            if (dsBS1.Count == 0) return;

            // Support links whose own class has this id get their ObjectState appended to the
            // display name below.
            int campaignBSclass = aCntx.GetClassId("BusinessSupport");

            AlfaDataSetRow aTreeRow = aMainRow.CreateSubRow();
            aTreeRow[0].Set(SolTr.Translate("Business Support"));
            aTreeRow.RowInfo = aCategoryInfo;

            //перебираем все связи поддержки
            for (int i = 0; i < dsBS1.Count; i++)
            {
                AlfaDataSetRow aTreeRow2 = aTreeRow.CreateSubRow();
                aTreeRow2.Reference = dsBS1[i].Reference;

                // The Y side is looked up among organizations and products, and the X side among
                // processes; together they form the pair that identifies a link across versions.
                AlfaReference aYref = dsBS1.GetReference(i, "YObject");
                AlfaReference aXref = dsBS1.GetReference(i, "XObject");
                string sName = "";

                // Organizations are searched first and products only as a fallback; if neither
                // contains aYref, sName stays "" and only the process part is added.
                int resInd = dsOrgas.Rows.IndexOf(aYref);//сначала в организациях
                if (resInd >= 0)
                {
                    sName = dsOrgas.GetString(resInd, "Name");
                }
                else
                {//или среди продуктов
                    resInd = dsProduct.Rows.IndexOf(aYref);
                    if (resInd >= 0)
                    {
                        // Name and Version are joined with a space, so a product named "CRM" with
                        // version "2" yields "CRM 2".
                        sName = dsProduct.GetCombinedString(resInd, "Name,Version", " ", true);
                    }
                }

                resInd = dsProcess.Rows.IndexOf(aXref);
                if (resInd >= 0)
                {
                    // With an organization "Sales Dept" and a process with LevelID "1.2" and Name
                    // "Billing", this gives "Sales Dept / 1.2 Billing". If the Y side was not
                    // found, the result starts with " / ".
                    sName = sName + " / " + dsProcess.GetCombinedString(resInd, "LevelID,Name", " ", true);
                }
                if (dsBS1[i].Reference.ClassId == campaignBSclass)
                {
                    // For a link of that class, the name becomes "Sales Dept / 1.2 Billing
                    // (state)", where state is the link's ObjectState text.
                    sName = sName + " (" + dsBS1.GetString(i, "ObjectState") + ")";
                }
                aTreeRow2[1].Set(sName);


                //проверка, есть ли такая же связь во второй версии
                bool bResExists = false;
                // Links are matched by their YObject/XObject pair, not by the link's own
                // reference. A link in the second version with a different identity but the same
                // endpoints therefore still counts as present. The scan is linear for each row of
                // dsBS1, stopping at the first match.
                for (int j = 0; j < dsBS2.Count; j++)
                {
                    if (dsBS2.GetReference(j, "YObject").Equals(aYref) && dsBS2.GetReference(j, "XObject").Equals(aXref))
                    {
                        bResExists = true;
                        break;
                    }
                }
                // Cell 2 stays unset when there is no match, so a blank means "only in the first
                // version".
                if (bResExists) aTreeRow2[2].Set("x");
            }
        }

        //-------------------------------------------------------------
        //------------------------ для бизнес-сервисов ----------------

        /// <summary>
        /// Подготовка dataset-а сравнения бизнес-сервисов для TreeList
        /// </summary>
        public static void CompareBusinessServices(IAlfaContext aCntx, AlfaDataSetRow aMainRow, AlfaDataSet dsBSrv1, AlfaDataSet dsBSrv2, AlfaDataSetRowInfo aCategoryInfo)
        {
            // This method alone tolerates a null first set; both null and empty produce no
            // category row.
            if (dsBSrv1 == null || dsBSrv1.Count == 0) return;

            AlfaDataSetRow aTreeRow = aMainRow.CreateSubRow();
            aTreeRow[0].Set(SolTr.Translate("Business Services"));
            aTreeRow.RowInfo = aCategoryInfo;

            //перебираем все бизнес-сервисы
            for (int i = 0; i < dsBSrv1.Count; i++)
            {
                AlfaDataSetRow aTreeRow2 = aTreeRow.CreateSubRow();
                aTreeRow2.Reference = dsBSrv1[i].Reference;
                aTreeRow2[1].Set(dsBSrv1.GetString(i, "Name"));

                // If the second set is null or empty, every service row is added without an "x".
                if (dsBSrv2 != null && dsBSrv2.Count > 0)
                {
                    //сравниваем по функции бизнес-сервиса
                    AlfaReference aFunction = dsBSrv1.GetReference(i, "Function");
                    // Services are matched by the business function they serve rather than by
                    // their own reference, so differently identified services for the same
                    // function count as present. A null result means no row in dsBSrv2 has this
                    // Function value.
                    AlfaDataSetRow aResRow = dsBSrv2.FindRowByValue("Function", aFunction);
                    if (aResRow != null) aTreeRow2[2].Set("x");
                }
            }
        }

        //-------------------------------------------------------------
        //------------------------ для бизнес-данных ----------------

        /// <summary>
        /// Подготовка dataset-а сравнения Бизнес-входов/выходов для TreeList
        /// </summary>
        public static void CompareBusinessData(IAlfaContext aCntx, AlfaDataSetRow aMainRow, AlfaDataSet dsData1, AlfaDataSet dsData2, AlfaDataSetRowInfo aCategoryInfo)
        {
            // An empty first set adds no "Business Data" heading; dsData1 and dsData2 are
            // dereferenced without a null check.
            if (dsData1.Count == 0) return;

            AlfaDataSetRow aTreeRow = aMainRow.CreateSubRow();
            aTreeRow[0].Set(SolTr.Translate("Business Data"));
            aTreeRow.RowInfo = aCategoryInfo;

            //перебираем все бизнес-входы-выходы
            for (int i = 0; i < dsData1.Count; i++)
            {
                AlfaDataSetRow aTreeRow2 = aTreeRow.CreateSubRow();
                aTreeRow2.Reference = dsData1[i].Reference;
                // The display name is Name and Version joined by a space, as for products in
                // CompareBusinessSupport.
                aTreeRow2[1].Set(dsData1.GetCombinedString(i, "Name,Version", " ", true));

                // Presence is by identical reference: IndexOf returns -1 when the second version
                // has no row with this object.
                if (dsData2.Rows.IndexOf(dsData1[i].Reference) != -1)//есть элемент с этой же ссылкой
                    aTreeRow2[2].Set("x");
            }
        }

        //-------------------------------------------------------------
        //------------------------ для организаций --------------------

        /// <summary>
        /// Подготовка dataset-а сравнения организаций для TreeList
        /// </summary>
        public static void CompareOrganizations(IAlfaContext aCntx, AlfaDataSetRow aMainRow, AlfaDataSet ds1, AlfaDataSet ds2, AlfaDataSetRowInfo aCategoryInfo)
        {
            // An empty first set adds no heading.
            if (ds1.Count == 0) return;

            AlfaDataSetRow aTreeRow = aMainRow.CreateSubRow();
            aTreeRow[0].Set(SolTr.Translate("Supported Organizations"));
            aTreeRow.RowInfo = aCategoryInfo;

            //перебираем все организации первой версии
            for (int i = 0; i < ds1.Count; i++)
            {
                AlfaDataSetRow aTreeRow2 = aTreeRow.CreateSubRow();
                aTreeRow2.Reference = ds1[i].Reference;
                // A single column is passed, so the display name is just the organization's Name.
                aTreeRow2[1].Set(ds1.GetCombinedString(i, "Name", " ", true));

                // Organizations are the same when their references are equal.
                if (ds2.Rows.IndexOf(ds1[i].Reference) != -1)//есть эта же организация
                    aTreeRow2[2].Set("x");
            }
        }

        //-------------------------------------------------------------
        //------------------------ для бизнес-функций ------------------

        /// <summary>
        /// Подготовка dataset-а сравнения бизнес-функций для TreeList
        /// </summary>
        public static void CompareBusinessFunctions(IAlfaContext aCntx, AlfaDataSetRow aMainRow, AlfaDataSet ds1, AlfaDataSet ds2, AlfaDataSetRowInfo aCategoryInfo)
        {
            // An empty first set adds no heading.
            if (ds1.Count == 0) return;

            AlfaDataSetRow aTreeRow = aMainRow.CreateSubRow();
            aTreeRow[0].Set(SolTr.Translate("Supported Business Functions"));
            aTreeRow.RowInfo = aCategoryInfo;

            //перебираем все бизнес-функции первой версии
            for (int i = 0; i < ds1.Count; i++)
            {
                AlfaDataSetRow aTreeRow2 = aTreeRow.CreateSubRow();
                aTreeRow2.Reference = ds1[i].Reference;
                aTreeRow2[1].Set(ds1.GetCombinedString(i, "Name", " ", true));

                // Business functions are compared by reference, as organizations are.
                if (ds2.Rows.IndexOf(ds1[i].Reference) != -1)//есть эта же бизнес-функция
                    aTreeRow2[2].Set("x");
            }
        }

        //-------------------------------------------------------------
        //------------------------ для бизнес-процессов ----------------

        /// <summary>
        /// Подготовка dataset-а сравнения бизнес-процессов для TreeList
        /// </summary>
        public static void CompareBusinessProcesses(IAlfaContext aCntx, AlfaDataSetRow aMainRow, AlfaDataSet ds1, AlfaDataSet ds2, AlfaDataSetRowInfo aCategoryInfo)
        {
            // An empty first set adds no heading.
            if (ds1.Count == 0) return;

            AlfaDataSetRow aTreeRow = aMainRow.CreateSubRow();
            aTreeRow[0].Set(SolTr.Translate("Supported Business Processes"));
            aTreeRow.RowInfo = aCategoryInfo;

            //перебираем все бизнес-процессы первой версии
            for (int i = 0; i < ds1.Count; i++)
            {
                AlfaDataSetRow aTreeRow2 = aTreeRow.CreateSubRow();
                aTreeRow2.Reference = ds1[i].Reference;
                // The LevelID prefix orders and identifies the process in the display, e.g. "1.2
                // Billing".
                aTreeRow2[1].Set(ds1.GetCombinedString(i, "LevelID,Name", " ", true));

                // Process presence is by equal reference, unlike CompareBusinessSupport, which
                // matches on the process together with its supporter.
                if (ds2.Rows.IndexOf(ds1[i].Reference) != -1)//есть этот же бизнес-процесс
                    aTreeRow2[2].Set("x");
            }
        }

        //-------------------------------------------------------------
        //------------------------ для маркет-продуктов ----------------

        /// <summary>
        /// Подготовка dataset-а сравнения маркет-продуктов для TreeList
        /// </summary>
        public static void CompareBusinessProducts(IAlfaContext aCntx, AlfaDataSetRow aMainRow, AlfaDataSet ds1, AlfaDataSet ds2, AlfaDataSetRowInfo aCategoryInfo)
        {
            // An empty first set adds no "Supported Market Products" heading.
            if (ds1.Count == 0) return;

            AlfaDataSetRow aTreeRow = aMainRow.CreateSubRow();
            aTreeRow[0].Set(SolTr.Translate("Supported Market Products"));
            aTreeRow.RowInfo = aCategoryInfo;

            //перебираем все маркет-продукты первой версии
            for (int i = 0; i < ds1.Count; i++)
            {
                AlfaDataSetRow aTreeRow2 = aTreeRow.CreateSubRow();
                aTreeRow2.Reference = ds1[i].Reference;
                // The display name is Name and Version joined by a space, e.g. "CRM 2".
                aTreeRow2[1].Set(ds1.GetCombinedString(i, "Name,Version", " ", true));

                // Products match only when the reference is equal. Another version of the same
                // product is a different object and leaves cell 2 blank.
                if (ds2.Rows.IndexOf(ds1[i].Reference) != -1)//есть этот же маркет-продукт
                    aTreeRow2[2].Set("x");
            }
        }

    }
}
