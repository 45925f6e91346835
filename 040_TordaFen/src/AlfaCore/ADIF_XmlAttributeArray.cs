/*
 * Typed list of ADIF_XmlAttribute pairs, indexed by position or by name.
 */
namespace AlfaCore
{
  public class ADIF_XmlAttributeArray: QuanoLix.AlfaObjectArray
  {
    #region Construction
    public ADIF_XmlAttributeArray() : base(2)
    {
      
    }

    public ADIF_XmlAttributeArray( int aSize) : base( aSize) {}

    #endregion

    #region Public Properties

    /// <summary>
    /// The setter clears this list, then adds the given list's elements in order.
    /// </summary>
    public ADIF_XmlAttributeArray Attributes
    {
      get
      {
        return this;
      }
      set
      {
        this.Clear();
        for ( int i=0; i<value.Count; i++)
        {
          this.Add( value[i]);
        }
      }
    }

    public new ADIF_XmlAttribute this[int index]
    {
      get
      {
        return (ADIF_XmlAttribute)base[index];
      }
      set
      {
        base[index] = value;
      }
    }

    /// <summary>
    /// Read-only lookup by exact, case-sensitive Name; returns the first match, or null when none
    /// exists.
    /// </summary>
    public ADIF_XmlAttribute this[string aParamName]
    {
      get
      {
        for ( int i=0; i<Count; i++)
        {
          if (this[i].Name == aParamName) return this[i];
        }
        return null;
      }
    }
    #endregion

  } // ADIF_XmlAttributeArray
}
