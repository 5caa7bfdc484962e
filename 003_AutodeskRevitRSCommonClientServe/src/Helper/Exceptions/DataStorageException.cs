/*
 * Declares the exception types raised by data storage code. DataStorageException is an abstract
 * base for four subclasses, so callers can catch them together. Each subclass mirrors the four
 * standard Exception constructors, including the protected one used for deserialization.
 * OleCOMException wraps a COMException, forwarding its error code and adding a name to its
 * message, while ModelCreatedUnderPlansFolderException derives straight from Exception.
 */
using System;
using System.Runtime.InteropServices;


namespace Autodesk.Revit.RS.Common.ClientServer.Helper.Exceptions
{
    #region General Exceptions

    /// <summary>
    /// Being abstract, this class is never thrown itself; catching it covers the four subclasses
    /// below.
    /// </summary>
    public abstract class DataStorageException : Exception
    {

        /// <summary>
        /// Chains to the two-argument constructor with a null inner exception; every exception type
        /// here follows the same pattern.
        /// </summary>
        public DataStorageException(string errMsg) : this(errMsg, null) { }

        public DataStorageException(string errMsg, Exception innerException) :
            base(errMsg, innerException) { }

        public DataStorageException() : base() { }

        /// <summary>
        /// Lets the runtime rebuild the exception from serialized data.
        /// </summary>
        protected DataStorageException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context
        )
            : base(info, context) { }
    }

    /// <summary>
    /// The exception for a corrupted model.
    /// </summary>
    public class DataStorageModelCorruptedException : DataStorageException
    {
        public DataStorageModelCorruptedException(string errMsg, Exception innerException) :
            base(errMsg, innerException)
        { }

        public DataStorageModelCorruptedException(string errMsg) : this(errMsg, null) { }

        public DataStorageModelCorruptedException() : base() { }

        protected DataStorageModelCorruptedException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context
        )
            : base(info, context) { }
    }

    /// <summary>
    /// The exception for errors raised by the model database.
    /// </summary>
    public class DataStorageModelDatabaseException : DataStorageException
    {
        public DataStorageModelDatabaseException(string errMsg, Exception innerException) :
            base(errMsg, innerException)
        { }

        public DataStorageModelDatabaseException(string errMsg) : this(errMsg, null) { }

        public DataStorageModelDatabaseException() : base() { }

        protected DataStorageModelDatabaseException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context
        )
            : base(info, context) { }
    }

    /// <summary>
    /// The exception for errors raised by file system opertions.
    /// </summary>
    public class DataStorageSystemException : DataStorageException
    {
        public DataStorageSystemException(string errMsg, Exception innerException) :
            base(errMsg, innerException)
        { }

        public DataStorageSystemException(string errMsg) : this(errMsg, null) { }

        public DataStorageSystemException() : base() { }

        protected DataStorageSystemException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context
        )
            : base(info, context) { }
    }
    #endregion

    #region OLE FILE Exceptions

    /// <summary>
    /// Wrap the OLE/COM exceptions as Managed Exception
    /// </summary>
    public class OleCOMException : COMException
    {
        /// <summary>
        /// Public field set by both constructors; its value appears in Message.
        /// </summary>
        public string Name = string.Empty;
        /// <summary>
        /// comException must not be null, because its Message is read while chaining to the base
        /// constructor, so a null argument throws NullReferenceException there.
        /// </summary>
        public OleCOMException(string name, COMException comException)
            : base(comException.Message, comException)
        {
            Name = name;
        }

        /// <summary>
        /// Prefixes the caller's text: message "Open failed" with an inner message of "Access
        /// denied" gives a base message of "Open failed : Access denied".
        /// </summary>
        public OleCOMException(string name, string message, COMException comException)
            : base(message + " : " + comException.Message, comException)
        {
            Name = name;
        }

        public override int ErrorCode
        {
            // Reports the wrapped exception's code rather than this object's own; the cast holds
            // because both constructors pass a COMException as the inner exception.
            get { return ((COMException)(this.InnerException)).ErrorCode; }
        }

        public override string Message
        {
            get
            {
                // Appends the name and code: continuing the example, name "Doc" and code 5 give
                // "Open failed : Access denied ; Name : Doc; Error Code : 5".
                return string.Format(
                        "{0} ; Name : {1}; Error Code : {2}",
                        base.Message, Name, this.ErrorCode
                        );
            }
        }
    }
    #endregion

    /// <summary>
    /// Because this derives from Exception and not DataStorageException, a catch for the storage
    /// base class does not catch it.
    /// </summary>
    [Serializable]
    public class ModelCreatedUnderPlansFolderException : Exception
    {
        public ModelCreatedUnderPlansFolderException(string errMsg, Exception innerException) :
            base(errMsg, innerException)
        { }

        public ModelCreatedUnderPlansFolderException(string errMsg) : this(errMsg, null) { }

        public ModelCreatedUnderPlansFolderException() : base() { }

        protected ModelCreatedUnderPlansFolderException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context
        )
            : base(info, context) { }
    }

    /// <summary>
    /// When it is failed to generate proxy
    /// </summary>
    public class ProxyGenerationException : DataStorageException
    {
      public ProxyGenerationException(string errMsg, Exception innerException) :
          base(errMsg, innerException)
      { }

      public ProxyGenerationException(string errMsg) : this(errMsg, null) { }

      public ProxyGenerationException() : base() { }

      protected ProxyGenerationException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context
      )
          : base(info, context) { }
   }

}
