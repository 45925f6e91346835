/*
 * Holds two kinds of audit data: one recorded change, and the audit settings for one class.
 * AuditObject pairs either an instance or a copied relation with the operation and user name, plus
 * free-text image, body and comments fields and a list of context values. ClassAudit stores
 * per-class settings: image, audited and context property lists, the audited operations and an
 * on/off flag. ReadXml fills these settings from the attributes of one XML element.
 */
using System;
using QuanoLix;
using System.Xml;

namespace AlfaCore
{
    /// <summary>
    /// One recorded change, made either to an instance or to a relation.
    /// </summary>
    public class AuditObject
    {
        /// <summary>
        /// Set by the instance constructor and by the Instance setter; null when the record was
        /// built from a relation.
        /// </summary>
        private AlfaInstance instance;
        /// <summary>
        /// No setter exists, so only the relation constructor fills this; it stays null for
        /// instance records.
        /// </summary>
        private AlfaRelation relation;
        private AuditOperation operation;
        /// <summary>
        /// The string fields start as empty strings, so readers of a new record get "" rather than
        /// null until a setter runs.
        /// </summary>
        private string userName = "";
        private string image = "";
        /// <summary>
        /// Each record gets its own list, which callers fill in place through the read-only Context
        /// property.
        /// </summary>
        private AlfaStrArray context = new AlfaStrArray();
        private string body = "";
        private string comments = "";

        public AuditObject(AlfaInstance anInst, string aUserName, AuditOperation anOper)
        {
            // The instance reference is stored as given, unlike the relation constructor, so
            // changes to that instance show through this record.
            instance = anInst;
            userName = aUserName;
            operation = anOper;
        }

        public AuditObject(AlfaRelation aRel, string aUserName, AuditOperation anOper)
        {
            // The relation is copied, so later changes to the caller's relation do not alter the
            // record.
            relation = new AlfaRelation(aRel);
            userName = aUserName;
            operation = anOper;
        }

        public AlfaInstance Instance
        {
            get
            {
                return instance;
            }
            set
            {
                instance = value;
            }
        }

        public AlfaRelation Relation
        {
            get
            {
                return relation;
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }

        public AuditOperation Operation
        {
            get
            {
                return operation;
            }
            set
            {
                operation = value;
            }
        }

        public string Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
            }
        }

        public string Body
        {
            get
            {
                return body;
            }
            set
            {
                body = value;
            }
        }

        public string Comments
        {
            get
            {
                return comments;
            }
            set
            {
                comments = value;
            }
        }

        public AlfaStrArray Context
        {
            get
            {
                return context;
            }
        }
    }

    /// <summary>
    /// Audit settings for one class; by default every operation is audited.
    /// </summary>
    public class ClassAudit
    {
        private string name = "";
        private AlfaStrArray imageProps = new AlfaStrArray();
        /// <summary>
        /// ReadXml replaces this only when an Operations attribute is present, so an element
        /// without one keeps every operation audited.
        /// </summary>
        private AuditOperation operations = AuditOperation.All;
        private AlfaStrArray context = new AlfaStrArray();
        private AlfaStrArray audtitProps = new AlfaStrArray();
        /// <summary>
        /// True by default, so an element with no Audit attribute leaves auditing on.
        /// </summary>
        private bool bAudit = true;

        public ClassAudit()
        {
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public AlfaStrArray ImageProperties
        {
            get
            {
                return imageProps;
            }
        }

        public AlfaStrArray AuditProperties
        {
            get
            {
                return audtitProps;
            }
        }

        public AlfaStrArray Context
        {
            get
            {
                return context;
            }
        }

        public AuditOperation Operations
        {
            get
            {
                return operations;
            }
            set
            {
                operations = value;
            }
        }

        public bool Audit
        {
            get
            {
                return bAudit;
            }
            set
            {
                bAudit = value;
            }
        }

        /// <summary>
        /// Expects the reader to be on the element whose attributes hold the settings. Only
        /// attributes are read, and any setting whose attribute is missing keeps its current value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            string aValue;

            // Reads attributes by index; unknown attribute names are ignored.
            for (int q = 0; q < reader.AttributeCount; q++)
            {
                // Positions the reader on the q-th attribute, so Name and Value below refer to
                // that attribute.
                reader.MoveToAttribute(q);
                switch (reader.Name)
                {
                    case "Name":
                        name = reader.Value;
                        break;
                    case "ImageProperties":
                        // A comma-separated list, e.g. "Code,Name", gives two property names.
                        imageProps = new AlfaStrArray(reader.Value, ',');
                        break;
                    case "AuditProperties":
                        audtitProps = new AlfaStrArray(reader.Value, ',');
                        break;
                    case "Operations":
                        // The parse below ignores case, so "all" and "ALL" both match All.
                        AlfaStrArray strs = new AlfaStrArray(reader.Value, ',');
                        // Starts from None so that only the listed operations stay set; an
                        // unknown name is logged and skipped.
                        operations = AuditOperation.None;
                        for (int j = 0; j < strs.Count; j++)
                        {
                            try
                            {
                                // Parses each listed name on its own, so one unknown name does
                                // not discard the others.
                                operations |= (AuditOperation)Enum.Parse(typeof(AuditOperation), strs[j], true);
                            }
                            catch (Exception ex)
                            {
                                // A failed name is logged and the loop goes on; if every name
                                // fails, operations stays None and nothing is audited.
                                LogHelper.WriteDebug(LogSubjects.Xml, ex.Message, ex);
                            }
                        }
                        break;
                    case "Context":
                        context = new AlfaStrArray(reader.Value, ',');
                        break;
                    case "Audit":
                        // Only "true", in any case, turns auditing on; any other value turns it
                        // off.
                        aValue = reader.Value.ToLowerInvariant();
                        if (aValue == "true")
                        {
                            this.bAudit = true;
                        }
                        else
                        {
                            this.bAudit = false;
                        }
                        break;

                }
            }
            // Moves back to the element so the caller's reader position stays valid.
            reader.MoveToElement();
        }
    }
}
