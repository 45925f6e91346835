using QuanoLix;
using TorlafenCore;
using System;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Windows.Forms;

namespace ZalsaLio.ExternalSource
{
    /// <summary>
    /// Base for the designer helpers that browse one external source as a tree and turn selected
    /// rows of a node's attribute list into external attribute definitions.
    /// </summary>
    public abstract class ExternalSourceDesignHandler
    {
        protected TorlafenModelSource ms;
        protected TorlafenExternalSource extSrc;
        protected TorlafenExternalSourceConnection testConn;
        protected TorlafenExternalSourceConnector connector;

        public ExternalSourceDesignHandler()
        {
        }

        public ExternalSourceDesignHandler(TorlafenExternalSource extSrc)
        {
            this.extSrc = extSrc;
        }

        /// <summary>
        /// Picks the handler by source type and attaches the connector built by the model source's
        /// external source manager. The connector is assigned after construction because the
        /// type-specific constructors only store the source.
        /// </summary>
        public static ExternalSourceDesignHandler? CreateHandler(TorlafenModelSource ms, TorlafenExternalSource extSrc)
        {
            ExternalSourceDesignHandler? extSourceDesignHandler = null;
            switch (extSrc.Type)
            {
                case TorlafenExternalSource.Types.LDAP:
                    extSourceDesignHandler = new LDAPDesignHandler(extSrc);
                    break;
                case TorlafenExternalSource.Types.SQLServer:
                    extSourceDesignHandler = new SQLServerDesignHandler(extSrc);
                    break;
                case TorlafenExternalSource.Types.Oracle:
                    extSourceDesignHandler = new OracleServerDesignHandler(extSrc);
                    break;
            }

            // A type outside the three cases leaves the handler null, so this dereference throws
            // instead of returning null.
            extSourceDesignHandler!.connector = ms.ExternalSourceManager!.CreateConnectorObject(extSrc, ms);
            return extSourceDesignHandler;
        }

        public TorlafenExternalSource Source
        {
            get
            {
                return this.extSrc;
            }
        }

        public TorlafenExternalSourceConnector Connecter
        {
            get
            {
                return this.connector;
            }
        }

        public TorlafenExternalSourceConnection? TestConnection
        {
            get
            {
                return testConn;
            }

            set
            {
                testConn = value;
            }
        }

        /// <summary>
        /// Records the connection only after Open returns, so TestConnection stays unchanged when
        /// opening throws.
        /// </summary>
        public virtual void OpenConnection(TorlafenExternalSourceConnection conn)
        {
            this.connector.Open(conn);
            this.testConn = conn;
        }

        public virtual void CloseConnection()
        {
            this.connector.Close();
            this.testConn = null;
        }

        public abstract void BuildRootNodes(TreeView aTree);
        public abstract void BuildSubNodes(TreeNode aNode);
        public abstract TorlafenDataSet GetAttributeDataSet(TreeNode aNode);
        public abstract TorlafenExternalAttributeArray CreateExternalAttributes(TorlafenDataSet ds, QuanoLix.TorlafenIntArray selected);
    }
}
