/*
 * Produces the command-line help text for ducmd as one string, without printing it or reading any
 * state. The caller decides where the text goes and what happens after it is shown. The text has
 * three parts: a synopsis of the switches, a bordered table with one row per switch, and remarks
 * followed by examples. Nothing in it is built from data, so every switch, description and example
 * must be edited here by hand whenever the command-line handling changes.
 */
namespace ducmd {
    /// <summary>
    /// Static with a single member, so it is called without creating an object and keeps no fields
    /// between calls.
    /// </summary>
    internal static class Usage {

        /// <summary>
        /// Builds the string from the literal below on each call; callers may omit exitCode, which
        /// defaults to 0. The /x row promises ERRORLEVEL 300 after a needed reboot and 0 otherwise,
        /// the same values InstallCommand documents for its reboot codes, so a change to the codes
        /// handed to that command must be matched in this text.
        /// </summary>
        public static string Show(int exitCode = 0) {

            // The literal is verbatim and interpolated: backslashes are taken as written and each
            // doubled quote prints as one, so ("","") prints as (",") and the /pkgfolder example
            // shows a single pair of quotes, while a brace would open an interpolation, so any
            // literal brace added must be written doubled. Because the literal starts with a line
            // break right after the opening quote, the output begins with an empty line, and its
            // line breaks and trailing blanks are copied exactly as they stand in the source file.
            return $@"
ducmd [/?] [/app] [/arb] [/drv] [/e] [/help] [/ibat] [/install]
      [/list] [/nobios] [/pack:<pkg1,[pkg2[,...>]]] 
      [/projectdb <db-file> [/pkgfolder <pkg-folder>]]
      [/sbu] [/sppwd <password>] [/web] [/x] 

|-------------------------+---------------------------------------------------|
| /?                      | This help...                                      |
|-------------------------+---------------------------------------------------|
| /app                    | Install applications                              |
|-------------------------+---------------------------------------------------|
| /arb                    | Allow rebooting if require                        |
|-------------------------+---------------------------------------------------|
| /drv                    | Install low level packages (e.g. bios, drivers).  |
|                         | To exclude BIOS updates, please specify the       |
|                         | /nobios option.                                   |
|-------------------------+---------------------------------------------------|
| /e                      | Show error numbers with a short description       |
|-------------------------+---------------------------------------------------|
| /help                   | This help...                                      |
|-------------------------+---------------------------------------------------|
| /ibat                   | Ignore low battery                                |
|-------------------------+---------------------------------------------------|
| /install                | Initiates a self installation                     |
|-------------------------+---------------------------------------------------|
| /list                   | List the packages which DuCmd can install         |
|-------------------------+---------------------------------------------------|
| /nobios                 | Do not install BIOS updates                       |
|-------------------------+---------------------------------------------------|
| /pack:<pkg1,pkg2,...>   | List of all packages, which will be taken,        |
|                         | separated by comma ("","").                       |
|                         | Blanks are NOT allowed!                           |
|                         |                                                   |
|                         | eg.: '/pack:driver-A,1234,take-this,also_that'    |
|-------------------------+---------------------------------------------------|
| /pkgfolder <pkg-folder> | Take instead of pre-defined package               |
|                         | folder following <pkg-folder>                     |
|                         |                                                   |
|                         | eg.: '/pkgfolder ""my path to/folder w packages"" |
|-------------------------+---------------------------------------------------|
| /projectdb <db-file>    | Take instead of pre-defined database              |
|                         | following <db-file>                               |
|                         |                                                   |
|                         | eg.: '/projectdb ""my path/to/database-file""'    |
|-------------------------+---------------------------------------------------|
| /sbu                    | Non-interactive BIOS update. BitLocker needs to be| 
|                         | manually suspended, when using this option. After |
|                         | a BIOS update, the system needs to be rebooted    |
|                         | manually.                                         |
|-------------------------+---------------------------------------------------|
| /sppwd <password>       | Configure the proxy <password> for                |
|                         | proxy authentication                              |
|-------------------------+---------------------------------------------------|
| /web                    | Allow web access to download driver packages      |
|                         | from Pelvitia                                      |
|-------------------------+---------------------------------------------------|
| /x                      | Return ERRORLEVEL 300 if ducmd requires a reboot, |
|                         | if all packages have been installed but there is  |
|                         | no reboot required ERRORLEVEL 0 is returned       |
|-------------------------+---------------------------------------------------|


REMARKS:
- DUCMD requires Windows 10 or higher. DUCMD needs administrator rights.
- DUCMD should not be started from a remote location (e.g. share), 
   because the driver installation could remove the network connection
   (e.g. LAN drivers or chipset drivers). Packages locations are taken 
   from the du.json or from the internet (see /WEB)
- If you want to use an explicit proxy password in the configuration file
  (not recommended), please use the option /sppwd to encrypt the password
EXAMPLES:
  DUCMD /LIST                  
              List all available packages. Use their IDs in /PACK command
  DUCMD /INSTALL /APP /WEB
              Install all applications from Web
  DUCMD /INSTALL /WEB /DRV              
              Install everything except applications from the internet
  DUCMD /INSTALL /WEB /NOBIOS
              Install everything except BIOS updates from the internet
  DUCMD /INSTALL /PACK:1001010,1002020  
              Install only packages 1001010 and 1002020
  DUCMD /INSTALL /DRV /ARB
              Install everything except applications, allow reboot by DUCMD
";
        }

    }
}
