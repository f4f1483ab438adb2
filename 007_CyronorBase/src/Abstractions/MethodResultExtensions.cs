/*
 * Helpers for combining reboot outcomes, ranked NoReboot, then RebootRequired, then
 * ShutdownRequired.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public static class MethodResultExtensions
    {
        public static bool RebootOrShutdownRequired(this MethodResult @this)
        {
            return @this != MethodResult.NoReboot;
        }

        public static MethodResult Chain(this MethodResult @this, MethodResult other)
        {
            switch (@this)
            {
                case MethodResult.NoReboot:
                    return other;
                case MethodResult.RebootRequired:
                    if (other == MethodResult.ShutdownRequired)
                    {
                        return MethodResult.ShutdownRequired;
                    }

                    return MethodResult.RebootRequired;
                case MethodResult.ShutdownRequired:
                    return MethodResult.ShutdownRequired;
                default:
                    throw new Exception("Illegal enumeration value");
            }
        }
    }
}
