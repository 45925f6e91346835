/*
 * Holds the REST endpoints for the meta-model update and for reading and writing server variables,
 * plus the reflection helpers behind them. Each endpoint first passes CheckRestMethodAccess and
 * throws a RestException when refused. Server variables live in an XML file named by the request;
 * it is read into AlfaServerVars and, after an update, written back. Execute and ExecuteJobLocal
 * both locate a class through AssemblyManager, create it with its parameterless constructor, hand
 * it this source's Context through SetContext and only then invoke the target method. Execute
 * gives up silently, while ExecuteJobLocal throws. CheckClassPermission maps class settings to a
 * read and a write flag.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using AlfaCore.Rest;
using Newtonsoft.Json.Linq;
using String = System.String;
using System.IO;
using System;
using System.Reflection;
using AlfaCore.Rest.v2;
using MibeNor;
using System.Windows;

namespace CyriZa.Rest
{
    public sealed partial class RestModelSource : AlfaSecondaryModelSource
    {
        #region Model update
        [AlfaMethod("RestApi", "OnExecuteRestMethod")]
        public RestUpdateMMResponse Rest_UpdateMM(RestUpdateMMRequest request)
        {
            // The access check runs before the request is inspected, so a refused caller gets the
            // access error even when ConfigFile is empty.
            CheckRestMethodAccess(RestEndPointMethods.UpdateMM, AlfaError.REST_ERROR_UPDATE_MM_API_ACCESS_DENIED);

            var args = new AlfaInterfaceArguments();
            var response = new RestUpdateMMResponse();


            if (string.IsNullOrEmpty(request.ConfigFile))
                throw new AlfaSystemException(Tr.Translate("Meta-model configuration file not defined"));

            // The file name travels as a result argument and reaches the job as part of its user
            // command-line arguments.
            args.ResultArguments["configFile"] = request.ConfigFile;
            var arguments = args.GetUserCommandLineArguments();

            var rpc = new RemoteProcedureCall("ITPlan", "ITPlanSolution.MMUtils", "Execute", arguments, false, "", null);

            // The job runs in this process and on this thread; the returned ErrorState is ignored,
            // and the response carries whatever the call's Log holds afterwards.
            ExecuteJobLocal(rpc);

            response.ResultMessage = Tr.Translate("Configuration File has been sent to the Briritor Server for update.");
            response.Log = rpc.Log;

            return response;
        }
        #endregion

        #region Torlafen server vars
        [AlfaMethod("RestApi", "OnExecuteRestMethod")]
        public RestVarListResponse Rest_VarList(RestVarListRequest request)
        {
            CheckRestMethodAccess(RestEndPointMethods.VarAccess, AlfaError.REST_ERROR_VAR_ACCESS_DENIED);
            // The file is read as given by the request and parsed with "ServerVars" as its root
            // element.
            string xml = File.ReadAllText(request.FileName);
            var serverVars = new AlfaServerVars();
            XmlSerializableUtils.ReadXml(serverVars, "ServerVars", xml);
            return new RestVarListResponse() { Vars = serverVars.GetNameValuePairs() };
        }

        [AlfaMethod("RestApi", "OnExecuteRestMethod")]
        public RestVarUpdateResponse Rest_VarUpdate(RestVarUpdateRequest request)
        {
            CheckRestMethodAccess(RestEndPointMethods.VarAccess, AlfaError.REST_ERROR_VAR_ACCESS_DENIED);
            string xml = File.ReadAllText(request.FileName);
            var serverVars = new AlfaServerVars();
            XmlSerializableUtils.ReadXml(serverVars, "ServerVars", xml);
            var response = new RestVarUpdateResponse();

            // Only variables already in the file are touched; request names not found there are
            // ignored, and blank values are skipped. The literal "null", in any case, empties a
            // variable: {"A":"null","B":" "} sets A to "" and leaves B alone.
            serverVars.GetVarList().ForEach(var =>
            {
                if (request.Vars.TryGetValue(var.Name, out string value) && !string.IsNullOrWhiteSpace(value))
                {
                    if (value.Equals("null", StringComparison.InvariantCultureIgnoreCase))
                        var.Value = "";
                    else
                        var.Value = value;
                    response.Updated = true;
                }
            });

            // The file is rewritten only when at least one variable was assigned, so a request
            // that matches nothing leaves the file as it was.
            if (response.Updated)
            {
                xml = XmlSerializableUtils.WriteXml(serverVars);
                File.WriteAllText(request.FileName, xml);
            }
            return response;
        }
        #endregion

        /// <summary>
        /// This is the lenient form of ExecuteJobLocal: a missing class, method or SetContext
        /// simply returns, and any exception is only written to the debug log.
        /// </summary>
        private void Execute(string asmName, string asmClass, string aMethod, object[] args)
        {
            try
            {
                var cls = AssemblyManager.GetClass(asmName, asmClass);
                if (cls == null)
                    return;
                var mi = cls.GetMethod(aMethod);
                if (mi == null)
                    return;
                // CreateInstance with no arguments runs the parameterless constructor, public or
                // not.
                var obj = cls.InvokeMember("", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null);
                var objType = obj.GetType();
                var mi1 = objType.GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (mi1 == null)
                    return;
                // SetContext has to come first so the instance works against this model source
                // when the method runs.
                mi1.Invoke(obj, new object[] { Context });
                mi.Invoke(obj, args);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.REST, ex.Message, ex);
            }
        }

        ErrorState ExecuteJobLocal(RemoteProcedureCall rpc)
        {
            var estate = new ErrorState();
            // Each run gets a new uid on the call object, which is then passed as the method's
            // only argument.
            rpc.GenerateUid();

            var cls = AssemblyManager.GetClass(rpc.Assembly, rpc.Class);
            if (cls == null)
                throw new Exception(string.Format(Tr.Translate("Class {0}.{1} is undefined or not found."), rpc.Assembly, rpc.Class));

            var mi = cls.GetMethod(rpc.Method);
            if (mi == null)
                throw new Exception(string.Format(Tr.Translate("Method {0}.{1}.{2} is not found."), rpc.Assembly, rpc.Class, rpc.Method));
            var obj = cls.InvokeMember("", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null);
            var objType = obj.GetType();
            var mi1 = objType.GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (mi1 == null)
                throw new Exception(string.Format(Tr.Translate("Method 'SetContext' has not been found in {0}.{1}."), rpc.Assembly, rpc.Class));
            mi1.Invoke(obj, new object[] { Context });

            object[] args = new object[] { rpc };
            mi.Invoke(obj, args);
            return estate;
        }

        (bool readAllowed, bool writeAllowed) CheckClassPermission(string sClassName)
        {
            // Both flags start as allowed and are turned off one at a time by the class settings.
            bool readAllowed = true, writeAllowed = true;

            var classSettings = Solution.GetClassSettings(sClassName, false);
            // A class without settings is denied both reading and writing.
            if (classSettings == null)
                return (false, false);

            if (!classSettings.AllowReadByRestApi)
                readAllowed = false;

            if (!classSettings.AllowWriteByRestApi)
                writeAllowed = false;

            return (readAllowed, writeAllowed);
        }
        public static int DSMaxPortion = 1000;
    }
}
