using System;
using QuanoLix;
namespace QuanoLix.Zip
{
    [Serializable]
    public class TorlafenSevenZipException : Exception
    {

        public TorlafenSevenZipException(string message):base(message)    
        {}
        /// <summary>
        /// Without this constructor, binary deserialization cannot rebuild the exception and its
        /// message.
        /// </summary>
        protected TorlafenSevenZipException(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context):base(info, context) {}
    }
}
