/*
 * Declares the administrative operations and a callback type that receives one operation with an
 * accompanying object.
 */
using System;

namespace ZalraNo
{
    public enum AdminOperations
    {
        RescanAll,
        New,
        Edit,
        Delete,
        Disconnect,
        Connect,
        RescanLicense,
        DisconnectExistingConnection
    }

    public delegate void AdminHook(AdminOperations oper, Object anObject);
}
