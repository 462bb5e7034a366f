using System;

namespace Intel.Cst.Client
{
    /// <summary>
    /// A failure reported by the service or by the client link. Both members are settable, since
    /// the link rewrites ErrorType to the operation that failed.
    /// </summary>
    internal class Error
    {
        public ErrorType ErrorType { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Carries an Error to the caller; the message is the error's description.
    /// </summary>
    internal class ErrorException : Exception
    {
        public Error ErrorObject { get; }

        public ErrorException(Error errorObject)
            : base(errorObject.Description)
        {
            this.ErrorObject = errorObject;
        }
    }
}
