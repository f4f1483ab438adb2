using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace SampleProject
{
    /// <summary>
    /// Makes packages as the project's packages are: a program (this one) with a zip of the
    /// package's files appended, Authenticode-signed with osslsigncode by a test certificate whose
    /// subject holds "Pelvitia", issued by a test CA. The keys are made with openssl on first use, in
    /// a folder of their own; the CA file is what the WinVerifyTrust stand-in is told to trust.
    /// </summary>
    public static class Signing
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "deskupdate-test-certificates");

        public static string TrustedCa => Path.Combine(Folder, "ca.pem");

        /// <summary>Signs as Pelvitia through the test CA.</summary>
        public const string Pelvitia = "pelvitia";

        /// <summary>Signs through the test CA, as another vendor.</summary>
        public const string OtherVendor = "other";

        /// <summary>Signs as Pelvitia, but with a certificate that no trusted CA issued.</summary>
        public const string SelfSigned = "selfsigned";

        // Test classes run side by side in one process; the first to come makes the keys while the
        // others wait, so no one reads or writes a half-made folder.
        private static readonly object CertificatesLock = new object();

        public static void MakeCertificates()
        {
            lock (CertificatesLock)
            {
                if (File.Exists(Path.Combine(Folder, SelfSigned + ".pem")))
                {
                    return;
                }

                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, "codesign.cnf"), "extendedKeyUsage=codeSigning\nkeyUsage=digitalSignature\n");
                Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 3650 -subj \"/CN=DeskUpdate Test CA\" " +
                    "-addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign,cRLSign");
                foreach (var (name, subject) in new[] { (Pelvitia, "/CN=Pelvitia Test Signing/O=Pelvitia"), (OtherVendor, "/CN=Other Vendor Signing/O=Other Vendor") })
                {
                    Run("openssl", $"req -newkey rsa:2048 -nodes -keyout {name}.key -out {name}.csr -subj \"{subject}\"");
                    Run("openssl", $"x509 -req -in {name}.csr -CA ca.pem -CAkey ca.key -CAcreateserial -out {name}.pem -days 3650 -extfile codesign.cnf");
                }

                Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout {SelfSigned}.key -out {SelfSigned}.pem -days 3650 " +
                    "-subj \"/CN=Pelvitia Test Signing/O=Pelvitia\" -addext extendedKeyUsage=codeSigning");
            }
        }

        /// <summary>
        /// Writes the package file: files maps each path inside the package to its content; signer
        /// is one of the names above, or null for an unsigned package.
        /// </summary>
        public static void MakePackage(string packageFile, IDictionary<string, byte[]> files, string signer = Pelvitia)
        {
            MakeCertificates();
            var work = Path.Combine(Path.GetTempPath(), "deskupdate-package-" + Guid.NewGuid().ToString("N"));
            try
            {
                var content = Directory.CreateDirectory(Path.Combine(work, "content")).FullName;
                foreach (var file in files)
                {
                    var path = Path.Combine(content, file.Key);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, file.Value);
                }

                var archive = Path.Combine(work, "content.zip");
                Run("zip", $"-q -r \"{archive}\" .", content);
                var unsigned = Path.Combine(work, "package.exe");
                using (var output = File.Create(unsigned))
                {
                    foreach (var part in new[] { typeof(Signing).Assembly.Location, archive })
                    {
                        using var input = File.OpenRead(part);
                        input.CopyTo(output);
                    }
                }

                Run("zip", $"-q -A \"{unsigned}\"");
                File.Delete(packageFile);
                if (signer == null)
                {
                    File.Copy(unsigned, packageFile);
                    return;
                }

                Run("osslsigncode", $"sign -certs \"{Path.Combine(Folder, signer + ".pem")}\" -key \"{Path.Combine(Folder, signer + ".key")}\" " +
                    $"-in \"{unsigned}\" -out \"{packageFile}\"");
            }
            finally
            {
                Directory.Delete(work, true);
            }
        }

        private static void Run(string program, string arguments, string folder = null)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = folder ?? Folder,
            };
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new Exception($"{program} {arguments} failed: {error.Result}");
            }
        }
    }
}
