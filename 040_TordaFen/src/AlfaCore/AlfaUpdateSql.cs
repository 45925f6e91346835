using System;
using System.IO;
using System.Text;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// AlfaUpdateSql performs an SQL Update statement on the specified class: the records found
    /// by Where get the assignments of Update, written with property names, for example
    /// <code>
    ///   AlfaUpdateSql upd = new AlfaUpdateSql("Workflow");
    ///   upd.Where = "REFSTR CONTAINS 'xyz'";
    ///   upd.Update = "Locker = NULL, State = 'Done'";
    /// </code>
    /// </summary>
    public class AlfaUpdateSql : AlfaSql
    {
        /// <summary>
        /// Comma-separated assignments "Property = value"; the values are SQL literals.
        /// </summary>
        protected string update = "";

        /// <summary>
        /// Whether the update must make sure the object has not been edited by someone else while
        /// the caller was working on it. True by default; callers that overwrite a value regardless
        /// of concurrent edits (bookmark order, mandate flags) set it to false.
        /// </summary>
        public bool StrongCheck { get; set; } = true;

        internal AlfaUpdateSql()
        {
            type = SqlObjectType.Update;
        }

        public AlfaUpdateSql(string aClassName)
        {
            type = SqlObjectType.Update;
            findClass = aClassName;
        }

        public string Update
        {
            get
            {
                return update;
            }
            set
            {
                update = value ?? "";
            }
        }

        /// <summary>
        /// The SET clause of the statement: every assignment of Update with the property name
        /// replaced by its column name in aClass (the name stays as written when the class has no
        /// such property). Commas and equal signs inside quotes or brackets belong to the value.
        /// </summary>
        public string GetUpdateText(AlfaClass aClass)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string assignment in SplitTopLevel(update, ','))
            {
                string item = assignment.Trim();
                if (item.Length == 0)
                {
                    continue;
                }
                int eq = item.IndexOf('=');
                if (eq <= 0)
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid update assignment '{0}'."), item));
                }
                string propName = item.Substring(0, eq).Trim();
                string value = item.Substring(eq + 1).Trim();
                string column = propName;
                AlfaProperty prop = aClass != null ? aClass.GetProperty(propName) : null;
                if (prop != null && !string.IsNullOrEmpty(prop.TechNameDefault))
                {
                    column = prop.TechNameDefault;
                }
                sb.Append(sb.Length == 0 ? "SET " : ", ");
                sb.Append(column).Append(" = ").Append(value);
            }
            return sb.ToString();
        }

        private static System.Collections.Generic.List<string> SplitTopLevel(string aText, char aSeparator)
        {
            var ret = new System.Collections.Generic.List<string>();
            int depth = 0;
            bool bInQuotes = false;
            int start = 0;
            for (int i = 0; i < aText.Length; i++)
            {
                char c = aText[i];
                if (c == '\'')
                {
                    // '' inside a literal toggles twice and so keeps the literal open.
                    bInQuotes = !bInQuotes;
                }
                else if (!bInQuotes && c == '(')
                {
                    depth++;
                }
                else if (!bInQuotes && c == ')' && depth > 0)
                {
                    depth--;
                }
                else if (!bInQuotes && depth == 0 && c == aSeparator)
                {
                    ret.Add(aText.Substring(start, i - start));
                    start = i + 1;
                }
            }
            ret.Add(aText.Substring(start));
            return ret;
        }

        public override void PutIntoStream(BinaryWriter aWriter)
        {
            base.PutIntoStream(aWriter);
            // The assignments follow the base fields, and every reader must take them in this
            // same position.
            aWriter.Write(update);
        }

        public override void GetFromStream(BinaryReader aReader)
        {
            base.GetFromStream(aReader);
            update = aReader.ReadString();
        }

        public override void PutIntoBuffer(QuanoLix.AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            aBuffer.Put(update);
        }

        public override void GetFromBuffer(QuanoLix.AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            update = aBuffer.GetString();
        }
    }
}
