using System;
using System.Collections;
using QuanoLix;

namespace TordaFen;

/// <summary>
/// A reference carrying display text; the text is also what ToString returns.
/// </summary>
public class TorlafenRefImage: TorlafenReference
{
    protected string image = "";
        
    #region Constructors

    public TorlafenRefImage() : base() { }
    public TorlafenRefImage(int aClassId, int anInstId, int aCompId) : 
        base(aClassId, anInstId, aCompId)
    { }
    public TorlafenRefImage(int aClassId, int anInstId, int aCompId, string aStr):
        base(aClassId, anInstId, aCompId)
    { 
        image = aStr;
    }

    /// <summary>
    /// Only the text is set; the ids keep the base constructor's defaults.
    /// </summary>
    public TorlafenRefImage(string aStr)
    {
        image = aStr;
    }
    public TorlafenRefImage(TorlafenRefImage aRefImage): base(aRefImage)
    {
        image = aRefImage.image;
    }

    /// <summary>
    /// The image stays empty when built from a plain reference.
    /// </summary>
    public TorlafenRefImage(TorlafenReference aRef): base(aRef) { }

    public TorlafenRefImage(TorlafenReference aRef, string anImage): base(aRef)
    {
        image = anImage;
    }

    public TorlafenRefImage(TorlafenInstance anInst): base(anInst.Reference) { }

    public TorlafenRefImage(TorlafenInstance anInst, string anImage) : base(anInst.Reference)
    {
        image = anImage;
    }

    public TorlafenRefImage(TorlafenInstRef iRef) : base((TorlafenReference)iRef) { }

    public TorlafenRefImage(TorlafenInstRef iRef, string anImage) : base((TorlafenReference)iRef)
    {
        image = anImage;
    }
    #endregion //Constructors

    #region Properties

    public string Image
    {
        get { return image; }
        set { image = value; }
    }

    /// <summary>
    /// Returns a new plain reference, so changing it leaves this object as it was.
    /// </summary>
    public TorlafenReference Reference
    {
        get { return new TorlafenReference(classId, instanceId, companyId); }
    }
    #endregion //Properties

    #region Serialization methods
    /// <summary>
    /// The text is written after the base fields, and GetFromBuffer must read it in that same
    /// order.
    /// </summary>
    public override void PutIntoBuffer(TorlafenBuffer aBuffer)
    {
        base.PutIntoBuffer(aBuffer);
        aBuffer.Put(image);
    }

    public override void GetFromBuffer(TorlafenBuffer aBuffer)
    {
        base.GetFromBuffer(aBuffer);
        image = aBuffer.GetString();
    }
    #endregion //Serialization methods

    /// <summary>
    /// Returns the display text, not the ids, so string joins over these objects give names rather
    /// than references.
    /// </summary>
    public override string ToString()
    {
        return image;
    }
}

/// <summary>
/// Adds class name, stereotype and icon, which are filled only by the constructors taking an
/// instance; these fields are not serialized by the shown buffer methods.
/// </summary>
public class TorlafenRefImageEx : TorlafenRefImage
{
    protected string className = "";
    protected string stereotype = "";
    protected string icon = "";
        
    #region Constructors

    public TorlafenRefImageEx() : base() { }
    public TorlafenRefImageEx(int aClassId, int anInstId, int aCompId) : 
        base(aClassId, anInstId, aCompId)
    { }
    public TorlafenRefImageEx(int aClassId, int anInstId, int aCompId, string aStr):
        base(aClassId, anInstId, aCompId, aStr)
    { }

    public TorlafenRefImageEx(string aStr) : base(aStr) { }
    public TorlafenRefImageEx(TorlafenRefImage aRefImage): base(aRefImage) { }

    public TorlafenRefImageEx(TorlafenReference aRef): base(aRef) { }

    public TorlafenRefImageEx(TorlafenReference aRef, string anImage): base(aRef, anImage) { }

    public TorlafenRefImageEx(TorlafenInstance anInst): base(anInst)
    {
        if (anInst.Class != null)
        {
            className = anInst.Class.Name;
            // Stereotype is read only when the class declares that property and the value is not
            // null or empty; otherwise it stays "".
            if (anInst.Class.HasProperty("Stereotype"))
            {
                TorlafenStrValue strVal = anInst.GetStrValue("Stereotype");
                if (!TorlafenValue.IsNullOrEmpty(strVal))
                {
                    stereotype = strVal.Datum;
                }
            }
        }
    }

    public TorlafenRefImageEx(TorlafenInstance anInst, string anImage) : base(anInst, anImage)
    {
        if (anInst.Class != null)
        {
            className = anInst.Class.Name;
            if (anInst.Class.HasProperty("Stereotype"))
            {
                TorlafenStrValue strVal = anInst.GetStrValue("Stereotype");
                if (!TorlafenValue.IsNullOrEmpty(strVal))
                {
                    stereotype = strVal.Datum;
                }
            }
        }
    }

    public TorlafenRefImageEx(TorlafenInstRef iRef) : base(iRef) 
    {
        // A reference without a loaded instance leaves class name and stereotype empty.
        if (iRef.Instance != null)
        {
            if (iRef.Instance.Class != null)
            {
                className = iRef.Instance.Class.Name;
                if (iRef.Instance.Class.HasProperty("Stereotype"))
                {
                    TorlafenStrValue strVal = iRef.Instance.GetStrValue("Stereotype");
                    if (!TorlafenValue.IsNullOrEmpty(strVal))
                    {
                        stereotype = strVal.Datum;
                    }
                }
            }
        }
    }

    public TorlafenRefImageEx(TorlafenInstRef iRef, string anImage) : base(iRef, anImage)
    {
        if (iRef.Instance != null)
        {
            if (iRef.Instance.Class != null)
            {
                className = iRef.Instance.Class.Name;
                if (iRef.Instance.Class.HasProperty("Stereotype"))
                {
                    TorlafenStrValue strVal = iRef.Instance.GetStrValue("Stereotype");
                    if (!TorlafenValue.IsNullOrEmpty(strVal))
                    {
                        stereotype = strVal.Datum;
                    }
                }
            }
        }
    }
    #endregion //Constructors

    #region Properties


    public string ClassName
    {
        get { return className; }
        set { className = value; }
    }

    public string Stereotype
    {
        get { return stereotype; }
        set { stereotype = value; }
    }

    public string Icon
    {
        get { return icon; }
        set { icon = value; }
    }
    #endregion //Properties
}

/// <summary>
/// Orders by display text; throws if either item is not a TorlafenRefImage.
/// </summary>
public class TorlafenRefImageComparer : IComparer
{
    public int Compare(object obj1, object obj2)
    {
        TorlafenRefImage lhs = (TorlafenRefImage)obj1;
        TorlafenRefImage rhs = (TorlafenRefImage)obj2;
        // A null Image on the left side throws.
        return lhs.Image.CompareTo(rhs.Image);
    }
}

public class TorlafenReferenceComparer : IComparer
{
    public int Compare(object obj1, object obj2)
    {
        // With "as", an item that is not a TorlafenReference becomes null, and a null left side
        // throws.
        TorlafenReference lhs = obj1 as TorlafenReference;
        TorlafenReference rhs = obj2 as TorlafenReference;
        return lhs.CompareTo(rhs);
    }
}
