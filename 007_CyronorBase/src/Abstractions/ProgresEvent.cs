/*
 * Progress message: which tracker and step, the total step count, and how far the current step has
 * advanced.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public class ProgresEvent
    {
        public Guid Guid { get; set; }

        public int Step { get; set; }

        public int TotalSteps { get; set; }

        public long StepProgress { get; set; }

        public long TotalLengtOfStep { get; set; }

        public TaskType TaskType { get; internal set; }
    }
}
