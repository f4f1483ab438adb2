/*
 * Machine description with an integer record id added.
 */
using System.Xml.Serialization;

namespace Cyronor.Base.Abstractions
{
    public class SystemInformationRecord : SystemInformation
    {
        public int SystemInformationRecordId { get; set; }
    }
}
