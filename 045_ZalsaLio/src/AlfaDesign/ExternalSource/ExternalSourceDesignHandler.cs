/*
 * Abstract base for helpers that show an external source as a WinForms tree and turn selected rows
 * of a data set into external attribute definitions. CreateHandler picks the subclass from the
 * source type and attaches a connector built by the model source's manager. OpenConnection opens
 * that connector and records the connection in testConn, which the LDAP handler reads while
 * building nodes, and CloseConnection clears it again. The expected order is CreateHandler,
 * OpenConnection, BuildRootNodes, then BuildSubNodes and GetAttributeDataSet on nodes the handler
 * itself created.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Windows.Forms;

namespace AlfaDesign.ExternalSource
{
    public abstract class ExternalSourceDesignHandler
    {
        protected AlfaModelSource ms;
        protected AlfaExternalSource extSrc;
        protected AlfaExternalSourceConnection testConn;
        protected AlfaExternalSourceConnector connector;

        public ExternalSourceDesignHandler()
        {
        }

        public ExternalSourceDesignHandler(AlfaExternalSource extSrc)
        {
            this.extSrc = extSrc;
        }

        /// <summary>
        /// Only the LDAP, SQL Server and Oracle types produce a handler; for any other type the
        /// handler stays null and the connector assignment below throws.
        /// </summary>
        public static ExternalSourceDesignHandler? CreateHandler(AlfaModelSource ms, AlfaExternalSource extSrc)
        {
            ExternalSourceDesignHandler? extSourceDesignHandler = null;
            switch (extSrc.Type)
            {
                case AlfaExternalSource.Types.LDAP:
                    extSourceDesignHandler = new LDAPDesignHandler(extSrc);
                    break;
                case AlfaExternalSource.Types.SQLServer:
                    extSourceDesignHandler = new SQLServerDesignHandler(extSrc);
                    break;
                case AlfaExternalSource.Types.ORACLE:
                    extSourceDesignHandler = new OracleServerDesignHandler(extSrc);
                    break;
            }

            // The model source is used only to build the connector and is not stored on the
            // handler.
            extSourceDesignHandler!.connector = ms.ExternalSourceManager!.CreateConnectorObject(extSrc, ms);
            return extSourceDesignHandler;
        }

        public AlfaExternalSource Source
        {
            get
            {
                return this.extSrc;
            }
        }

        public AlfaExternalSourceConnector Connecter
        {
            get
            {
                return this.connector;
            }
        }

        public AlfaExternalSourceConnection? TestConnection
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
        /// The connection is recorded only after Open returns, so if Open throws, testConn keeps
        /// its previous value.
        /// </summary>
        public virtual void OpenConnection(AlfaExternalSourceConnection conn)
        {
            this.connector.Open(conn);
            this.testConn = conn;
        }

        public virtual void CloseConnection()
        {
            this.connector.Close();
            this.testConn = null;
        }

        /// <summary>
        /// Subclasses fill the tree from node tags they set themselves, list a node's details as
        /// rows, and map selected row indexes back to attribute names.
        /// </summary>
        public abstract void BuildRootNodes(TreeView aTree);
        public abstract void BuildSubNodes(TreeNode aNode);
        public abstract AlfaDataSet GetAttributeDataSet(TreeNode aNode);
        public abstract AlfaExternalAttributeArray CreateExternalAttributes(AlfaDataSet ds, QuanoLix.AlfaIntArray selected);
    }
}
