/*
 * Declares a type that holds only a control's name.
 */
using System;

namespace ITPlanMigration
{
    public class ControlInfo
    {
        public String Name;
    }
}
