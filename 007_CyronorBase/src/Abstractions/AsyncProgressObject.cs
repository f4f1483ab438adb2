/*
 * Tracks a task's progress as a tree. The public constructor makes the root, and AddStep or
 * AddSteps add child steps, each tied to a target object and numbered from 1 in the order they are
 * added. NotifyOnProgress publishes a ProgresEvent carrying this node's own id and step. A child's
 * status change is published by its parent, with the parent's id and the child's step number.
 * Every node in a tree publishes through the same event publisher, and a child can be found again
 * by its target through SelectChild.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyronor.Base.Abstractions
{
    public class AsyncProgressObject : IAsyncProgressObject
    {
        private readonly Guid _guid;
        /// <summary>
        /// Zero for a root; for a child, the 1-based position at which it was added.
        /// </summary>
        private readonly int _step;
        /// <summary>
        /// Set only by the public constructor, so children keep 0. NotifyOnProgress sends this
        /// value as TotalSteps, not the StepCount property.
        /// </summary>
        private readonly int _stepCount;
        private readonly IEventPublisher _eventPublisher;
        private readonly AsyncProgressObject _parent;
        private readonly TaskType _taskType;
        private readonly List<IAsyncProgressObject> _stepList;

        public AsyncProgressObject(IEventPublisher eventAgregator, TaskType taskType, int stepCount = 0)
        {
            _guid = Guid.NewGuid();
            _step = 0;
            _stepCount = stepCount;
            _eventPublisher = eventAgregator;
            _taskType = taskType;
            _stepList = new List<IAsyncProgressObject>();
        }

        private AsyncProgressObject(AsyncProgressObject parent, int step, TaskType taskType, IEventPublisher eventPublisher, object target)
        {
            _guid = Guid.NewGuid();
            _step = step;
            _parent = parent;
            ProgressTarget = target;
            _eventPublisher = eventPublisher;
            _taskType = taskType;
            _stepList = new List<IAsyncProgressObject>();
        }

        public Guid AsyncObjectId
        {
            get => _guid;
        }

        public IAsyncProgressObject Parent
        {
            get => _parent;
        }

        public TaskType TaskType
        {
            get => _taskType;
        }

        public int Step
        {
            get => _step;
        }

        public int StepCount
        {
            // Counts the children added so far, so it grows with each AddStep and is unrelated to
            // _stepCount.
            get => _stepList.Count;
        }

        public object ProgressTarget { get; }


        public void NotifyOnProgress(long stepProgress, long lengOfStep)
        {
            _eventPublisher.Publish(new ProgresEvent
            {
                Guid = _guid,
                Step = _step,
                TotalSteps = _stepCount,
                StepProgress = stepProgress,
                TotalLengtOfStep = lengOfStep,
                TaskType = _taskType
            });
        }

        public void NotifyOnStatusChange(StatusChange statusChange)
        {
            // A child reports through its parent, so the event carries the parent's Guid and the
            // child's Step. A root publishes with its own Guid and Step 0.
            if (_parent != null)
            {
                _parent.NotifyParentStatusChange(this, statusChange);
                return;
            }

            NotifyParentStatusChange(null, statusChange);
        }

        private void NotifyParentStatusChange(AsyncProgressObject asyncProgressObject, StatusChange statusChange)
        {
            // A null caller means this node is reporting for itself.
            var step = asyncProgressObject?.Step ?? Step;

            _eventPublisher.Publish(new ProgresStatusChange
            {
                Guid = _guid,
                Status = statusChange,
                Step = step,
            });
        }

        public IAsyncProgressObject AddStep<T>(T progressTarget, TaskType type)
        {
            // The number is Count + 1 taken before the add, so the first child gets step 1 and the
            // second gets step 2.
            var asyncProgressObject = new AsyncProgressObject(this, _stepList.Count + 1, type, _eventPublisher, progressTarget);
            _stepList.Add(asyncProgressObject);
            return asyncProgressObject;
        }

        public void AddSteps<T>(IEnumerable<T> progressTargetList, TaskType type)
        {
            foreach (var progressTarget in progressTargetList)
            {
                var asyncProgressObject = new AsyncProgressObject(this, _stepList.Count + 1, type, _eventPublisher, progressTarget);
                _stepList.Add(asyncProgressObject);
            }
        }

        public IAsyncProgressObject SelectChild(object progressTarget)
        {
            // == on object compares references, so the lookup must use the same instance that was
            // added. Returns null when no child matches.
            return _stepList.FirstOrDefault(x => x.ProgressTarget == progressTarget);
        }
    }
}
