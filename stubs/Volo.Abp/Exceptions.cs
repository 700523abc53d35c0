// Stand-in for ABP's exceptions in Volo.Abp.
using Microsoft.Extensions.Logging;

namespace Volo.Abp
{
    public class BusinessException : Exception
    {
        public string? Code { get; set; }

        /// <summary>
        /// The details and logLevel arguments are dropped here; ABP keeps both on the exception.
        /// </summary>
        public BusinessException(string? code = null, string? message = null, string? details = null,
            Exception? innerException = null, LogLevel logLevel = LogLevel.Warning)
            : base(message ?? code, innerException)
        {
            Code = code;
        }

        public BusinessException WithData(string name, object data)
        {
            Data[name] = data;
            return this;
        }
    }

    public class UserFriendlyException(string message, string? code = null, string? details = null,
        Exception? innerException = null, LogLevel logLevel = LogLevel.Warning)
        : BusinessException(code, message, details, innerException, logLevel);
}
