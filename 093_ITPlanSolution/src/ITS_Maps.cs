/*
 * Handles the list of strategy maps shown under an IT strategy or under a strategy-map folder.
 * Most handlers read the class of the presentation object's base reference and branch on
 * "ITStrategy" or "ITStrategyMapFolder". OnGetData lists the maps. The create, add, duplicate and
 * detach handlers maintain each map's ITStrategy and Folder relations, so that a map placed in a
 * folder also points at that folder's strategy. OnGetSelector limits what the user may pick, and
 * OnAddInstance rejects maps that belong to a different strategy. Every handler catches exceptions
 * and stores them in the presentation object's error state instead of rethrowing.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;
using ZendeLin;

namespace ITPlanSolution
{
    /// <summary>
    /// Map Handling within the IT strategy.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ITS_Maps : AlfaExecutable
    {
        /// <summary>
        /// OnGetData method is called when a fetch for new data is taking place in the data set
        /// <param name="anObject"> Get Data for the strategy maps of an IT strategy or a map folder</param>
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The cast throws if the framework passes a data set that is not pageable. The
                // catch below records that failure in the error state.
                PageableDataSetBasedPO dataSet = (PageableDataSetBasedPO)anObject;

                // The data set is cleared first. If the base object has neither handled class, or
                // the query throws before the assignment, the view gets no rows instead of the
                // previous result.
                dataSet.DataSet = null;

                string className = Cntx.GetClassName(anObject.BaseReference);

                // Any other class matches no case and leaves the data set null.
                switch (className)
                {
                    case "ITStrategy":
                        {
                            AlfaSql sql = new AlfaSql("ITStrategyMap", "ID,Name", "Name");
                            // At strategy level only maps with no folder are listed. A map filed
                            // in a folder is shown only when that folder is opened, through the
                            // query in the next case.
                            sql.Where = "(AND ITStrategy Contains '" + anObject.BaseReference + "' Folder IS NULL)";
                            dataSet.DataSet = Cntx.GetDataSet(sql);
                            break;
                        }

                    case "ITStrategyMapFolder":
                        {
                            AlfaSql sql = new AlfaSql("ITStrategyMap", "ID,Name", "Name");
                            // There is no strategy filter here, because a folder's maps are
                            // selected by the Folder relation alone.
                            sql.Where = "Folder Contains '" + anObject.BaseReference + "'";
                            dataSet.DataSet = Cntx.GetDataSet(sql);
                            break;
                        }
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// This is called when an object is created from the parent
        /// </summary>
        /// <param name="anObject">parent object</param>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string className = Cntx.GetClassName(anObject.BaseReference);

                switch (className)
                {
                    // A map created directly under a strategy gets only the ITStrategy relation
                    // and stays outside any folder.
                    case "ITStrategy":
                        Cntx.AddRelation(anInfo.Reference, MetaAtt.ITStrategyMap.ITStrategy, anObject.BaseReference);
                        break;
                    case "ITStrategyMapFolder":
                        // A map created inside a folder is linked to the folder. It is also linked
                        // to the folder's own ITStrategy value, which is the strategy that
                        // OnAddInstance and OnGetSelector compare against.
                        Cntx.AddRelation(anInfo.Reference, MetaAtt.ITStrategyMap.Folder, anObject.BaseReference);
                        // The folder instance is loaded so that GetRefValue can read its
                        // ITStrategy relation.
                        AlfaInstance folder = Cntx.GetInstance(anObject.BaseReference);
                        Cntx.AddRelation(anInfo.Reference, MetaAtt.ITStrategyMap.ITStrategy, Cntx.GetRefValue(folder, MetaAtt.ITStrategyMapFolder.ITStrategy));
                        break;
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// Add an existing instance.
        /// </summary>
        /// <param name="anObject">parent object</param>
        /// <param name="anInfo"> Action info</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string className = Cntx.GetClassName(anObject.BaseReference);

                // This starts as the parent itself and keeps that value when the parent is a
                // strategy.
                AlfaReference parentITStrategy = anObject.BaseReference;

                // If anObject is an ITStrategyMapFolder, we have to take its parent strategy for comparison below.
                if (className == MetaDef.ITStrategyMapFolder.Class)
                {
                    parentITStrategy = Cntx.GetRefValue(anObject.BaseReference, MetaDef.ITStrategyMapFolder.ITStrategy);
                }

                // This is the strategy currently recorded on the map being added.
                AlfaReference itStrategy = Cntx.GetRefValue(anInfo.Reference, MetaDef.ITStrategyMap.ITStrategy);

                // You can't add a strategic map of another IT strategy
                if (!parentITStrategy.Equals(itStrategy))
                {
                    // For example, adding a map of strategy B to a folder of strategy A throws
                    // here. The catch records the message, and no relation is changed.
                    throw new AlfaSolutionException(SolTr.Translate("You cannot add a strategic map that is assigned to another IT strategy."));
                }

                if (className == MetaDef.ITStrategyMapFolder.Class)
                {
                    // Adding to a folder relates the map through the folder's "Maps" relation,
                    // which is given by name here rather than through MetaAtt.
                    Cntx.AddRelation(anObject.BaseReference, "Maps", anInfo.Reference);
                }
                else
                {
                    // remove from folder
                    itStrategy = Cntx.GetRefValue(anInfo.Reference, MetaAtt.ITStrategyMap.Folder);
                    // From here the variable holds the map's folder. Adding at strategy level
                    // takes the map out of any folder, so the Folder IS NULL query in OnGetData
                    // lists it.
                    if (!itStrategy.IsEmpty)
                    {
                        Cntx.RemoveRelation(anInfo.Reference, MetaAtt.ITStrategyMap.Folder, itStrategy);
                    }
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// This is called when an instance should be duplicated
        /// </summary>
        /// <param name="anObject">parent object</param>
        /// <param name="anInfo"> Action info</param>
        /// <param name="aFromRef"> reference to the "from" object</param>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aFromRef)
        {
            try
            {
                // The action name chooses between building a map from a picked item
                // ("CreateFromVM") and copying an existing map ("CopyMap"). Any other name does
                // nothing.
                string method = anInfo.Name;

                switch (method)
                {
                    case "CreateFromVM":
                        {
                            // This relates aFromRef to the new map through the ITStrategyMaps
                            // relation before the parent-dependent links are added.
                            Cntx.AddRelation(aFromRef, MetaAtt.ITStrategy.ITStrategyMaps, anInfo.Reference);
                            string parentClassName = Cntx.GetClassName(anObject.BaseReference);

                            // Parent handling is the same as in OnCreateInstance: a folder parent
                            // also supplies the folder's strategy.
                            switch (parentClassName)
                            {
                                case "ITStrategy":
                                    Cntx.AddRelation(anInfo.Reference, MetaAtt.ITStrategyMap.ITStrategy, anObject.BaseReference);
                                    break;

                                case "ITStrategyMapFolder":
                                    Cntx.AddRelation(anInfo.Reference, MetaAtt.ITStrategyMap.Folder, anObject.BaseReference);
                                    AlfaInstance folder = Cntx.GetInstance(anObject.BaseReference);
                                    Cntx.AddRelation(anInfo.Reference, MetaAtt.ITStrategyMap.ITStrategy, Cntx.GetRefValue(folder, MetaAtt.ITStrategyMapFolder.ITStrategy));
                                    break;
                            }

                            // The new map takes the source's name, read through the ValueNode Name
                            // attribute.
                            string originalName = Cntx.GetStrValue(aFromRef, MetaAtt.ValueNode.Name);
                            anInfo.Instance.PutValue(MetaAtt.ITStrategyMap.Name, originalName);
                            // This array stays empty unless the source is a ValueNode, in which
                            // case the axis loop below adds nothing.
                            AlfaRefArray publishedRefs = new AlfaRefArray();
                            // when the Strategy map is created from a value node, the objects of the value node
                            // are taken over as X and Y objects
                            if (Cntx.GetClassName(aFromRef) == "ValueNode")
                            {
                                // The query returns one row per object attached to the value node.
                                // Each LEFTJOIN can fill only the column of the class that the
                                // object belongs to.
                                AlfaSql sqlLEP = new AlfaSql("ValueNode", "OrgaUnit.RefStr," +
                                                                                  "BusinessProcess.RefStr," +
                                                                                  "MarketProduct.RefStr," +
                                                                                  "Domain.RefStr",
                                    "");
                                sqlLEP.Join = "INNERJOIN ValueNodeArch " +
                                    "ON ValueNodeArch.ValueNode = ValueNode.REFSTR\r\n" +
                                    "LEFTJOIN OrgaUnit " +
                                    "ON ValueNodeArch.Object = OrgaUnit.REFSTR\r\n" +
                                    "LEFTJOIN BusinessProcess " +
                                    "ON ValueNodeArch.Object = BusinessProcess.REFSTR\r\n" +
                                    "LEFTJOIN MarketProduct " +
                                    "ON ValueNodeArch.Object = MarketProduct.REFSTR\r\n" +
                                    "LEFTJOIN Domain " +
                                    "ON ValueNodeArch.Object = Domain.REFSTR";
                                // This restricts the joined rows to the source value node.
                                sqlLEP.Where = "ValueNode.REFSTR = " + aFromRef.ToSqlString();
                                AlfaDataSet dsLEPVM = Cntx.GetDataSet(sqlLEP);
                                // The reference strings of all four columns are gathered into one
                                // array, in the order organisation units, business processes,
                                // market products, domains.
                                AlfaStrArray strArrayLEPVM = dsLEPVM.GetColumnStrArray("OrgaUnit.RefStr", false);
                                strArrayLEPVM.Add(dsLEPVM.GetColumnStrArray("BusinessProcess.RefStr", false));
                                strArrayLEPVM.Add(dsLEPVM.GetColumnStrArray("MarketProduct.RefStr", false));
                                strArrayLEPVM.Add(dsLEPVM.GetColumnStrArray("Domain.RefStr", false));
                                for (int i = 0; i < strArrayLEPVM.Count; i++)
                                {
                                    // Each string is turned into a reference array and appended to
                                    // the list of objects to place on the axes.
                                    AlfaRefArray raLEPVM = new AlfaRefArray(strArrayLEPVM[i]);
                                    publishedRefs.Add(raLEPVM);
                                }
                                // An object that appears in several rows is kept only once, so the
                                // relations below are added once per object.
                                publishedRefs.RemoveDuplications();
                            }
                            // Class ids are looked up once, outside the loop, and compared with
                            // each reference's ClassId to choose an axis.
                            int classIdBP = Cntx.GetClassId("BusinessProcess");
                            int classIdDM = Cntx.GetClassId("Domain");
                            int classIdOU = Cntx.GetClassId("OrgaUnit");
                            int classIdMP = Cntx.GetClassId("MarketProduct");
                            for (int i = 0; i < publishedRefs.Count; i++)
                            {
                                // Business processes go to XObjects1, domains to XObjects2,
                                // organisation units to YObjects1 and market products to
                                // YObjects2. Each object is added to both the axis relation and
                                // its matching "Refs" relation. A reference of any other class
                                // matches no branch and is skipped.
                                if (publishedRefs[i].ClassId == classIdBP)
                                {
                                    Cntx.AddRelation(anInfo.Reference, "XObjects1", publishedRefs[i]);
                                    Cntx.AddRelation(anInfo.Reference, "XObjects1Refs", publishedRefs[i]);
                                }
                                if (publishedRefs[i].ClassId == classIdDM)
                                {
                                    Cntx.AddRelation(anInfo.Reference, "XObjects2", publishedRefs[i]);
                                    Cntx.AddRelation(anInfo.Reference, "XObjects2Refs", publishedRefs[i]);
                                }
                                if (publishedRefs[i].ClassId == classIdOU)
                                {
                                    Cntx.AddRelation(anInfo.Reference, "YObjects1", publishedRefs[i]);
                                    Cntx.AddRelation(anInfo.Reference, "YObjects1Refs", publishedRefs[i]);
                                }
                                if (publishedRefs[i].ClassId == classIdMP)
                                {
                                    Cntx.AddRelation(anInfo.Reference, "YObjects2", publishedRefs[i]);
                                    Cntx.AddRelation(anInfo.Reference, "YObjects2Refs", publishedRefs[i]);
                                }
                            }
                        }
                        break;

                    case "CopyMap":
                        // The source map is read from the model source. A null result stops the
                        // copy before any relation is added.
                        AlfaInstance sourceInstance = Cntx.ModelSource.GetActualInstance(aFromRef);

                        if (sourceInstance == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The source instance has not been found."));
                        }

                        AlfaInstance targetInstance = anInfo.Instance;
                        AlfaReference targetInstanceRef = anInfo.Reference;
                        // The source map's content is copied into the new instance first, and the
                        // strategy and folder links are added afterwards.
                        ITStrategyManager.CreateMapAsCopy(Cntx, sourceInstance, targetInstance);
                        string parentClassName1 = Cntx.GetClassName(anObject.BaseReference);

                        switch (parentClassName1)
                        {
                            case "ITStrategy":
                                Cntx.AddRelation(targetInstanceRef, MetaAtt.ITStrategyMap.ITStrategy, anObject.BaseReference);
                                break;

                            case "ITStrategyMapFolder":
                                // Here the folder's strategy is read straight from the folder
                                // reference, rather than from a loaded instance as in
                                // OnCreateInstance.
                                AlfaReference itStrategyRef = Cntx.GetRefValue(anObject.BaseReference, MetaAtt.ITStrategyMapFolder.ITStrategy);
                                Cntx.AddRelation(targetInstanceRef, MetaAtt.ITStrategyMap.ITStrategy, itStrategyRef);
                                // anInfo.Reference is the same value that was stored in
                                // targetInstanceRef.
                                Cntx.AddRelation(anInfo.Reference, MetaAtt.ITStrategyMap.Folder, anObject.BaseReference);
                                break;
                        }

                        break;
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// This is called when an object is detached from the parent
        /// </summary>
        /// <param name="anObject">parent object</param>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string className = Cntx.GetClassName(anObject.BaseReference);

                switch (className)
                {
                    case "ITStrategy":
                        // Detaching from a strategy is refused, because removing the ITStrategy
                        // link would leave the map without a strategy. Only deletion is allowed
                        // there.
                        throw new AlfaSolutionException(SolTr.Translate("The IT strategy map can only be deleted from the IT strategy. It cannot be detached from the IT strategy."));

                    case "ITStrategyMapFolder":
                        // Detaching from a folder removes only the Folder link. The ITStrategy
                        // relation stays, so the map reappears in the strategy-level list of
                        // OnGetData.
                        Cntx.RemoveRelation(anInfo.Reference, MetaAtt.ITStrategyMap.Folder, anObject.BaseReference);
                        break;
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// This is called when a selector is wishing to be retrieved
        /// </summary>
        /// <param name="anObject">parent object</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For CreateFromVM the picker offers value nodes. For any other action it offers
                // the maps of the parent's strategy.
                if (anInfo.Name == "CreateFromVM")
                {
                    // get only the value nodes with the right stereotype
                    AlfaStrArray stereotypes = SolutionFactory.CreateValueManager(Cntx).GetStereotypes4MappingClass("ITStrategyMap");
                    string stereoSql = "";
                    if (stereotypes.Count == 0)
                    {
                        // special case, if no stereotype is mapped only value nodes without stereotype are offered
                        stereoSql = "Stereotype IS NULL";
                    }
                    else
                    {
                        for (int ii = 0; ii < stereotypes.Count; ii++)
                        {
                            // Each term starts with a space. For example, stereotypes A and B
                            // build " Stereotype LIKE 'A' Stereotype LIKE 'B'", which is wrapped
                            // below as "(OR  Stereotype LIKE 'A' Stereotype LIKE 'B')".
                            stereoSql += " Stereotype LIKE '" + stereotypes[ii] + "'";
                        }

                        stereoSql = "(OR " + stereoSql + ")";
                    }

                    anInfo.SelectorInfo.AddClassSql("ValueNode", stereoSql);
                }
                else
                {
                    string className = Cntx.GetClassName(anObject.BaseReference);

                    AlfaReference parentITStrategy = anObject.BaseReference;
                    // If anObject is an ITStrategyMapFolder, we have to take its parent strategy for comparison below.
                    if (className == MetaDef.ITStrategyMapFolder.Class)
                    {
                        // This is the same resolution as in OnAddInstance, so the picker lists
                        // maps that OnAddInstance accepts.
                        parentITStrategy = Cntx.GetRefValue(anObject.BaseReference, MetaDef.ITStrategyMapFolder.ITStrategy);
                    }

                    anInfo.SelectorInfo.MultiSelect = true;
                    anInfo.SelectorInfo.Caption = "Select Strategy Map";
                    // The filter uses the ITStrategy relation only, so maps already filed in a
                    // folder are offered as well.
                    anInfo.SelectorInfo.AddClassSql("ITStrategyMap", MetaAtt.ITStrategyMap.ITStrategy + " Contains '" + parentITStrategy + "'");
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }
    }
}
