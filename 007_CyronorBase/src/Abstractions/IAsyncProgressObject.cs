/*
 * Contract for a node in a progress tree. A node has an id, a task type, a target and a step
 * number. It can add child steps, report progress and status changes, and look up a child by its
 * target.
 */
using System;
using System.Collections.Generic;

namespace Cyronor.Base.Abstractions
{
    public interface IAsyncProgressObject
    {
        Guid AsyncObjectId { get; }
        TaskType TaskType { get; }
        object ProgressTarget { get; }
        int Step { get; }
        IAsyncProgressObject Parent { get; }
        IAsyncProgressObject AddStep<T>(T progressTarget, TaskType type);
        void AddSteps<T>(IEnumerable<T> progressTarget, TaskType type);
        void NotifyOnProgress(long stepProgress, long lengOfStep);
        void NotifyOnStatusChange(StatusChange statusChange);
        IAsyncProgressObject SelectChild(object progressTarget);
    }
}
