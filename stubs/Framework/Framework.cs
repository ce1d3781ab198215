// Stand-ins for small framework services: path resolution (Sage.Configuration), argument checks
// (Sage.Diagnostics), the application-use licence server (Sage.GoldInterop) and key encoding
// (Sage.Security).
using System;
using System.Text;

namespace Sage.Configuration
{
    public static class PathRegistrar
    {
        /// <summary>
        /// Resolves "tspath://name" to the folder that the environment setting TSPATH_NAME names
        /// (dots in the name become underscores), e.g. TSPATH_ACCOUNTING_APPLICATIONDATA.
        /// </summary>
        public static string ResolveUrl(string url)
        {
            const string scheme = "tspath://";
            if (url == null || !url.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Not a tspath address: " + url, "url");

            string setting = "TSPATH_" + url.Substring(scheme.Length).ToUpperInvariant().Replace('.', '_');
            string folder = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrEmpty(folder))
                throw new InvalidOperationException("The setting " + setting + " that resolves " + url + " is not set.");
            return folder;
        }
    }
}

namespace Sage.Diagnostics
{
    public static class ArgumentValidator
    {
        public static void ValidateNonNullReference(object value, string parameterName, string methodName)
        {
            if (value == null)
                throw new ArgumentNullException(parameterName, "Parameter '" + parameterName + "' of " + methodName + " must not be null.");
        }

        public static void ValidateNonEmptyString(string value, string parameterName, string methodName)
        {
            ValidateNonNullReference(value, parameterName, methodName);
            if (value.Length == 0)
                throw new ArgumentException("Parameter '" + parameterName + "' of " + methodName + " must not be empty.", parameterName);
        }
    }
}

namespace Sage.GoldInterop
{
    /// <summary>
    /// Stands in for the application-use licence server, which cannot be had here: every
    /// request is refused.
    /// </summary>
    public class tsxUseCounter : IDisposable
    {
        public enum UseStatusEnum
        {
            useAvailable,
            useNotAvailable,
            useReleased
        }

        private UseStatusEnum _useStatus = UseStatusEnum.useNotAvailable;

        public tsxUseCounter(string applicationAbbreviation)
        {
        }

        public UseStatusEnum UseStatus
        {
            get { return _useStatus; }
        }

        public void Dispose()
        {
            _useStatus = UseStatusEnum.useReleased;
        }
    }
}

namespace Sage.Security
{
    public static class StringEncoder
    {
        /// <summary>
        /// Encodes a key for handing to the security manager (Base64 of its UTF-8 bytes).
        /// </summary>
        public static string EncodeKey(string key)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(key));
        }
    }
}
