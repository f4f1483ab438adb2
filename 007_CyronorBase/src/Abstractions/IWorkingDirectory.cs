/*
 * A disposable working directory that exposes its name.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public interface IWorkingDirectory : IDisposable
    {
        string Name { get; }
    }
}
