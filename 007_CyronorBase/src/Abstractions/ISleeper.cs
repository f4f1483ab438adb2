/*
 * Sleeps for a time span and returns a bool.
 */
using System;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface ISleeper
    {
        Task<bool> Sleep(TimeSpan sleepTime);
    }
}
