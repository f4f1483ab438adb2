/*
 * Extension method that wraps a BIOS package in a BiosPackageNode and then in a PackageEntry that
 * calls changedCallback when its check state changes.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;
using DeskUpdate.UI.ViewModels.Panels.ScanResult;
using Cyronor.Base.Abstractions;

namespace DeskUpdate.UI.ViewModels.Panels.ScanProgress
{
    public static class PackageNodeHelper
    {
        public static PackageEntry MakeBiosPackageEntry(this IBiosPackage package, System.Action changedCallback)
        {
            return new PackageEntry(new BiosPackageNode(package), changedCallback);
        }
    }
}
