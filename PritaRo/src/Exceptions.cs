using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace PritaRo
{
    /// <summary>
    /// An error in a title XML file. The message goes to the title log that raised it.
    /// </summary>
    [Serializable]
    public class SLXmlException : XmlException
    {
        public SLXmlException(TitleLog log, string message, Exception innerException, int lineNumber, int linePosition)
            : base(message, innerException, lineNumber, linePosition)
        {
            Error.Trace(log, Message);
        }

        /// <summary>
        /// The reader's message already names the line and position.
        /// </summary>
        public SLXmlException(TitleLog log, XmlException innerException)
            : this(log, innerException.Message, innerException, 0, 0)
        {
        }

        public SLXmlException(TitleLog log, string message)
            : this(log, message, null, 0, 0)
        {
        }
    }

    [Serializable]
    public class SLArgumentException : ArgumentException
    {
        public SLArgumentException(TitleLog log, string message)
            : base(message)
        {
            Error.Trace(log, Message);
        }

        public SLArgumentException(TitleLog log, string message, string paramName)
            : base(message, paramName)
        {
            Error.Trace(log, Message);
        }
    }

    [Serializable]
    public class SLArgumentOutOfRangeException : ArgumentOutOfRangeException
    {
        public SLArgumentOutOfRangeException(TitleLog log, string paramName, object actualValue, string message)
            : base(paramName, actualValue, message)
        {
            Error.Trace(log, Message);
        }
    }

    /// <summary>
    /// A failure with an HRESULT, reported as ErrorCode.
    /// </summary>
    [Serializable]
    public class SLException : ExternalException
    {
        public SLException(TitleLog log, string message, int hresult)
            : base(message, hresult)
        {
            Error.Trace(log, Message);
        }
    }

    /// <summary>
    /// Thrown by a title object's DeserializeRegion when the region's element cannot be made; the
    /// user may skip the region.
    /// </summary>
    [Serializable]
    public class SLExceptionCreateRegion : Exception
    {
        public string LogSource { get; private set; }

        public SLExceptionCreateRegion(TitleLog log, string message, Exception innerException)
            : base(message, innerException)
        {
            LogSource = Error.Trace(log, Message);
        }
    }

    /// <summary>
    /// An error that has already been shown to the user: callers pass it on without showing it
    /// again.
    /// </summary>
    [Serializable]
    public class ProcessedException : Exception
    {
        public ProcessedException()
        {
        }

        public ProcessedException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
