using Cyronor.Base.Abstractions;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
namespace ducmd.Commands {

    /// <summary>
    /// Writes the scan result as XML: a DeskUpdateScanResult root holding a Packages element with
    /// one Package per entry. A package without an S3 ID gets an empty ID, as a BIOS package does.
    /// </summary>
    class ScheduleScanCommand : IScheduleScanCommand {

        private readonly IDriverList _driverList;

        public ScheduleScanCommand(
            IDriverList driverList
        ) {

            _driverList = driverList;
        }

        public async Task Run(TextWriter outStream) {
            // With no system given, the driver list works out the system itself.
            var packages = await _driverList.List();

            XDocument doc = new XDocument(
                new XElement("DeskUpdateScanResult",
                    new XElement("Packages",
                        from x in packages
                        select new XElement("Package",
                            new XAttribute("ID", x.S3Id ?? "")))));

            doc.Save(outStream);
        }
    }
}
