/*
 * Exposes the part of an owner's SQL command list that matches Type: reading SqlCommands filters
 * the owner's commands, and assigning one writes the given commands back into the owner's list.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	public class ADIF_CommandGroup
 {
		/// <summary>
		/// The attribute Type 
		/// </summary>
        string type = "";

        ADIF_ICommandContainer owner = null;

        public ADIF_CommandGroup(ADIF_ICommandContainer anOwner, string aType)
        {
            owner = anOwner;
            type = aType;
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public ADIF_ICommandContainer Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public ADIF_SqlCommandArray SqlCommands
        {
            get
            {
                // Computed on every read from the owner, so Owner must be set first.
                return owner.SqlCommands.GetByType(Type);
            }
            set
            {
                if (value == null)
                    return;
                // Every given command is removed first; commands of this type that are not in
                // value stay.
                for (int i = 0; i < (value as ArrayList).Count; i++) (owner.SqlCommands as AlfaObjectArray).RemoveObject(value[i]);
                // Appended only after all removals, in value's order, at the end of the owner's
                // list.
                for (int i = 0; i < (value as ArrayList).Count; i++) (owner.SqlCommands as ArrayList).Add(value[i]);
            }
        }
    }
}
