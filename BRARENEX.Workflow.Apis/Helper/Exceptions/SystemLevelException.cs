/*
 * An exception that carries a caller-supplied error code beside its message, fixed at
 * construction.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Helper.Exceptions
{
    public class SystemLevelException : Exception
    {
        private readonly string _errorCode = string.Empty;

        public string ErrorCode
        {
            get { return _errorCode; }
            // Assignments compile but are discarded, so ErrorCode keeps the constructor's value.
            set { }
        }
        public SystemLevelException(string msg, string errorCode)
            : base(msg)
        {
            _errorCode = errorCode;
        }
    }
}
