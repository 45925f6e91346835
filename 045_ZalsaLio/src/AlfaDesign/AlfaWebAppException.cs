using AlfaCore;
using System;

namespace AlfaDesign
{
    /// <summary>
    /// These exception types carry no message or data; callers tell them apart only by type.
    /// </summary>
    class DocumentInstanceException : Exception
    {
        public DocumentInstanceException() : base()
        {
        }
    }

    class WordInstanceException : Exception
    {
        public WordInstanceException() : base()
        {
        }
    }

    class ValidDocumentException : Exception
    {
        public ValidDocumentException() : base()
        {
        }
    }
}
