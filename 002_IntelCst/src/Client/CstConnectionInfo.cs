/*
 * Carries the service SDK version as a settable string, null until assigned.
 */
using System.Diagnostics.CodeAnalysis;

namespace Intel.Cst.Client
{
    internal class CstConnectionInfo
    {
        public string ServiceSdkVersion { get; set; }
    }
}
