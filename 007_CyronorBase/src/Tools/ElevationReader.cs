/*
 * Reports whether the current Windows identity is in the built-in Administrators role; under UAC,
 * a non-elevated token reports false even for an administrator account.
 */
using System.Security.Principal;
using Cyronor.Base.Abstractions;

namespace Cyronor.Base.Tools
{
    public class ElevationReader : IElevationReader
    {
        public  bool IsElevated()
        {
            using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal wp = new WindowsPrincipal(wi);
                return wp.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
