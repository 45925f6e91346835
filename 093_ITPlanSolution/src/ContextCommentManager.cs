/*
 * Loads the comments stored as ContextComment instances for one base object, copies them into
 * matching dataset rows, and writes edited row comments back. Init must run first, because it sets
 * the base object and loads the comments that AddCommentValues reads and that
 * SetCommentsFromDataSet uses as the owner of new comments. The dataset keeps the comment text in
 * the Comment column and the comment instance reference in the column right after it.
 */
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class ContextCommentManager
	{ 
        public IAlfaContext Cntx {get; set;}
        AlfaDataSet? dsComments = null;
        public const string CommentColumn = "Comment";
        AlfaReference baseObject = AlfaReference.Empty;

        public ContextCommentManager(IAlfaContext aCntx)
        {
            Cntx = aCntx;
        }

        public void Init(AlfaReference aBaseObj)
        {
            baseObject = aBaseObj;
            dsComments = null;
            // An empty base object leaves dsComments null, so AddCommentValues then does nothing.
            if (!aBaseObj.IsEmpty)
                LoadComments();
        }

        void LoadComments()
        {
            var dm = new AlfaSql("ContextComment", "ContextObject,Comment");
            dm.Where = "BaseObject = " + baseObject.ToSqlString();

            dsComments = Cntx.GetDataSet(dm);
        }

        public void AddCommentValues(AlfaDataSet ds, Hashtable mtRowHash)
        {
            if (dsComments == null)
                return;

            int sourceCI = ds.GetColIndex(CommentColumn);
            if (sourceCI == -1)
                return;

            for (int doc=0; doc < dsComments.Count; doc++)
            {
                var comRef = dsComments[doc].Reference;
                var objectRef = dsComments.GetReference(doc,"ContextObject");
                var commentStr = dsComments.GetString(doc, CommentColumn);

                // Rows are found by the context object reference, so a comment whose object has no
                // entry in mtRowHash is skipped.
                var mtRow = mtRowHash[objectRef] as AlfaDataSetRow;
                if (mtRow != null)
                {
                    mtRow[sourceCI].Set(commentStr);
                    // Keeping the comment reference beside the text lets a later save update that
                    // instance instead of creating a second one.
                    mtRow[sourceCI + 1].Set(comRef);
                }
            }

        }

        public void SetCommentsFromDataSet(AlfaDataSet ds)
        {
            int sourceCI = ds.GetColIndex(CommentColumn);
            if (sourceCI == -1)
                return;
            // One CommentValue is reused for every row, and each of its row-specific fields is
            // overwritten before each Update.
            var cv = new CommentValue();
            cv.BaseObject = baseObject;

            for (int rootIndex = 0; rootIndex < ds.Count; rootIndex++)
            {
                var row = ds[rootIndex];
                // Rows below the top are reached only through their root's GetAllChildRows walk.
                if (row.Parent != null)
                    continue; //only from the top

                var rows = new AlfaDataSetRowArray();
                row.GetAllChildRows(rows);
                for (int rIndex = 0; rIndex < rows.Count; rIndex++)
                {
                    var mtRow = rows[rIndex];
                    // Rows with no reference, a negative instance id or no changes are not saved.
                    if (mtRow.Reference.IsEmpty || mtRow.Reference.InstanceId < 0 || !mtRow.Changed)
                        continue;

                    cv.ContextObject = mtRow.Reference;
                    cv.Comment = mtRow.GetString(sourceCI, true);
                    cv.Reference = mtRow.GetReference(sourceCI+1);
                    cv.Update(Cntx);
                }
            }
        }

        public class CommentValue
        {
            public AlfaReference Reference { get; set; } = AlfaReference.Empty;
            public AlfaReference BaseObject { get; set; } = AlfaReference.Empty;
            public AlfaReference ContextObject { get; set; } = AlfaReference.Empty;
            public string Comment { get; set; } = "";

            public void PutInitProperties(IAlfaContext aCntx)
            {
                aCntx.PutValue(Reference, "BaseObject", BaseObject);
                aCntx.PutValue(Reference, "ContextObject", ContextObject);
            }

            public void PutValue(IAlfaContext aCntx)
            {
                aCntx.PutValue(Reference, CommentColumn, Comment);
            }

            /// <summary>
            /// A non-empty comment updates the known instance, or creates one and sets its base and
            /// context object first. An empty comment deletes an existing instance and clears
            /// Reference, and with no reference nothing happens.
            /// </summary>
            public void Update(IAlfaContext aCntx)
            {
                if (!string.IsNullOrEmpty(Comment))
                {
                    if (!Reference.IsEmpty)
                        aCntx.GetInstanceForUpdate(Reference);
                    else
                    {
                        var inst = aCntx.CreateInstance("ContextComment");
                        Reference = inst.Reference;
                        PutInitProperties(aCntx);
                    }
                    PutValue(aCntx);
                }
                else if (!Reference.IsEmpty)
                {
                    aCntx.DeleteInstance(Reference);
                    Reference = AlfaReference.Empty;
                }
            }
        }
    }


}
