/*
 * Builds a data usage diagram for technical services: for a business object or a business data
 * item it loads the service operations, services and local components that use the data, the
 * information flows that carry it, and the components and applications shown as nodes.
 * GetDiagramObjects runs first. It replaces the shared dictionaries and fills them through
 * GetServiceOperationInfo, GetServiceInfo, GetLocalComponentInfo and UpdateLocalComponentInfo, in
 * that order, before it loads flows, nodes and usage rows. GetConnectionData and UpdateCRUDNode
 * then read those dictionaries: the first attaches source-side and target-side data to each link,
 * and the second colours a node when its incoming flows and its read usage disagree. Each
 * flow-keyed usage entry carries a category, and the query that creates the entry decides which
 * later rows may add to it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlfaCore;
using AlfaDesign;
using QuanoLix;
using ObdaLix;
using System.Drawing;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class BO_TechServiceDataUsageDiagram : BO_DataUsageDiagram
	{
		/// <summary>
		/// Usage flag column names with the BDU. prefix; they are appended to the column list of
		/// each usage query.
		/// </summary>
		AlfaStrArray	bduFlags;
		/// <summary>
		/// Usage entries per information flow, taken from service operations or services whose
		/// interface type is Source, or from local components that are the flow's source interface.
		/// </summary>
		Dictionary< AlfaReference, BusinessDataCRUDArray >	ifSourceCRUD = new Dictionary< AlfaReference, BusinessDataCRUDArray >();
		/// <summary>
		/// The target-side counterpart of ifSourceCRUD, filled from interface type Target or from
		/// the flow's target interface.
		/// </summary>
		Dictionary< AlfaReference, BusinessDataCRUDArray >	ifTargetCRUD = new Dictionary< AlfaReference, BusinessDataCRUDArray >();
		/// <summary>
		/// Usage entries per service owner or per local component, keyed by that reference;
		/// GetAppCRUD reads these before it falls back to raw usage rows.
		/// </summary>
		Dictionary< AlfaReference, BusinessDataCRUDArray >	ownerCRUD = new Dictionary< AlfaReference, BusinessDataCRUDArray >();
		/// <summary>
		/// Local components per owning application, which GetAppCRUD walks to gather an
		/// application's usage.
		/// </summary>
		Dictionary< AlfaReference, AlfaRefArray >	appComp = new Dictionary< AlfaReference, AlfaRefArray >();

		public BO_TechServiceDataUsageDiagram()
		{
			// AddPrefix is applied so that the names match the BDU alias used in the usage joins.
			bduFlags = new AlfaStrArray( "Create,Read,Update,Delete,Processing", ',' );
			bduFlags.AddPrefix( "BDU." );
		}
		protected override bool	NotDefined()
		{
			// Both the node set and the usage rows are needed; dsDataUsage stays null when
			// GetDiagramObjects found no nodes.
			if( dsApp == null || dsDataUsage == null )
				return true;

			return false;
		}
		protected override ObjectConnectionData	GetConnectionData( int dsIndex )
		{
			int		localCompClass = Cntx.GetClassId( "LocalComponent" );
			AlfaReference	ifRef = dsIFlow[dsIndex].Reference;
			AlfaReference	fromOwner = dsIFlow.GetReference( dsIndex, "FromOwner" );
			AlfaReference	toOwner = dsIFlow.GetReference( dsIndex, "ToOwner" );
			AlfaReference	sourceInterfaceRef = dsIFlow.GetReference( dsIndex, "SourceInterface" );
			AlfaReference	targetInterfaceRef = dsIFlow.GetReference( dsIndex, "TargetInterface" );
			AlfaRefArray	conDataRefs = dsIFlow.GetRefArray( dsIndex, "Data" );
			// Only data in the diagram's selection is kept on the link, even when the flow carries
			// more.
			conDataRefs = conDataRefs.Intersection( dataRefs );

			ObjectConnectionData	conData = new ObjectConnectionData( ifRef, fromOwner, toOwner );
			conData.dataRefs = conDataRefs;
			conData.fromCompRef = sourceInterfaceRef;
			conData.toCompRef = targetInterfaceRef;

			BusinessDataCRUDArray	ifCRUD;
			// If the flow's source side recorded usage, the data of that usage, again limited to
			// the selection, becomes the link's direct source data; the target side below works
			// the same way.
			if( ifSourceCRUD.TryGetValue( ifRef, out ifCRUD ) )
			{
				conDataRefs = ifCRUD.GetData();
				conData.fromDirectDataRefs = conDataRefs.Intersection( dataRefs );
			}
			if( ifTargetCRUD.TryGetValue( ifRef, out ifCRUD ) )
			{
				conDataRefs = ifCRUD.GetData();
				conData.toDirectDataRefs = conDataRefs.Intersection( dataRefs );
			}
			return conData;
		}
		/// <summary>
		/// Empty override: calls to it do nothing for this diagram.
		/// </summary>
		protected override void	UpdateFromToData( ObjectConnectionData conData )
		{
		}
		/// <summary>
		/// Gathers the usage of every component recorded for the application in appComp. A
		/// component with entries in ownerCRUD contributes those; any other component gets entries
		/// built from its dsDataUsage rows through bduHash. An application without components
		/// yields an empty array, and the built entries are not stored, so each call builds them
		/// again.
		/// </summary>
		BusinessDataCRUDArray	GetAppCRUD( AlfaReference anAppRef )
		{
			BusinessDataCRUDArray	crudArray = new BusinessDataCRUDArray();
			{
				AlfaRefArray	compRefs;
				if( appComp.TryGetValue( anAppRef, out compRefs ) )
				{
					foreach( AlfaReference compRef in compRefs )
					{
						BusinessDataCRUDArray	compDataUsage;
						if( ownerCRUD.TryGetValue( compRef, out compDataUsage ) )
						{
							crudArray.AddRange( compDataUsage );
						}
						else
						{
							// Components without usage rows give null here and are skipped.
							AlfaIntArray		compBdus = (AlfaIntArray)bduHash[compRef];
							if( compBdus != null && compBdus.Count > 0 )
							{
								compDataUsage = new BusinessDataCRUDArray();
								for( int i = 0; i < compBdus.Count; i++ )
								{
									BusinessDataCRUD	crud = GetCRUD( dsDataUsage, compBdus[i] );
									compDataUsage.Add( crud );
								}
								crudArray.AddRange( compDataUsage );
							}
						}
					}
				}
			}
			return	crudArray;
		}
		protected override void	UpdateCRUDNode( AlfaDiagramUserItem	anItem )
		{
			// Only items that are rows of dsApp are checked; other diagram items are left as they
			// are.
			if( dsApp.Rows.IndexOf( anItem.ObjRef ) == -1 )
				return;

			BusinessDataCRUDArray	appCRUD = GetAppCRUD( anItem.ObjRef );
			bool	fromToOk = true;
			// First check: for each incoming link whose flow has target-side usage, the
			// application must read every data item the link carries. Example: a link carrying D
			// into an application whose combined usage of D lacks Read clears fromToOk.
			for( int i = 0; i < anItem.Inputs.Count; i++ )
			{
				AlfaDiagramLink		link = anItem.Inputs[i];
				ObjectConnectionData	conData = (ObjectConnectionData)link.Tag;
				if( conData != null )
				{
					BusinessDataCRUDArray	ifCRUD;
					if( !ifTargetCRUD.TryGetValue( link.ObjRef, out ifCRUD ) )
						ifCRUD = null;

					for( int j = 0; j < conData.dataRefs.Count; j++ )
					{
						AlfaReference	dataRef = (AlfaReference)conData.dataRefs[j];
						// Only the presence of target-side usage for the flow matters here; its
						// entries are not inspected.
						if( ifCRUD != null && !appCRUD.GetCRUDUnion( dataRef ).Read )
						{
							fromToOk = false;
							break;
						}
					}
					if( !fromToOk )
						break;
				}
			}
			// Second check: each Read entry of the application needs an incoming link whose
			// ToDirect equals the entry's object and whose data contains the entry's data.
			// Example: if component C reads D, some input must have ToDirect C and carry D;
			// otherwise dataOk is cleared.
			bool	dataOk = true;
			for( int i = 0; i < appCRUD.Count; i++ )
			{
				BusinessDataCRUD	crud = appCRUD[i];
				if( crud.Read )
				{
					bool	dataFound = false;
					for( int j = 0; j < anItem.Inputs.Count; j++ )
					{
						AlfaDiagramLink		link = anItem.Inputs[j];
						ObjectConnectionData	conData = (ObjectConnectionData)link.Tag;
						if( conData != null && conData.ToDirect.Equals( crud.Object ) )
						{
							if( conData.dataRefs.Contains( crud.Data ) )
							{
								dataFound = true;
								break;
							}
							if( dataFound )
								break;
						}
					}
					if( !dataFound )
					{
						dataOk = false;
						break;
					}
				}
			}
			// inconsistent flow
			if( !fromToOk )
				anItem.EnforceBackColor( Color.LavenderBlush );
			// required input missing
			if( !dataOk )
				anItem.EnforceBackColor( Color.LemonChiffon );

			// baseClassName is the member value, not the local one in GetDiagramObjects. A node
			// shows the union of all its usage, or an empty CRUD when it has none, and it may
			// already carry both colours set above.
			if( baseClassName == "BusinessData" )
			{
				BusinessDataCRUD	appCRUDData = null;
				if( appCRUD.Count > 0 )
					appCRUDData = appCRUD.GetCRUDUnion();
				else
					appCRUDData = new BusinessDataCRUD();

				string	crudText = appCRUDData.ToString();
				anItem.SetText( "CRUD", crudText );
			}
		}
		/// <summary>
		/// Loads everything the diagram draws for the base reference. A business object expands to
		/// its business data, a business data item stands alone, and any other class keeps the
		/// current dataRefs.
		/// </summary>
		protected override void	GetDiagramObjects( AlfaReference aBaseRef )
		{
			string	baseClassName = Cntx.GetClassName( aBaseRef );
			switch( baseClassName )
			{
			default:
				break;
			case "BusinessObject":
				AlfaSql sqlData = new AlfaSql( "BusinessData", "" );
				sqlData.Where = "Type = '" + aBaseRef + "'";
				AlfaDataSet	dsBusinessData = Cntx.GetDataSet( sqlData );
				// An object without data ends the load here, before the dictionaries and datasets
				// below are replaced.
				if( dsBusinessData.Count == 0 )
					return;
				dataRefs = dsBusinessData.GetRowsReferences();
				break;
			case "BusinessData":
				dataRefs = new AlfaRefArray( aBaseRef );
				break;
			}

			AlfaSql			sql = null;
			AlfaRefArray	selectableAppRef = null;
			// The dictionaries are replaced, not cleared. The queries that fill them must keep
			// their order, because a flow-keyed entry keeps the category of the query that created
			// it.
			ifSourceCRUD = new Dictionary< AlfaReference, BusinessDataCRUDArray >();
			ifTargetCRUD = new Dictionary< AlfaReference, BusinessDataCRUDArray >();
			ownerCRUD = new Dictionary< AlfaReference, BusinessDataCRUDArray >();
			appComp = new Dictionary< AlfaReference, AlfaRefArray >();

			RefHashArray appRefs = new RefHashArray();
			// The owners of the service operations and services that use the data become candidate
			// applications, with empty and duplicate references dropped.
			selectableAppRef = GetServiceOperationInfo().GetColumnRefArray( "Service.Owner" );
			selectableAppRef.RemoveEmpty();
			selectableAppRef.RemoveDuplications();
			appRefs.Adjoin( selectableAppRef );

			selectableAppRef = GetServiceInfo().GetColumnRefArray( "Service.Owner" );
			selectableAppRef.RemoveEmpty();
			selectableAppRef.RemoveDuplications();
			appRefs.Adjoin( selectableAppRef );

			RefHashArray compRefs = new RefHashArray();
			// compRefs becomes the node set: local component owners here, then the owners added by
			// UpdateLocalComponentInfo, then the flow endpoints.
			GetLocalComponentInfo( compRefs );
			// This must run after the service queries, so that ownerCRUD already holds the usage a
			// local component can copy from its component.
			UpdateLocalComponentInfo( appRefs, compRefs );

			AlfaStrArray	ifFlags = new AlfaStrArray( "FromOwner,ToOwner,Data,SourceInterface,TargetInterface", ',' );
			sql = new AlfaSql( "InformationFlow", ifFlags.ToCommaString(), "" );
			// Selects flows that carry any of the data and have a source or target interface set,
			// written in the query language's prefix AND/OR form.
			sql.Where = "(AND Data ContainsOR " + dataRefs.ToSqlString()
				+ "(OR SourceInterface IS NOT NULL TargetInterface IS NOT NULL))";

			dsIFlow = Cntx.GetDataSet( sql );
			// Endpoints come from all fetched flows, before the list is cut to maxLinkCount below.
			compRefs.Adjoin( dsIFlow.GetColumnRefArray( "FromOwner" ) );
			compRefs.Adjoin( dsIFlow.GetColumnRefArray( "ToOwner" ) );
			// Rows past the limit are removed and the threshold warning is raised; for example,
			// 120 flows with a limit of 100 keep the first 100.
			if( dsIFlow.Count > maxLinkCount )
			{
				dsIFlow.Rows.RemoveRange( maxLinkCount, dsIFlow.Count - maxLinkCount );
				bShowThresholdWarning = true;
			}

			// Name and version rows for every collected node reference, cut to maxNodeCount in the
			// same way.
			dsApp = Cntx.GetDataSet( compRefs.RefArray, "Name,Version", "" );
			if( dsApp.Count > maxNodeCount )
			{
				dsApp.Rows.RemoveRange( maxNodeCount, dsApp.Count - maxNodeCount );
				bShowThresholdWarning = true;
			}
			// With no nodes the usage query is skipped. dsDataUsage is then null, and
			// NotDefined reports the diagram as undefined.
			if( dsApp.Count > 0 )
			{
				sql = new AlfaSql( "BusinessDataUsage", "Object,Data,Create,Read,Update,Delete,Processing" );
				sql.Where = "Data IN " + dataRefs.ToString_AQL();
				dsDataUsage = Cntx.GetDataSet( sql );
				// bduHash maps each object that uses the data to integers, which GetAppCRUD passes
				// to GetCRUD along with dsDataUsage.
				bduHash = dsDataUsage.CreateHashTableForColumn( "Object" );
			}
			else
			{
				dsDataUsage = null;
				bduHash = null;
			}
		}
		/// <summary>
		/// Loads the service operations that use the selected data, with their service owner, usage
		/// flags and any flow reached through an interface system's technical operations. Once the
		/// BDU. prefix is removed, the usage columns read Data, Create and so on. Each row feeds
		/// ifSourceCRUD or ifTargetCRUD by interface type, and ownerCRUD under a non-empty service
		/// owner.
		/// </summary>
		AlfaDataSet	GetServiceOperationInfo()
		{
			AlfaSql	sql = new AlfaSql( "ServiceOperation", "ServiceOperation.Service,Service.Owner,BDU.Data,InterfaceSystem.InterfaceType,InformationFlow.TargetInterface,InformationFlow.REFSTR," + bduFlags.ToCommaString() );
			sql.Join = "INNERJOIN Service ON ServiceOperation.Service = Service.REFSTR\r\n"
				+ "INNERJOIN BusinessDataUsage AS BDU ON BDU.Object = ServiceOperation.REFSTR\r\n"
				+ "LEFTJOIN InterfaceSystem ON InterfaceSystem.TechnicalOperations = ServiceOperation.REFSTR\r\n"
				+ "LEFTJOIN InformationFlow ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";
			sql.Where = "BDU.Data IN " + dataRefs.ToString_AQL();
			AlfaDataSet	dsOpInfo = Cntx.GetDataSet( sql );

			dsOpInfo.Columns.RemovePrefix( "BDU." );

			for( int i = 0; i < dsOpInfo.Count; i++ )
			{
				AlfaReference	ifRef = dsOpInfo.GetReference( i, "InformationFlow.REFSTR" );
				string	ifCategory = dsOpInfo.GetString( i, "InterfaceSystem.InterfaceType", false );
				AlfaReference	dataRef = dsOpInfo.GetReference( i, "Data" );

				// Rows without a flow skip the flow maps, and interface types other than Source
				// and Target are ignored. This query runs first, so it adds its rows without a
				// category check.
				if( !ifRef.IsEmpty )
				{
					BusinessDataCRUD	crud = GetCRUD( dsOpInfo, i, ifRef, dataRef );

					Dictionary< AlfaReference, BusinessDataCRUDArray >	dict = null;
					switch( ifCategory )
					{
					case "Source":
						dict = ifSourceCRUD;
						break;
					case "Target":
						dict = ifTargetCRUD;
						break;
					}
					if( dict != null )
					{
						BusinessDataCRUDArray	crudArray;
						if( !dict.TryGetValue( ifRef, out crudArray ) )
						{
							crudArray = new BusinessDataCRUDArray();
							crudArray.Category = "ServiceOperation";
							dict.Add( ifRef, crudArray );
						}
						crudArray.Add( crud );
					}
				}

				{
					// Die Applikation haben wir schon mit GetServiceOperationInfo().GetColumnRefArray( "Service.Owner" ) ermittelt
					AlfaReference	ownerRef = dsOpInfo.GetReference( i, "Service.Owner" );
					if( !ownerRef.IsEmpty )
					{
						BusinessDataCRUD	crud = GetCRUD( dsOpInfo, i, ownerRef, dataRef );
						BusinessDataCRUDArray	ownerCRUDArray;
						if( !ownerCRUD.TryGetValue( ownerRef, out ownerCRUDArray ) )
						{
							ownerCRUDArray = new BusinessDataCRUDArray();
							ownerCRUD.Add( ownerRef, ownerCRUDArray );
						}
						ownerCRUDArray.Adjoin( crud );
					}
				}
			}
			return dsOpInfo;
		}
		/// <summary>
		/// Works like GetServiceOperationInfo for services reached directly through an interface
		/// system's technical services.
		/// </summary>
		AlfaDataSet	GetServiceInfo()
		{
			AlfaSql	sql = new AlfaSql( "Service", "Service.Owner,BDU.Data,InterfaceSystem.InterfaceType,InformationFlow.TargetInterface,InformationFlow.REFSTR," + bduFlags.ToCommaString() );
			sql.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Object = Service.REFSTR\r\n"
				+ "LEFTJOIN InterfaceSystem ON InterfaceSystem.TechnicalServices = Service.REFSTR\r\n"
				+ "LEFTJOIN InformationFlow ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";
			sql.Where = "BDU.Data IN " + dataRefs.ToString_AQL();
			AlfaDataSet	dsOpInfo = Cntx.GetDataSet( sql );

			dsOpInfo.Columns.RemovePrefix( "BDU." );

			for( int i = 0; i < dsOpInfo.Count; i++ )
			{
				AlfaReference	ifRef = dsOpInfo.GetReference( i, "InformationFlow.REFSTR" );
				string	ifCategory = dsOpInfo.GetString( i, "InterfaceSystem.InterfaceType", false );
				AlfaReference	dataRef = dsOpInfo.GetReference( i, "Data" );

				if( !ifRef.IsEmpty )
				{
					BusinessDataCRUD	crud = GetCRUD( dsOpInfo, i, ifRef, dataRef );

					Dictionary< AlfaReference, BusinessDataCRUDArray >	dict = null;
					switch( ifCategory )
					{
					case "Source":
						dict = ifSourceCRUD;
						break;
					case "Target":
						dict = ifTargetCRUD;
						break;
					}
					if( dict != null )
					{
						BusinessDataCRUDArray	crudArray;
						if( !dict.TryGetValue( ifRef, out crudArray ) )
						{
							crudArray = new BusinessDataCRUDArray();
							crudArray.Category = "Service";
							dict.Add( ifRef, crudArray );
						}
						// A flow entry created by the service operation query keeps the category
						// ServiceOperation, so service rows are not added to it.
						if( crudArray.Category == "Service" )
						{
							crudArray.Add( crud );
						}
					}
				}

				{
					// Die Applikation haben wir schon mit GetServiceInfo().GetColumnRefArray( "Service.Owner" ) ermittelt
					AlfaReference	ownerRef = dsOpInfo.GetReference( i, "Service.Owner" );
					if( !ownerRef.IsEmpty )
					{
						BusinessDataCRUD	crud = GetCRUD( dsOpInfo, i, ownerRef, dataRef );
						BusinessDataCRUDArray	ownerCRUDArray;
						if( !ownerCRUD.TryGetValue( ownerRef, out ownerCRUDArray ) )
						{
							ownerCRUDArray = new BusinessDataCRUDArray();
							ownerCRUD.Add( ownerRef, ownerCRUDArray );
						}
						ownerCRUDArray.Adjoin( crud );
					}
				}
			}
			return dsOpInfo;
		}
		/// <summary>
		/// Loads the local components that use the selected data, with any flow on which the
		/// component is the source or target interface. Rows without a flow record nothing. The
		/// parameter receives each component's owner, and the caller passes in the node set.
		/// </summary>
		AlfaDataSet	GetLocalComponentInfo( RefHashArray appRefs )
		{
			AlfaSql	sql = new AlfaSql( "LocalComponent", "LocalComponent.Owner,BDU.Data,InformationFlow.SourceInterface,InformationFlow.TargetInterface,InformationFlow.REFSTR," + bduFlags.ToCommaString() );
			sql.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Object = LocalComponent.REFSTR\r\n"
				+ "LEFTJOIN InformationFlow ON (OR InformationFlow.SourceInterface = LocalComponent.REFSTR InformationFlow.TargetInterface = LocalComponent.REFSTR)";
			sql.Where = "BDU.Data IN " + dataRefs.ToString_AQL();
			AlfaDataSet	dsOpInfo = Cntx.GetDataSet( sql );

			dsOpInfo.Columns.RemovePrefix( "BDU." );

			for( int i = 0; i < dsOpInfo.Count; i++ )
			{
				AlfaReference	compRef = dsOpInfo[i].Reference;
				AlfaReference	ifRef = dsOpInfo.GetReference( i, "InformationFlow.REFSTR" );
				AlfaReference	dataRef = dsOpInfo.GetReference( i, "Data" );

				BusinessDataCRUD	crud = null;

				if( !ifRef.IsEmpty )
				{
					crud = GetCRUD( dsOpInfo, i, ifRef, dataRef );

					BusinessDataCRUDArray	ifCRUDArray;
					Dictionary< AlfaReference, BusinessDataCRUDArray >	dict = null;
					AlfaReference	sourceInterfaceRef = dsOpInfo.GetReference( i, "InformationFlow.SourceInterface" );
					AlfaReference	targetInterfaceRef = dsOpInfo.GetReference( i, "InformationFlow.TargetInterface" );
					// The source side is tested first, so a flow with the component at both ends
					// is filed as source.
					if( compRef.Equals( sourceInterfaceRef ) )
					{
						dict = ifSourceCRUD;
					}
					else if( compRef.Equals( targetInterfaceRef ) )
					{
						dict = ifTargetCRUD;
					}
					if( dict != null )
					{
						if( !dict.TryGetValue( ifRef, out ifCRUDArray ) )
						{
							ifCRUDArray = new BusinessDataCRUDArray();
							ifCRUDArray.Category = "LocalComponent";
							dict.Add( ifRef, ifCRUDArray );
						}
						// if the interface ship crud data alread belongs to a service
						// we have to skip the crud data in the local component
						// else we don't know if you mean the service data or component
						if( ifCRUDArray.Category == "LocalComponent" )
							ifCRUDArray.Add( crud );
					}

					// the components application;
					AlfaReference	appRef = dsOpInfo.GetReference( i, "LocalComponent.Owner" );
					appRefs.Adjoin( appRef );
					AlfaRefArray	compRefArray;
					if( !appComp.TryGetValue( appRef, out compRefArray ) )
					{
						compRefArray = new AlfaRefArray();
						appComp.Add( appRef, compRefArray );
					}
					compRefArray.Adjoin( compRef );

					// the component could be an owner or a consumer of data
					crud = new BusinessDataCRUD( crud );
					crud.Object = compRef;

					if( !ownerCRUD.TryGetValue( compRef, out ifCRUDArray ) )
					{
						ifCRUDArray = new BusinessDataCRUDArray();
						ownerCRUD.Add( compRef, ifCRUDArray );
					}
					ifCRUDArray.Adjoin( crud );
				}
			}
			return dsOpInfo;
		}
		/// <summary>
		/// The first parameter holds the service owners, and the second receives owning
		/// applications. Service owners of class Component pull in the local components built on
		/// them, and any such local component without its own usage copies the component's
		/// ownerCRUD entries, with the object reset to itself. Service owners that are local
		/// components only add their owner and the application mapping.
		/// </summary>
		void	UpdateLocalComponentInfo( RefHashArray srvCompRefs, RefHashArray appRefs )
		{
			// get owner applications of systems
			int		classComp = Cntx.GetClassId( "Component" );
			AlfaRefArray	compRefs = srvCompRefs.RefArray.GetArrayIfClass( classComp, true );
			if( compRefs.Count > 0 )
			{
				AlfaSql	sql = new AlfaSql( "LocalComponent", "Component,Owner", "" );
				sql.Where = "Component ContainsOR " + compRefs.ToSqlString();
				AlfaDataSet	locCompInfo = Cntx.GetDataSet( sql );
				for( int i = 0; i < locCompInfo.Count; i++ )
				{
					AlfaReference	compRef = locCompInfo[i].Reference;
					AlfaReference	sysRef = locCompInfo.GetReference( i, "Component" );
					AlfaReference	appRef = locCompInfo.GetReference( i, "Owner" );
					appRefs.Adjoin( appRef );
					AlfaRefArray	compRefArray;
					if( !appComp.TryGetValue( appRef, out compRefArray ) )
					{
						compRefArray = new AlfaRefArray();
						appComp.Add( appRef, compRefArray );
					}
					compRefArray.Adjoin( compRef );

					BusinessDataCRUDArray	crudArray;
					if( !ownerCRUD.TryGetValue( compRef, out crudArray ) )
					{
						if( ownerCRUD.TryGetValue( sysRef, out crudArray ) )
						{
							BusinessDataCRUDArray	compUsage = (BusinessDataCRUDArray)crudArray.Clone();
							compUsage.SetObject( compRef );
							ownerCRUD.Add( compRef, compUsage );
						}
					}
				}
			}

			classComp = Cntx.GetClassId( "LocalComponent" );
			// Service owners that are themselves local components only add their owner to the node
			// set and to appComp.
			compRefs = srvCompRefs.RefArray.GetArrayIfClass( classComp, true );
			if( compRefs.Count > 0 )
			{
				AlfaSql	sql = new AlfaSql( "LocalComponent", "Owner", "" );
				sql.Where = "REFSTR IN " + compRefs.ToString_AQL();
				AlfaDataSet	locCompInfo = Cntx.GetDataSet( sql );
				for( int i = 0; i < locCompInfo.Count; i++ )
				{
					AlfaReference	compRef = locCompInfo[i].Reference;
					AlfaReference	appRef = locCompInfo.GetReference( i, "Owner" );
					appRefs.Adjoin( appRef );
					AlfaRefArray	compRefArray;
					if( !appComp.TryGetValue( appRef, out compRefArray ) )
					{
						compRefArray = new AlfaRefArray();
						appComp.Add( appRef, compRefArray );
					}
					compRefArray.Adjoin( compRef );
				}
			}
		}
	}
}
