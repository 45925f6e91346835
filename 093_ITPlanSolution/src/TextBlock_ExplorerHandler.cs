/*
 * Lists text blocks in the explorer by running SQL directly against the model source rather than
 * through AlfaSql. The root shows every text block that is not a child in TEXTBLOCKASSOC, followed
 * by all HTML style sheets. Any deeper node shows the blocks associated with it as owner, in
 * association position order. Every node is marked expandable, so a branch ends only when its
 * query returns no rows.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
    public class TextBlock_ExplorerHandler : AlfaExecutable
    {
        #region Public Methods

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                string sql = "";
                AlfaDataSet dSet = null;
                // At the root the two result sets are appended in turn, so blocks come before
                // style sheets.
                if (aNode.Level == 0)
                {
                    // Выбрать все корневые текстовые блоки
                    sql = "SELECT REFSTR, NAME FROM TEXTBLOCK WHERE REFSTR NOT IN (SELECT TEXTBLOCK FROM TEXTBLOCKASSOC) ORDER BY NAME";
                    dSet = Cntx.ModelSource.GetDataSetSql(sql);
                    for (int i = 0; i < dSet.Count; i++)
                    {
                        AlfaReference itemRef = dSet.GetReference(i, "REFSTR");
                        string name = dSet.GetString(i, "NAME");
                        // Nodes are created from a reference and name only, without a stereotype
                        // argument.
                        aNode.CreateNode(new AlfaRefImage(itemRef, name)).CanHaveNodes = true;
                    }
                    // Выбрать все таблицы стилей для HTML элементов 
                    sql = "SELECT REFSTR, NAME FROM TEXTBLOCKCSS ORDER BY NAME";
                    dSet = Cntx.ModelSource.GetDataSetSql(sql);
                    for (int i = 0; i < dSet.Count; i++)
                    {
                        AlfaReference itemRef = dSet.GetReference(i, "REFSTR");
                        string name = dSet.GetString(i, "NAME");
                        // Style sheet nodes are expandable too; expanding one runs the owner query
                        // below with the style sheet's reference.
                        aNode.CreateNode(new AlfaRefImage(itemRef, name)).CanHaveNodes = true;
                    }
                }
                else
                {
                    // Для текстового блока получить список дочерних объектов
                    sql =
                        "SELECT TB.REFSTR aRef, TB.NAME aName FROM TEXTBLOCK TB, TEXTBLOCKASSOC ASSOC WHERE TB.REFSTR = ASSOC.TEXTBLOCK AND ASSOC.OWNER = '{0}' ORDER BY ASSOC.POSITION";
                        // string.Format places the node reference inside the quoted OWNER value;
                        // the loop reads the columns through the aliases aRef and aName.
                        sql = string.Format(sql, aNode.Reference);
                    dSet = Cntx.ModelSource.GetDataSetSql(sql);
                    for (int i = 0; i < dSet.Count; i++)
                    {
                        AlfaReference itemRef = dSet.GetReference(i, "aRef");
                        string name = dSet.GetString(i, "aName");
                        aNode.CreateNode(new AlfaRefImage(itemRef, name)).CanHaveNodes = true;
                    }
                }
            }
            catch (Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }

        #endregion //Public Methods
    }
}
