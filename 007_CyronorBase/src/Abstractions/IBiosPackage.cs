/*
 * A BIOS package with its software pool Guid, file name and file size.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public interface IBiosPackage:IBasePackage
    {
        Guid SoftwarePoolGuid { get; }
        string FileName { get; }
        long FileSize { get; }
    }
}
