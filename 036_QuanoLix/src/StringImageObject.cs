using System;

namespace QuanoLix
{
    /// <summary>
    /// Summary description for StringImageObject.
    /// </summary>
    public class StringImageObject : IComparable
    {
        #region Public members

        private object obj;
        private string stringImage = "";

        #endregion

        #region Class methods
        public		StringImageObject()
        {
        }
        public		StringImageObject(object anObject, string anImage) : this()
        {
            this.obj = anObject;
            this.stringImage = anImage;
        }
        /// <summary>
        /// Uses anObject.ToString() as the display text, so anObject must not be null.
        /// </summary>
        public		StringImageObject(object anObject) : this()
        {
            this.obj = anObject;
            this.stringImage = obj.ToString();
        }

        public		object	Object
        {
            get
            {
                return obj;
            }
        }

        public		string	Image
        {
            get
            {
                return stringImage;
            }
            set 
            {
                stringImage = value;
            }
        }

        public override string ToString()
        {
            return stringImage;
        }

        #endregion


        // test whether other structure is the same
        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false ;
            }

            if(this == obj) //! Check reference equality (both are pointing to the same object in memory)
            {
                return true ;
            }
    
            // Upcast the parameter to its runtime-type:
            if(obj is StringImageObject)
            {
                StringImageObject b = (StringImageObject) obj ;
                // Throws NullReferenceException when this object wraps null.
                return this.obj.Equals(b.obj);
            }
            if(obj is String)
            {
                return this.stringImage == (String)obj ;
            }

            return false ;
        }

        /// <summary>
        /// The hash function is as good as the hash function of the wrapped object.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return this.obj == null ? 0 : this.obj.GetHashCode();
        }




        #region IComparable Members

        /// <summary>
        /// Ordering is by display text only; any other argument type, null included, throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if(obj is StringImageObject)
            {
                StringImageObject a = (StringImageObject) obj;
                return this.stringImage.CompareTo(a.stringImage);
            }
            else 
            {
              throw new ArgumentException(); 
            }
        }

        #endregion
    }
}
