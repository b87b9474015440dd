/*
 * Builds an analytics event of type "error" from six strings, or from a caught exception, whose
 * stack trace fills the stack_trace field while the code, path and detail fields stay empty.
 */
using System;
using System.Collections;

namespace SoltaVex.Services.Mentor
{
    public class ErrorEvent : MentorEvent
    {
        protected string _errorCode;
        protected string _errorType;
        protected string _message;
        protected string _path;
        protected string _detail;
        protected string _stackTrace;

        /// <summary>
        /// Values are stored as passed; unlike CurrencyEvent, a null is not turned into an empty
        /// string and goes into the data as null.
        /// </summary>
        public ErrorEvent(string errorCode, string errorType, string message, string path, string detail, string stackTrace) : base("error")
        {
            _errorCode = errorCode;
            _errorType = errorType;
            _message = message;
            _path = path;
            _detail = detail;
            _stackTrace = stackTrace;
        }

        /// <summary>
        /// The exception supplies the stack trace, which is empty for an exception that was never
        /// thrown.
        /// </summary>
        public ErrorEvent(Exception exception, string errorType, string message)
            : this(string.Empty, errorType, message, string.Empty, string.Empty, exception.StackTrace ?? string.Empty)
        {
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            // All six keys are always written, so every error event has the same fields even when
            // some are empty.
            data["error_code"] = _errorCode;
            data["error_type"] = _errorType;
            data["message"] = _message;
            data["path"] = _path;
            data["detail"] = _detail;
            data["stack_trace"] = _stackTrace;
        }
    }
}
