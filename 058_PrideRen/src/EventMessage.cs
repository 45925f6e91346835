using System;
using System.Collections;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.Exceptions;

namespace PrideRen;

/// <summary>
/// Message to be displayed by client
/// </summary>
public partial class EventMessage : IComparable
{
    /// <summary>
    /// With the message-only constructor this stays at the enum's default value, and msgType keeps
    /// its Error default even though the caption is set to Info.
    /// </summary>
    private MessageBoxButtons buttons;
    private string caption = "";
    private string message = "";
    private string details = "";
    private MessageType msgType = MessageType.Error;
    public object Subject;
    private string conclusion = "";

    public AlfaStrArray ButtonNames = new AlfaStrArray();

    /// <summary>
    /// Inits EventMessage with message text.
    /// </summary>
    /// <param name="aMsg">The message</param>
    public EventMessage(string aMsg)
    {
        this.message = aMsg;
        this.caption = Tr.Translate("Info");
    }

    /// <summary>
    /// Inits EventMessage with exception
    /// </summary>
    /// <param name="ex">The exception</param>
    public EventMessage(Exception ex)
    {
        this.caption = Tr.Translate("Error");
        this.message = ErrorTextHelper.GetErrorText(ex);

        // Walks the whole inner-exception chain, outermost first, adding one line per exception.
        // An exception that was never thrown has a null StackTrace, which concatenates as empty
        // and leaves a blank line.
        for (Exception err = ex; err != null; err = err.InnerException)
        {
            this.details += err.StackTrace + "\r\n";
        }

        this.msgType = MessageType.Error;
        this.buttons = MessageBoxButtons.OK;
    }


    /// <summary>
    /// Inits EventMessage with exception and additionl message parameters
    /// </summary>
    /// <param name="ex">The exception</param>
    /// <param name="aCaption">The message caption</param>
    /// <param name="aType">The message type</param>
    /// <param name="aBtn">The button to display</param>
    public EventMessage(Exception ex, string aCaption, MessageType aType, MessageBoxButtons aBtn)
    {
        this.caption = aCaption;
        this.msgType = aType;
        this.buttons = aBtn;
        // Only the outermost exception's text is shown. Inner exceptions contribute nothing but
        // their stack traces in Details.
        this.message = ex.Message;

        for (Exception err = ex; err != null; err = err.InnerException)
        {
            this.details += err.StackTrace + "\r\n";
        }
    }

    /// <summary>
    /// Inits EventMessage with the message and additional message parameters
    /// </summary>
    /// <param name="aMsg">The message text</param>
    /// <param name="anIcon">The messssage icon type </param>
    /// <param name="aBtns">The button to display</param>
    public EventMessage(string aMsg, MessageType anIcon, MessageBoxButtons aBtns, string aMsgCaption = "")
    {
        this.message = aMsg;
        this.msgType = anIcon;
        this.buttons = aBtns;
        // A caption counted as defined by IsDefined wins outright and skips the type-based default
        // below.
        if (aMsgCaption.IsDefined())
        {
            caption = aMsgCaption;
            return;
        }
        // Types not listed here, such as None, leave the caption as an empty string.
        switch (anIcon)
        {
            case MessageType.Error: caption = Tr.Translate("Error"); break;
            case MessageType.Warning: caption = Tr.Translate("Attention"); break;
            case MessageType.Question: caption = Tr.Translate("Confirm"); break;
            case MessageType.Info: caption = Tr.Translate("Info"); break;
            case MessageType.Stop: caption = Tr.Translate("Stop"); break;
        }
    }

    /// <summary>
    /// Gets or sets the message caption
    /// </summary>
    public string Caption
    {
        get => caption;
        set => caption = value;
    }

    /// <summary>
    /// Gets or sets the message conclusion
    /// </summary>
    public string Conclusion
    {
        get => conclusion;
        set => conclusion = value;
    }

    /// <summary>
    /// Gets of sets the message text
    /// </summary>
    public string Message
    {
        get => message;
        set => message = value;
    }

    /// <summary>
    /// Gets or sets the details of the message. If the message is exception it will be the stack trace
    /// </summary>
    public string Details
    {
        get => details;
        set => details = value;
    }

    /// <summary>
    /// Gets or sets the message type: info, question, error, warning,stop
    /// </summary>
    public MessageType MessageType
    {
        get => msgType;
        set => msgType = value;
    }

    /// <summary>
    /// Gets or sets the buttons combination: ok, ok/cancel, yes/no/cancel, retry/cancel, yes/no etc
    /// </summary>
    public MessageBoxButtons Buttons
    {
        get => buttons;
        set => buttons = value;
    }

    /// <summary>
    /// Gets or sets event type after message is closed.
    /// If null, presentation will be closed after message is closed.
    /// </summary>
    public PresentationEventType? MessageCloseEventType { get; set; }

    /// <summary>
    /// Implements IComparable interface
    /// </summary>
    /// <param name="anObj">The second compare object</param>
    /// <returns>1 - this &gt; anObj, -1 this &lt; anOj, 0- this == anObj</returns>
    public int CompareTo(object anObj)
    {
        // Orders by the MessageType enum value only; text, caption and buttons are ignored. A
        // non-EventMessage argument throws InvalidCastException, and null throws on the property
        // access.
        EventMessage eventMessage = (EventMessage)anObj;
        return this.MessageType.CompareTo(eventMessage.MessageType);
    }
}

/// <summary>
/// Collection of EventMessage class
/// </summary>
public class EventMessageArray : ArrayList
{
    /// <summary>
    /// Inits EventMessageArray
    /// </summary>
    public EventMessageArray() : base(2) { }
    /// <summary>
    /// Inits EventMessageArray
    /// </summary>
    /// <param name="aSize">The initial size</param>
    public EventMessageArray(int aSize) : base(aSize) { }

    /// <summary>
    /// Gets or sets an EventMessage object at the certain index
    /// </summary>
    public new EventMessage this[int index]
    {
        // Hides ArrayList's indexer. An item added through the untyped Add of another type throws
        // InvalidCastException here.
        get => (EventMessage)base[index];
        set => base[index] = value;
    }

    /// <summary>
    /// Gets a prototype of the message to be shown: icons, buttons combinations, caption and etc are taken into account.
    /// </summary>
    /// <returns>Message prototype</returns>
    public EventMessage GetMessagePrototype()
    {
        // Starts at None, so any message of a higher type replaces it. Because the test is a
        // strict greater-than, on a tie the first message of the highest type supplies the
        // buttons, caption and conclusion. Message text is never copied. An empty array yields a
        // None prototype with the Info caption set by this constructor.
        EventMessage eventMessage = new EventMessage("");
        eventMessage.MessageType = MessageType.None;
        for (int i = 0; i < Count; i++)
        {
            if (this[i].MessageType > eventMessage.MessageType)
            {
                eventMessage.MessageType = this[i].MessageType;
                eventMessage.Buttons = this[i].Buttons;
                eventMessage.Caption = this[i].Caption;
                eventMessage.Conclusion = this[i].Conclusion;
            }
        }
        return eventMessage;
    }
}

public class InstanceNotFoundException : Exception
{
    /// <summary>
    /// Inits InstanceNotFoundException
    /// </summary>
    public InstanceNotFoundException(string aMsg) : base(aMsg) { }
}
