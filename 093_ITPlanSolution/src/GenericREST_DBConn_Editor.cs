using System;

using QuanoLix;
using AlfaCore;
using AlfaCore.Rest;
using AlfaCore.Rest.v2;
using PrideRen;
using MibeNor;

namespace ITPlanSolution {
    //////////////@Handler.Code$1.Begin(cs) - DO NOT EDIT THIS LINE!
    /// <summary>Editor handler for Generic REST DB Connection editor</summary>
    //////////////@Handler.Code$1.End(cs) - DO NOT EDIT THIS LINE!
    [AlfaClass("EditorHandler")]
    public class GenericREST_DBConn_Editor: ArtifactEditorHandler
    {
        protected GenericRestClient restClient;
        AlfaStrArray connections = new AlfaStrArray();
        string currConnection = "";
        public GenericREST_DBConn_Editor()
        {
        }

        //////////////@Handler.Code$2.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>On enter view</summary>
        //////////////@Handler.Code$2.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            try
            {
                restClient = new GenericRestClient(Cntx.ModelSource);
                restClient.Init();
                connections = restClient.GetConnectionNames();
                string connection = Cntx.GetStrValue(aView.BaseReference, "Connection");
                if (connection == "")
                {
                    if (connections.Count > 0)
                    {
                        connection = connections[0];
                        Cntx.PutValue(aView.BaseReference, "Connection", connection);
                        SetConnectionValues(aView, connection);
                    }
                }
                else
                {
                    connections.Adjoin(connection);
                }
                connections.Sort(); 
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }

        }

        //////////////@Handler.Code$3.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>On Submit connection</summary>
        //////////////@Handler.Code$3.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSubmitConnection( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                string connection = Cntx.GetStrValue(aView.BaseReference, "Connection");
                SetConnectionValues(aView, connection);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }


        void SetConnectionValues(IAlfaView aView, string aConnection)
        {
        }


        //////////////@Handler.Code$4.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>On exit view</summary>
        //////////////@Handler.Code$4.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);
        }


        //////////////@Handler.Code$5.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>On get connections</summary>
        //////////////@Handler.Code$5.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet connDS = Cntx.CreateStringDataSet(connections,false, false, false);
                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);
                string connection = Cntx.GetStrValue(aView.BaseReference, "Connection");
                currConnection = connection;

                for (int i = 0; i < connDS.Count; i++)
                {
                    RestConnectionInfo info = restClient.FindConnectionByName(connDS.GetString(i, "Name"));
                    if (info != null && info.IsActive)
                    {
                        ds.AddRow("");
                        ds.PutValue(ds.Count - 1, "Name", connDS.GetString(i, "Name"));
                        if (connection == connDS.GetString(i, "Name"))
                        {
                            ds.Select(connection, true);
                        }
                    }
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }


        //////////////@Handler.Code$6.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>On test connection</summary>
        //////////////@Handler.Code$6.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnTestConnection( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaControl message = aView.FindControl("txtMessage") as AlfaControl;
                
                if (message != null)
                {
                    message.Data = "";
                }

                try
                {
                    // for test purposes we take directly the values from edit, not from cache
                    restClient.TestConnection(aView.BaseReference);
                    if (message != null)
                    {
                        message.Data = SolTr.Translate("The connection is valid.");
                        message.Style.Font.Color = System.Drawing.Color.Green;
                    }
                }
                catch (Exception ex)
                {
                    if (message != null)
                    {
                        message.Data = "";
                        if (ex.InnerException != null)
                            message.Data += ex.InnerException.Message+"\n\n";
                        message.Data += ex.Message;
                        message.Style.Font.Color = System.Drawing.Color.Red;
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }
    }
}
