/*
 * Duplicates a process diagram together with its flow objects. OnDuplicateInstance receives the
 * new diagram instance and lets DeepCopyDiagram load the source layout. DeepCopyDiagram copies the
 * semantic objects chosen by NeedToCopy through DeepCopySemObjects and points the layout items at
 * the copies. OnDuplicateInstance then renames the copy and links it to the base object. Objects
 * not chosen, such as business functions, stay shared by both diagrams.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass( "PresentationObjectHandler" )]
	public class PROC_ServiceDiagramsDataSet: ObjectDiagramsDataSet
	{
		public PROC_ServiceDiagramsDataSet()
		{
		}

    [AlfaMethod( "PresentationObjectHandler", "OnDuplicateInstance" )]
    public override void OnDuplicateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef )
    {
      try
      {
				AlfaReference newDiagramRef = anInfo.Instance.Reference;
		    DeepCopyDiagram( aSrcRef, anInfo.Instance );
		    string diagName = Cntx.GetStrValue( newDiagramRef, "NAME" );
		    diagName = SolTr.Translate( "Copy of" ) + " " + diagName;
		    Cntx.PutValue( newDiagramRef, "NAME", diagName );
		    Cntx.PutValue( newDiagramRef, "CHANGE_COMMENT", "" );
    
		    // The copy is attached to the base object through its Diagrams relation.
		    Cntx.AddRelation( anObject.BaseReference, "Diagrams", newDiagramRef );
      }
      catch ( Exception ex )
      {
				anObject.ErrorState.Set( ex, AppError.Error );
      }
    }

		protected void DeepCopyDiagram( AlfaReference aSrcRef,AlfaInstance aNewInst )
		{
			// The layout is loaded in memory; clearing the reference, tree node and deleted list
			// detaches it from the source before it is saved under the new reference.
			AlfaDiagram diag = Cntx.ModelSource.DiagramManager.LoadRuntimeDiagram( aSrcRef, Cntx.ModelSource );

			diag.Reference = AlfaReference.Empty;
			diag.TreeNodeReference = AlfaReference.Empty;
			diag.DeletedObjects.Clear();

			AlfaReference newDiagramRef = aNewInst.Reference;

			AlfaInstRefArray iRefs = new AlfaInstRefArray( diag.Objects.Count );

			// First pass: collects the semantic objects to duplicate and marks every item
			// modified.
			for ( int i=0;i<diag.Objects.Count;i++ )
			{
				AlfaDiagramObject diagItem = diag.Objects[i];

				diagItem.Reference = AlfaReference.Empty;

				AlfaReference semRef = diagItem.ObjRef;

				if ( NeedToCopy( semRef ) )
				{
					iRefs.Adjoin( diagItem.ObjRef );
				}

				diagItem.Modified = true;
			}

			// Loads the instances so DeepCopySemObjects can read each class through Instance; refs
			// whose instance is null are skipped there.
			Cntx.ModelSource.GetInstances( iRefs );

			Hashtable objRefHash = DeepCopySemObjects( iRefs, newDiagramRef);

			// The source diagram maps to the new one, so items pointing at the diagram itself are
			// redirected in the second pass; it is added after DeepCopySemObjects, so relation
			// copying does not use it.
			objRefHash.Add( aSrcRef, newDiagramRef );     // it's also added as diagram reference

			for ( int i=0;i<diag.Objects.Count;i++ )
			{
				AlfaDiagramObject diagItem = diag.Objects[i];

				diagItem.Reference = AlfaReference.Empty;

				AlfaReference semRef = diagItem.ObjRef;

				if ( !semRef.IsEmpty )
				{
					// Items whose object was not copied keep their original reference and so share
					// it with the source diagram.
					AlfaReference newRef = ( AlfaReference ) objRefHash[ semRef ];
					if ( newRef != null )
						diagItem.ObjRef = newRef;
				}

				diagItem.Modified = true;
			}

			diag.Modified = true;
			diag.Reference = newDiagramRef;

			Cntx.ModelSource.DiagramManager.SaveRuntimeDiagram( diag, Cntx.ModelSource );
		}

		/// <summary>
		/// Only the flow classes are copied; business functions, business objects, a blank class
		/// name and any other class stay shared.
		/// </summary>
		protected bool NeedToCopy( AlfaReference aRef )
		{
			if ( aRef.IsEmpty )
				return false;

			string className = Cntx.GetClassName( aRef );

			switch ( className )
			{
				case "BusinessFunction":
				case "BusinessObject":
				case "":
					return false;
				case "BFActivity":
				case "BFServiceActivity":
				case "BFEvent":
				case "BFGateway":
					return true;
				case "BFSequenceFlow":
				case "BFMessageFlow":
				case "BFAssociation":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Works in two passes: first every instance is created and mapped from source to copy,
		/// then relations are added, so a relation can target any copy whatever the order.
		/// Relations to objects outside the map are dropped, and each copy is owned by the new
		/// diagram.
		/// </summary>
		protected Hashtable DeepCopySemObjects( AlfaInstRefArray iRefs, AlfaReference aNewDiagramRef )
		{
			Hashtable objRefHash = new Hashtable();

			for ( int i=0;i<iRefs.Count;i++ )
			{
				AlfaReference objRef = iRefs[i];
				AlfaInstance objInst = iRefs[i].Instance;

				if ( objInst != null )
				{
					string className = objInst.Class.Name;

					AlfaInstance newInst = Cntx.CreateInstance( className );
					if ( newInst != null )
					{
						AlfaReference newObjRef = newInst.Reference;

						// The named properties are copied first, then the public properties.
						if ( GetCopyProperties( className ) != "" )
						{
							Cntx.CopyInstance( objRef, newObjRef, GetCopyProperties( className ) );
						}
						Cntx.CopyInstancePublicProperties( objRef, newObjRef );

						objRefHash.Add( objInst.Reference, newObjRef );
					}
				}
			}

			IDictionaryEnumerator iterator = objRefHash.GetEnumerator();
			while( iterator.MoveNext() )
			{
				AlfaReference refSrc = ( AlfaReference )iterator.Key;
				AlfaReference refDest = ( AlfaReference )iterator.Value;

				string className = Cntx.GetClassName( refDest );

				// Add Owner relation to the diagram
				Cntx.AddRelation( refDest, "OwnerDiagram", aNewDiagramRef );

				// Add relations
				switch ( className )
				{
					case "BFActivity":
						AddRelations( refSrc, "ConsistsOf", refDest, objRefHash );
						AddRelations( refSrc, "ConsistsOfIntegrity", refDest, objRefHash );
						AddRelation( refSrc, "OwnerActivity", refDest, objRefHash );
						break;
					case "BFServiceActivity":
						AddRelation( refSrc, "OwnerActivity", refDest, objRefHash );
						break;
					case "BFEvent":
						AddRelation( refSrc, "OwnerActivity", refDest, objRefHash );
						break;
					case "BFGateway":
						AddRelation( refSrc, "OwnerActivity", refDest, objRefHash );
						break;
					case "BFSequenceFlow":
					case "BFMessageFlow":
					case "BFAssociation":
						AddRelation( refSrc, "From", refDest, objRefHash );
						AddRelation( refSrc, "To", refDest, objRefHash );
						break;
				}
			}

			return objRefHash;
		}

		/// <summary>
		/// Multi-valued relation: each target that was copied is added to the copy; the others are
		/// left out.
		/// </summary>
		protected void AddRelations( AlfaReference aRef, string aPropName, AlfaReference aNewRef, Hashtable objRefHash )
		{
			AlfaRefArray refs = Cntx.GetRefArrayValue( aRef, aPropName );

			for ( int i=0;i<refs.Count;i++ )
			{
				AlfaReference newRef = ( AlfaReference ) objRefHash[refs[i]];
				if ( newRef != null )
					Cntx.AddRelation( aNewRef, aPropName, newRef );
			}
		}

		/// <summary>
		/// Single-valued variant of AddRelations; an empty source value adds nothing.
		/// </summary>
		protected void AddRelation( AlfaReference aRef, string aPropName, AlfaReference aNewRef, Hashtable objRefHash )
		{
			AlfaReference srcRef = Cntx.GetRefValue( aRef, aPropName );

			if ( !srcRef.IsEmpty )	
			{
				AlfaReference newRef = ( AlfaReference ) objRefHash[srcRef];
				if ( newRef != null )
					Cntx.AddRelation( aNewRef, aPropName, newRef );
			}
		}

		/// <summary>
		/// The properties copied for each class; relations are set afterwards from the copied set.
		/// </summary>
		protected string GetCopyProperties( string aClassName )
		{
			// Example: a BFEvent copies Name,Description,Owner,NavigationDiagram,Type,Trigger.
			string result = "Name,Description,Owner,NavigationDiagram";

			switch ( aClassName )
			{
				case "BFActivity":
					result += ",LoopType";
					break;
				case "BFServiceActivity":
					result += ",BusinessService,Operations";
					break;
				case "BFEvent":
					result += ",Type,Trigger";
					break;
				case "BFGateway":
					result += ",Type";
					break;
			}
			
			return result;
		}
	}
}
