/*
 * Exception carrying a DfuFailure value beside a message built from it, so catch blocks can branch
 * on Failure rather than on the text.
 */
using System;

namespace Talralor.BleLibrary.Service.DFU
{
    public class DfuFailureException : Exception
    {
        private DfuFailure _Failure;
        public DfuFailure Failure
        {
            get { return _Failure; }
            private set { _Failure = value; }
        }

        /// <summary>
        /// Both constructors build the same message from the failure's string form, and this one
        /// also keeps the underlying cause as InnerException.
        /// </summary>
        public DfuFailureException(DfuFailure failure, Exception innerException) : base(String.Format("DFU update failed with failure '{0}'", failure), innerException)
        {
            this.Failure = failure;
        }

        public DfuFailureException(DfuFailure failure) : base(String.Format("DFU update failed with failure '{0}'", failure))
        {
            this.Failure = failure;
        }
    }
}
