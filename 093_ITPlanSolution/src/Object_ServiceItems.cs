/*
 * Lists the service items linked to a base object, and offers "Add ..." buttons that create new
 * items for a chosen service product. The first OnGetData loads the base instance, creates
 * ServiceProductManager (which reads its XML) and builds the child buttons under "&New"; later
 * calls reuse them. Each child button carries a tuple of product and item stereotype in Tag, plus
 * a selected class and a selector. OnGetSelector narrows the picker to the button's selected
 * class. OnDuplicateInstance, for "CreateNewItem", checks the picked product against the tuple and
 * then fills the new item's Object, Owner, stereotype and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System.Collections;

namespace ITPlanSolution {
    [AlfaClassAttribute( "PresentationObjectHandler" )]
    public class Object_ServiceItems : ObjectRelationDataSet {
        /// <summary>
        /// Loaded only once, together with mngr, so later name building uses the base object as it
        /// was on the first load.
        /// </summary>
        protected AlfaInstance baseInst;
        /// <summary>
        /// Null until the first OnGetData, and so it marks whether setup has already run.
        /// </summary>
        protected ServiceProductManager mngr;

        public Object_ServiceItems() {
            bAllowClipboard = false;
        }

        [AlfaMethodAttribute( "PresentationObjectHandler", "OnGetData" )]
        public override void OnGetData( AlfaPresentationDataSet anObject ) {
            try {
                // CreateButtons reads both baseInst and mngr, so both must be set before it runs.
                if( mngr == null ) {
                    baseInst = Cntx.ModelSource.GetInstance( anObject.BaseReference );
                    CreateManager();
                    CreateButtons( anObject );
                }

                ReadDefinition( anObject );
                // The view lists the ServiceItem properties to show as one comma-separated string.
                AlfaStrArray showProps = new AlfaStrArray( vx.GetClassShowProps( "ServiceItem" ), ',' );
                AlfaDataSet ds = mngr.GetProductItemsDataSetByObject( anObject.BaseReference, showProps );
                // On an empty result the empty set is assigned to anObject.DataSet and the method
                // returns without setting up columns.
                if( AlfaDataSet.IsNullOrEmpty( ds ) ) {
                    anObject.DataSet = ds;
                    return;
                }

                ds.SortColumns.Set( ds.Columns );
                ds.SortByColumn( "itmName" );
                ds.Info = new AlfaDataSetInfo() { FixedColCount = vx.NumberOfFixedColumns };

                AlfaClass itemClass = Cntx.FindClassByName( "ServiceItem" );
                for( int i = 0; i < showProps.Count; i++ ) {
                    AlfaProperty prop = itemClass.GetProperty( showProps [ i ] );
                    if( prop != null ) {
                        // Item columns carry the prefix "itm": the property "Name" is in column
                        // "itmName" and is captioned "Service Product Item". Properties that the
                        // class lacks get no caption.
                        int col = ds.GetColIndex( "itm" + showProps [ i ] );
                        int colWidth = AlfaDataSet.GetDataSetColDefaultWidth( prop );
                        if( prop.Name == "Name" ) {
                            ds.Info.CreateColInfo( Tr.TranslateMM( "Service Product Item" ), col, colWidth );
                        }
                        else {
                            ds.Info.CreateColInfo( Cntx.GetPropertyCaption( itemClass, prop, true ), col, colWidth );
                        }
                    }
                }

                // The product name column is always captioned, with width 20.
                ds.Info.CreateColInfo( Tr.TranslateMM( "Service Product" ), ds.GetColIndex( "productName" ), 20 );
                anObject.DataSet = ds;
            } catch( Exception ex ) {
                anObject.ErrorState.Set( ex );
            }
        }

        /// <summary>
        /// Acts only for buttons made by AddStereotypeButtons, whose Parameters is "CreateNewItem";
        /// aSrcRef is the service product picked in the selector.
        /// </summary>
        [AlfaMethodAttribute( "PresentationObjectHandler", "OnDuplicateInstance" )]
        public override void OnDuplicateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef ) {
            try {
                if( anInfo.Parameters == "CreateNewItem" ) {
                    // The new item points to the base object through Object and to the picked
                    // product through Owner.
                    anInfo.Instance.PutValue( "Object", anObject.BaseReference );
                    anInfo.Instance.PutValue( "Owner", aSrcRef );
                    AlfaInstance serviceProduct = Cntx.GetInstance( aSrcRef );
                    if( serviceProduct != null ) {
                        // Shared message for both class and stereotype mismatches below.
                        string err = SolTr.Translate( "The current service provider is not allowed for the selected service product." );

                        // The tuple stored in Tag by AddStereotypeButtons.
                        var stereotypes = ( Tuple<ArtifactStereotype, ArtifactStereotype> ) anInfo.Button.Tag;
                        ArtifactStereotype productStereotype = stereotypes.Item1;
                        ArtifactStereotype itemStereotype = stereotypes.Item2;

                        // Unless the item stereotype allows duplications, a product already in the
                        // grid's productRef column is rejected. An empty grid skips the check.
                        if( !itemStereotype.GetBoolProperty( "AllowDuplications" ) ) {
                            var ds = (( AlfaPresentationDataSet ) anObject).DataSet;
                            if( !AlfaDataSet.IsNullOrEmpty( ds ) ) {
                                if( ( (ArrayList) ds.GetColumnRefArray( "productRef" ) ).Contains( aSrcRef ) ) {
                                    throw new AlfaSolutionException( SolTr.Translate( "The current service provider is already added to the selected service product." ) );
                                }
                            }
                        }

                        if( !productStereotype.ClassName.Equals( serviceProduct.Class.Name ) ) {
                            throw new AlfaSolutionException( err );
                        }

                        var stereotype = Cntx.GetStrValue( aSrcRef, "Stereotype" );
                        // A named product stereotype requires an exact match on the product's
                        // Stereotype value; an unnamed one accepts any.
                        if( !string.IsNullOrEmpty( productStereotype.Name ) && !productStereotype.Name.Equals( stereotype ) ) {
                            throw new AlfaSolutionException( err );
                        }

                        // The stereotype variable still holds the product's stereotype here. An
                        // unnamed item stereotype replaces it with its ClassName, and a non-empty
                        // ServiceItemStereotype property overrides both. Example: product
                        // stereotype "P", item stereotype named "I" with no override, so the new
                        // item gets "P".
                        if( string.IsNullOrEmpty( itemStereotype.Name ) ) {
                            stereotype = itemStereotype.ClassName;
                        }

                        var servicetemSteretype = itemStereotype.GetStringProperty( "ServiceItemStereotype" );
                        if( !string.IsNullOrEmpty( servicetemSteretype ) ) {
                            stereotype = servicetemSteretype;
                        }

                        anInfo.Instance.SetStereotypeAndID( stereotype );

                        // Example: Name "Mail" and Version "2" give "Mail v. 2", with "v."
                        // translated; an empty or missing Version leaves just "Mail".
                        var name = Cntx.GetStrValue( baseInst, "Name" );
                        if( baseInst.Class.HasProperty( "Version" ) ) {
                            var version = Cntx.GetStrValue( baseInst, "Version" );
                            if( !string.IsNullOrEmpty( version ) ) {
                                name += " " + SolTr.Translate( "v." ) + " " + version;
                            }
                        }
                        anInfo.Instance.PutValue( "Name", name );
                    }
                }
            } catch( Exception ex ) {
                anObject.ErrorState.Set( ex );
            }
        }

        /// <summary>
        /// Restricts the picker to the class on the pressed button. When that value has a
        /// stereotype part, as in "ServiceProduct:" plus a name, an SQL filter on Stereotype is
        /// added for that class.
        /// </summary>
        [AlfaMethodAttribute( "PresentationObjectHandler", "OnGetSelector" )]
        public override void OnGetSelector( AlfaPresentationObject anObject, AlfaActionInfo anInfo ) {
            try {
                if( anInfo.SelectorInfo != null ) {
                    anInfo.SelectorInfo.SelectableClasses.Set( anInfo.Button.SelectedClass );

                    string type = "";
                    string className = AlfaClass.ParseClassName( anInfo.Button.SelectedClass, ref type );
                    if( !string.IsNullOrEmpty( type ) ) {
                        anInfo.SelectorInfo.AddClassSql( className, "Stereotype = '" + type + "'" );
                    }
                }
            }
            catch( Exception ex ) {
                anObject.ErrorState.Set( ex );
            }
        }

        protected void CreateManager() {
            mngr = new ServiceProductManager( Cntx );
            // Reads the XML that fills ObjectClassStereotypes, which CreateButtons uses.
            mngr.ReadXml();
        }

        /// <summary>
        /// Looks up stereotype pairs first under "Class:Stereotype", then under the bare class
        /// name, and adds buttons for both lists. Buttons for the object's stereotype thus come
        /// before those for the whole class. Without an "&amp;New" button nothing is added and the
        /// root button id is not set.
        /// </summary>
        protected void CreateButtons( AlfaPresentationObject anObject ) {
            AlfaButton rootBtn = anObject.FindButtonByName( "&New" );
            if( rootBtn == null )
                return;

            var className = baseInst.Class.Name;

            var key = className;
            var type = Cntx.GetStrValue( baseInst, "Stereotype" );
            if( !type.IsEmptyOrNull() ) {
                key += ":" + type;
                List<Tuple<ArtifactStereotype, ArtifactStereotype>> stereotypes;
                if( mngr.ObjectClassStereotypes.TryGetValue( key, out stereotypes ) ) {
                    AddStereotypeButtons( rootBtn, stereotypes );
                }
            }

            List<Tuple<ArtifactStereotype, ArtifactStereotype>> objectStereotypes;
            if( mngr.ObjectClassStereotypes.TryGetValue( className, out objectStereotypes ) ) {
                AddStereotypeButtons( rootBtn, objectStereotypes );
            }
            // The root button gets the presentation id with "B" appended.
            anObject.RootButton.SetId( anObject.Id + "B" );
        }

        /// <summary>
        /// Product stereotypes without a caption get no button. A named stereotype "S" gives the
        /// button name "ServiceProduct_S" and the selected class "ServiceProduct:S"; an unnamed one
        /// gives plain "ServiceProduct" for both.
        /// </summary>
        private void AddStereotypeButtons( AlfaButton aRootBtn, List<Tuple<ArtifactStereotype, ArtifactStereotype>> stereotypes ) {
            foreach( var tuple in stereotypes ) {
                var productStereotype = tuple.Item1;
                if( string.IsNullOrEmpty( productStereotype.Caption ) )
                    continue;

                var className = "ServiceProduct";
                var productClass = className;

                var button = aRootBtn.CreateChildButton();
                button.Name = productClass;
                if( !string.IsNullOrEmpty( productStereotype.Name ) ) {
                    button.Name += "_" + productStereotype.Name;
                    productClass += ":" + productStereotype.Name;
                }

                button.ClassName = "ServiceItem";
                button.Parameters = "CreateNewItem";
                button.Caption = string.Format( SolTr.Translate( "Add {0}..." ), Tr.TranslateMM( productStereotype.Caption ) );

                button.Operation = ButtonOperation.Create;
                button.ApplyTo = "BaseInstance";
                button.EditAfterCreate = true;
                button.Transaction = true;
                button.SelectedClass = productClass;

                // The selector comes from the stereotype's own "Selector" property, then from the
                // solution for the class with stereotype, then for the bare class. If none is
                // found, the button is still added, but disabled.
                var selector = productStereotype.GetStringProperty( "Selector" );
                if( string.IsNullOrEmpty( selector ) ) {
                    selector = Cntx.ModelSource.Solution.GetClassSelector( productClass );
                }
                if( string.IsNullOrEmpty( selector ) ) {
                    selector = Cntx.ModelSource.Solution.GetClassSelector( className );
                }

                if( string.IsNullOrEmpty( selector ) ) {
                    button.Enabled = false;
                }
                button.ObjectSelector = selector;
                button.ShowStereotypeDlg = false;
                // OnDuplicateInstance reads this tuple back to check the picked product and set
                // the new item's stereotype.
                button.Tag = tuple;
            }
        }
    }
}
