/*
 * Turns Cumulocity managed objects into a c8yInventoryXML for import. The four-argument
 * constructor must run first: it finds the execution instructions, loads CumulocityConfig, applies
 * an optional net-change token and builds the shared ICumulocityContext. GetInventory then walks
 * the configured connections. For each one it loads the group map, requests the data, merges the
 * managedObjects arrays of all HTTP messages in a response into one JObject and passes that to
 * GetBasicInventoryAttributes. That method adds typed rows and generic Property rows to the single
 * inventory object, numbering properties through the propertyIndex field, which persists across
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.CumulocityDataGetter.Model;
using AlfaCore;
using Newtonsoft.Json;
using System.Net.Http;
using System.Xml.Linq;
using Briritor.Extensions.Helpers;
using QuanoLix;
using Briritor.Extensions.CumulocityDataGetter.Interfaces;
using Briritor.Extensions.CumulocityDataGetter.Common;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;


namespace Briritor.Extensions.CumulocityDataGetter.Invoker
{
    public class InventoryFetcher
    {
        ADIF_Import anImport;
        ADIF_XmlImportSet anImportEntry;
        string aDir;
        public CumulocityConfig c8yConfig;
        IAlfaContext aCntx;
        /// <summary>
        /// Running property number, starting at 1. It is passed by ref to
        /// Utility.ConvertXmlToTable, so numbering carries on across every response and connection
        /// handled by this instance rather than restarting.
        /// </summary>
        int propertyIndex = 1;
        ICumulocityContext aCy8Cntx;
        /// <summary>
        /// Shared by every JSON parse in GetInventory; the constructor sets DateParseHandling.None
        /// so date strings stay as the returned text instead of becoming DateTime values.
        /// </summary>
        JsonSerializerSettings settings = new JsonSerializerSettings();

        /// <summary>
        /// Leaves config and contexts unset, so GetInventory needs the four-argument constructor
        /// instead.
        /// </summary>
        public InventoryFetcher()
        { }


        public InventoryFetcher(IAlfaContext cntx, ADIF_Import anImport, ADIF_XmlImportSet anImportEntry, string aDir)
        {
            this.aDir = aDir;
            this.anImport = anImport;
            this.anImportEntry = anImportEntry;

            string execInstruction = null;

            // Takes the execution instructions of the first scheme item whose Assistant equals the
            // scheme's own Assistant; later matches are ignored, and if none match the value stays
            // null and the check below throws.
            foreach (ADIF_XmlImportSet ie in anImportEntry.Scheme.Items)
            {
                if (ie.Assistant.Equals(anImportEntry.Scheme.Assistant))
                {
                    execInstruction = ie.ExecutionInstructions;
                    break;
                }
            }

            if (string.IsNullOrWhiteSpace(execInstruction))
            {
                //files have not been defined in backend settings. Probably wrong table was selected from side menu 
                throw new AlfaDataGetterException(ExtensionsTr.Translate("Please define valid execution instructions.", true));
            }           
            // The instructions text goes to CumulocityConfig.GetConfig, whose result supplies the
            // connections and the checkNetChange flag read below.
            c8yConfig = CumulocityConfig.GetConfig(cntx, execInstruction);

            aCntx = cntx;
            
            if (c8yConfig.checkNetChange)
            {
                // The scheme's last update time is handed to CommonUtils.UpdateLastRunTime; a
                // non-blank returned token replaces dtNetChange, while a blank one leaves the
                // configured value in place.
                DateTime lastSchemaRunDate = anImportEntry.Scheme.TechInfo.TechLastUpdate;
                string netChangeToken = CommonUtils.UpdateLastRunTime(BriritorCumulocityContants.c8yConfigName, anImportEntry.Scheme.Name, lastSchemaRunDate, aCntx.ModelSource, string.Empty);

                if (!string.IsNullOrWhiteSpace(netChangeToken))
                {
                    c8yConfig.dtNetChange = netChangeToken;
                }
            }
            // One context object is reused for all connections; only groupInfo changes between
            // them.
            aCy8Cntx = new CumulocityContext(c8yConfig);
            aCy8Cntx.alfaCntx = cntx;

            settings.DateParseHandling = DateParseHandling.None;
        }

        public c8yInventoryXML GetInventory()
        {
            c8yInventoryXML itemInventory = new c8yInventoryXML();

            // Every list is created up front so the Add calls below never meet null; a run that
            // returns no data still yields an inventory with all ten lists empty.
            itemInventory.ManagedObject = new List<ManagedObject>();
            itemInventory.AssetParent = new List<AssetParent>();
            itemInventory.DeviceParent = new List<DeviceParent>();
            itemInventory.ChildAsset = new List<ChildAsset>();
            itemInventory.ChildDevice = new List<ChildDevice>();
            itemInventory.ManagedObjectGroup = new List<ManagedObjectGroup>();
            itemInventory.DeviceSoftware = new List<DeviceSoftware>();
            itemInventory.DeviceHardware = new List<DeviceHardware>();
            itemInventory.DeviceFirmware = new List<DeviceFirmware>();
            itemInventory.Property = new List<Property>();

            try
            {
                foreach (CumulocityConnection aCon in c8yConfig.CumulocityConnection)
                {
                    // Cleared first so the previous connection's group map is not on the context
                    // while this connection is set up.
                    aCy8Cntx.groupInfo = null;
                    c8yHTTPClient client = new c8yHTTPClient(aCon, c8yConfig);

                    // A separate client instance fetches the groups; the map is keyed by group id
                    // with the group name as value, which is how the asset-parent step reads it.
                    Dictionary<string, string> groupInfo = Utility.GetAllGroups(new c8yHTTPClient(aCon, c8yConfig));

                    // Set before MakeRequest so the request step sees this connection's groups
                    // through the context.
                    aCy8Cntx.groupInfo = groupInfo;
                    //foreach connection defined over here
                    List<CumulocityResponse> data = aCon.MakeRequest(client, aCy8Cntx);

                    // Each CumulocityResponse may carry several HTTP messages; they are merged
                    // into one JObject, so rows are built once per response, not once per message.
                    foreach (CumulocityResponse response in data)
                    {
                        //response variable will contain all the data from managedObject endpoint
                        //call the translate function on each httpresponse

                        //all below translate functions are specific to managedobject endpoint

                        JObject jManagedojects = null;


                        // A response with no message list is skipped and adds nothing.
                        if (response?.responses != null)
                        {
                            //each response variable will contain all the data for ManagedObject entity
                            foreach (HttpResponseMessage message in response?.responses)
                            {

                                //replacing special characters from response content, to avoid Unexpected end of string error while
                                //creating the JObject using JObject.Parse(messagecontent) method                                
                                JObject jObject = JsonConvert.DeserializeObject<JObject>(message.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars(), settings);
                                //Now parse this JTOken object and convert it into xml (c8yInventoryXML) object
                                if(jManagedojects == null)
                                {
                                    // The first message's managedObjects property seeds the
                                    // combined object, and later messages are appended to its
                                    // array by Merge. Its default array handling concatenates,
                                    // e.g. pages of 2 and 3 objects give one array of 5.
                                    jManagedojects = new JObject();
                                    jManagedojects.AddFirst(jObject.SelectToken("managedObjects").Parent);
                                }
                                else
                                {
                                    ((JContainer)(jManagedojects.SelectToken("managedObjects") as JArray))?.Merge(jObject.SelectToken("managedObjects"));
                                }
                            }                            

                            // Stays null when the response held no messages, and then nothing is
                            // converted.
                            if(jManagedojects != null)
                            {
                                // Each row built from this response is tagged with the response's
                                // own dataConnection and connection values.
                                GetBasicInventoryAttributes(jManagedojects, itemInventory, groupInfo, response.dataConnection, response.connection);
                            }

                        }

                    }
                }
            }
            catch (Exception ex) 
            {
                // Any failure ends the whole run: it is logged and rethrown wrapped, so no partial
                // inventory is returned, even for connections already processed.
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + ex.GetCombinedMessageFromAllExceptions(), aCntx?.LogWriter, AlfaLogEntryType.ERROR);
                throw new AlfaDataGetterException(CommonUtils.GetCurrentMethodName() + ex.GetCombinedMessageFromAllExceptions());
            }
            return itemInventory;
        }

        /// <summary>
        /// Adds rows for one merged managedObjects document to the shared inventory. It builds
        /// ManagedObject rows first, then typed relation and device-info rows from a typed copy,
        /// and last generic Property rows from the JSON left after the skip keys are stripped.
        /// </summary>
        private void GetBasicInventoryAttributes(JObject jObjects, c8yInventoryXML managedObjects, Dictionary<string, string> groupInfo, string dCon, string con)
        {
            //convert the JSON object into xml for simpler purposes to create property defined by KPE

            //List of Objects which will not me converted into generic Properties because in cumulata these a
            //have either be considered as a attributes or handled differently
            List<string> skipkeys = new List<string>()
                                { "assetParents", "deviceParents",
                                  "childAssets", "childDevices", "self",
                                  "c8y_Software", "c8y_ui", "c8y_Firmware", "c8y_Hardware"
                                };

            try
            {
                // The typed copy is taken before the loop below strips the skip keys from
                // jObjects, which is why it still sees assetParents, c8y_Software and the rest.
                jRootObject root = jObjects.ToObject<jRootObject>();

                var managedobjects = jObjects.SelectToken("managedObjects");
                // A missing or empty array returns early and adds no rows at all, not even
                // Property rows.
                if (managedobjects == null || managedobjects.Count() == 0)
                {
                    return;
                }                                
                foreach (JToken item in managedobjects.Children())
                {
                    // Mapped before the skip keys are removed, so the ManagedObject conversion
                    // still receives the item's full JSON.
                    ManagedObject agag = item.ToObject<ManagedObject>();
                    agag.dataConnection = dCon;
                    agag.connection = con;
                    // Stripping the keys from the live token inside jObjects is what keeps them
                    // out of the XML conversion at the end of this method.
                    Utility.RemoveTokens(skipkeys, item);
                    managedObjects.ManagedObject.Add(agag);
                }

                if (root != null)
                {
                    // Every relation row records the referencing object's id in managedObject_id
                    // and the referenced object's id and name in Id and name.
                    foreach (JManagedObject child in root.managedObjects)
                    {

                        // A missing assetParents block or references list gives null through the
                        // null-conditional chain, and the block is skipped; the same pattern
                        // guards the other three relation kinds.
                        var assetParents = child.assetParents?.references?.Select(s => s.managedObject);
                        if (assetParents != null)
                        {
                            foreach (JManagedObject aParent in assetParents)
                            {
                                AssetParent aa = new AssetParent();
                                aa.Id = aParent.id;
                                aa.name = aParent.name;
                                aa.managedObject_id = child.id;
                                aa.dataConnection = dCon;
                                aa.connection = con;
                                managedObjects.AssetParent.Add(aa);

                                // An asset parent that is also a known group gets an extra
                                // ManagedObjectGroup row named from groupInfo. For example, parent
                                // id 42 mapped to Plant A yields both an AssetParent row and a
                                // group row for that child.
                                if (groupInfo.Keys.Contains(aParent.id))
                                {
                                    ManagedObjectGroup assetPrentAsGroup = new ManagedObjectGroup();
                                    assetPrentAsGroup.managedObject_id = child.id;
                                    assetPrentAsGroup.Id = aParent.id;
                                    assetPrentAsGroup.name = groupInfo[aParent.id];
                                    assetPrentAsGroup.dataConnection = dCon;
                                    assetPrentAsGroup.connection = con;
                                    managedObjects.ManagedObjectGroup.Add(assetPrentAsGroup);
                                }
                            }
                        }
                        var deviceParents = child.deviceParents?.references?.Select(s => s.managedObject);
                        if (deviceParents != null)
                        {
                            foreach (JManagedObject dParent in deviceParents)
                            {
                                DeviceParent dp = new DeviceParent();
                                dp.Id = dParent.id;
                                dp.name = dParent.name;
                                dp.managedObject_id = child.id;
                                dp.dataConnection = dCon;
                                dp.connection = con;
                                managedObjects.DeviceParent.Add(dp);
                            }
                        }

                        var childAssets = child.childAssets?.references?.Select(s => s.managedObject);
                        if (childAssets != null)
                        {
                            foreach (JManagedObject cChild in childAssets)
                            {
                                ChildAsset ccAsset = new ChildAsset();
                                ccAsset.Id = cChild.id;
                                ccAsset.name = cChild.name;
                                ccAsset.managedObject_id = child.id;
                                ccAsset.dataConnection = dCon;
                                ccAsset.connection = con;
                                managedObjects.ChildAsset.Add(ccAsset);
                            }
                        }

                        var childDevices = child.childDevices?.references?.Select(s => s.managedObject);
                        if (childDevices != null)
                        {
                            foreach (JManagedObject ccHDevice in childDevices)
                            {
                                ChildDevice ccDevice = new ChildDevice();
                                ccDevice.Id = ccHDevice.id;
                                ccDevice.name = ccHDevice.name;
                                ccDevice.managedObject_id = child.id;
                                ccDevice.dataConnection = dCon;
                                ccDevice.connection = con;
                                managedObjects.ChildDevice.Add(ccDevice);
                            }
                        }

                        if (child.c8y_Software != null)
                        {
                            // One DeviceSoftware row is made per key of c8y_Software, e.g. an
                            // entry agent: 1.2 becomes name agent and value 1.2.
                            foreach (string aKey in child.c8y_Software.Keys)
                            {
                                DeviceSoftware aDSoftware = new DeviceSoftware();
                                aDSoftware.name = aKey;
                                aDSoftware.value = child.c8y_Software[aKey];
                                aDSoftware.managedObject_id = child.id;
                                aDSoftware.dataConnection = dCon;
                                aDSoftware.connection = con;
                                managedObjects.DeviceSoftware.Add(aDSoftware);
                            }
                        }

                        // Hardware and firmware each yield at most one row per managed object,
                        // copied field by field.
                        if (child.c8y_Hardware != null)
                        {
                            DeviceHardware aDHardware = new DeviceHardware();
                            aDHardware.model = child.c8y_Hardware.model;
                            aDHardware.revision = child.c8y_Hardware.revision;
                            aDHardware.serialNumber = child.c8y_Hardware.serialNumber;
                            aDHardware.managedObject_id = child.id;
                            aDHardware.dataConnection = dCon;
                            aDHardware.connection = con;
                            managedObjects.DeviceHardware.Add(aDHardware);
                        }

                        if (child.c8y_Firmware != null)
                        {
                            DeviceFirmware aDfirmware = new DeviceFirmware();
                            aDfirmware.name = child.c8y_Firmware.name;
                            aDfirmware.version = child.c8y_Firmware.version;
                            aDfirmware.managedObject_id = child.id;
                            aDfirmware.dataConnection = dCon;
                            aDfirmware.connection = con;
                            managedObjects.DeviceFirmware.Add(aDfirmware);
                        }

                        
                    }
                }

                //Generic conversion of Objects to property
                XDocument x = JsonConvert.DeserializeXNode(jObjects + "", "data");            
                // The remaining JSON text is turned into XML under a root element named data.
                // ConvertXmlToTable then walks it into Property rows, continuing from the current
                // propertyIndex.
                var aProps = new List<Property>();
                Utility.ConvertXmlToTable(x.Root, aProps, ref propertyIndex, dCon,con,null,null);

                //Add back to original collection which is passed around
                if(aProps.Count > 0)
                {
                    managedObjects.Property.AddRange(aProps); 
                }

            }
            catch (Exception ex)
            {
                // Rows added before a failure stay in the inventory's lists, but the exception
                // reaches GetInventory, which logs and wraps it again.
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + ex.GetCombinedMessageFromAllExceptions(), aCntx?.LogWriter, AlfaLogEntryType.ERROR);
                throw new AlfaDataGetterException(CommonUtils.GetCurrentMethodName() + ex.GetCombinedMessageFromAllExceptions());
            }
        }


    }
}
