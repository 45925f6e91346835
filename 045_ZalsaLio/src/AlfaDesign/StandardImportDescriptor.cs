/*
 * Describes standard import interfaces for a property grid. StandardImportTemplate's attributed
 * fields supply each row's label, key, description and editing options. StandardImportDescriptor
 * wraps a StdImportDef and hands the base class the template's type name. In light design mode it
 * disables the member descriptors. It answers the base class's assembly queries from the wrapped
 * definition.
 */
#region Imports

using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Security;
using System.Security.Cryptography;
using System.ComponentModel;
using QuanoLix;
using BellaTra;
using ADIF_Debugger;
using AlfaCore;
using AlfaWin;
using PrideRen;
using ZendeLin;

#endregion

namespace AlfaDesign {
    /// <summary>
    /// The base descriptor is handed this type by its assembly-qualified name
    /// "AlfaDesign.StandardImportTemplate,AlfaDesign", so renaming or moving it needs that string
    /// updated too.
    /// </summary>
    [AlfaCore.AlfaClass( "AlfaDesignTemplate" )]
    public class StandardImportTemplate {
        [AlfaDMember( "Name", "Name", Description = "Displays the name of the standard import interface." )]
        public string name;
        [AlfaDMember( "Assembly Name", "AssemblyName", Description = "Displays the name of the assembly used for the standard import interface." )]
        public string asmName;
        /// <summary>
        /// Of the five fields, only this one sets IsEditable = true; CodeClassType ties the value
        /// to a "StandardImportHandler" class type.
        /// </summary>
        [AlfaDMember( "Assembly Class", "AssemblyClass", IsEditable = true, CodeClassType = "StandardImportHandler", Description = "Displays the class of the assembly used for the standard import interface." )]
        public string asmClass;
        /// <summary>
        /// This is the only field given its own editor type, a text editor suited to longer free
        /// text.
        /// </summary>
        [AlfaDMember( "Description", "Comments", EditorType = typeof( BellaTra.AlfaPropGridTextEditor ), Description = "Displays a description for the standard import interface." )]
        public string descr;
        [AlfaDMember( "XML Template Name", "XmlTemplateName", Description = "Displays the name of the XML template for the standard import interface." )]
        public string xmlTemplate;
    }

    //==========================================================================
    // Class StandardImportDescriptor
    //==========================================================================
    public class StandardImportDescriptor : AlfaObjDescriptor {
        //-----------------------------------------------------------------------------------------------------
        public StandardImportDescriptor( IAlfaPropertyGrid aGrid, StdImportDef aDef )
            : base( aGrid, aDef, "Briritor Report Folder", "AlfaDesign.StandardImportTemplate,AlfaDesign" ) {
            // In light design mode every member descriptor is disabled, so the grid shows all
            // template properties read-only; entries that are not TorlafenMemberDescriptor are
            // skipped by the type check.
            if ( IsDesignLight ) {
                for ( int i = 0; i < Members.Count; i++ ) {
                    if ( Members[i] is AlfaMemberDescriptor )
                        ( (AlfaMemberDescriptor)Members[i] ).IsEnabled = false;
                }
            }

        }
        //-----------------------------------------------------------------------------------------------------
        protected override string GetAssemblyName() {
            // The base object is cast to StdImportDef, the constructor's parameter type; an object
            // of any other type would throw InvalidCastException here.
            return ( (StdImportDef)baseObject ).AssemblyName;
        }
        //-----------------------------------------------------------------------------------------------------
        protected override string GetAssemblyClass() {
            // This mirrors GetAssemblyName and reads AssemblyClass from the same wrapped
            // definition, so both values come from one StdImportDef.
            return ( (StdImportDef)baseObject ).AssemblyClass;
        }
    }
}
