/*
 * Design-time exception that can also name the control it came from. SourcedFromControlID is set
 * only by the two constructors that take it and stays null otherwise.
 */
using QuanoLix;
using System;

namespace AlfaCore;

public class AlfaDesignException : AlfaException
{
    public string SourcedFromControlID { get; }

    #region Constructors	
    public AlfaDesignException(AlfaError anError) : base(anError)
    {
    }

    public AlfaDesignException(AlfaError anError, string aMessage) : base(anError, aMessage)
    {
    }

    public AlfaDesignException(AlfaError anError, Exception ex) : base(anError, ex)
    {
    }

    public AlfaDesignException(AlfaError anError, string aMessage, string sourcedFromControlID) : base(anError, aMessage) =>
        this.SourcedFromControlID = sourcedFromControlID;

    public AlfaDesignException(AlfaError anError, Exception ex, string sourcedFromControlID) : base(anError, ex) =>
        this.SourcedFromControlID = sourcedFromControlID;
    #endregion 
}
