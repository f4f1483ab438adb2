/*
 * Value type holding overall progress and the current package's index and caption, with the total
 * count.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public struct ProgressInfo
    {
        public int Progress { get; set; }
        public int CurrentPackageIndex { get; set; }
        public string CurrentPackageCaption { get; set; }
        public int TotalPackages { get; set; }
    }
}
