/*
 * Status message naming the publishing tracker, the new status and the step.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public class ProgresStatusChange
    {
        public Guid Guid { get; set; }
        public StatusChange Status { get; set; }
        public int Step { get; internal set; }
    }

}
