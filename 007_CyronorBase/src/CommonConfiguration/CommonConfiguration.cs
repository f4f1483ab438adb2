using System;
using System.Collections.Generic;
using System.IO;
using Cyronor.Base.Errors;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyronor.Base.CommonConfiguration
{
    /// <summary>
    /// The programs' settings: the defaults a program passes, then the settings file du.json in the
    /// application folder, then environment variables prefixed with the program's name and '_'
    /// (DUCMD_DUCMD__Web sets DUCMD:Web). The proxy password is kept encrypted in the settings file.
    /// </summary>
    public static class CommonConfiguration
    {
        public const string SettingsFileName = "du.json";
        private const string Section = "DUCMD";
        private const string PasswordKey = "Pelvitia.DeskUpdate.ProxyKey.v01";

        public static string SettingsFile => Path.Combine(
            Environment.GetEnvironmentVariable("DU_APPFOLDER") ?? AppDomain.CurrentDomain.BaseDirectory,
            SettingsFileName);

        public static IConfiguration Build(string app, IReadOnlyDictionary<string, string> defaults)
        {
            try
            {
                return new ConfigurationBuilder()
                    .AddInMemoryCollection(defaults)
                    .AddJsonFile(SettingsFile, optional: true, reloadOnChange: false)
                    .AddEnvironmentVariables(app + "_")
                    .Build();
            }
            catch (Exception e)
            {
                throw ErrorCodes.FailedToLoadConfigFile(SettingsFile, e);
            }
        }

        public static T GetOptions<T>(IConfiguration section) where T : CommonOptions, new()
        {
            var options = section.Get<T>() ?? new T();
            if (!string.IsNullOrEmpty(options.Proxy?.Password))
            {
                try
                {
                    options.Proxy.Password = StringCipher.DecryptString(options.Proxy.Password, PasswordKey);
                }
                catch (Exception e)
                {
                    throw ErrorCodes.ErrorProcessingConfigFile(SettingsFile, e);
                }
            }

            return options;
        }

        /// <summary>
        /// Writes the password, encrypted, to DUCMD:Proxy:Password of the settings file, keeping the
        /// file's other settings.
        /// </summary>
        public static void SetProxyPassword(string password)
        {
            var file = SettingsFile;
            try
            {
                var settings = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
                var section = settings[Section] as JObject ?? new JObject();
                var proxy = section["Proxy"] as JObject ?? new JObject();
                proxy["Password"] = StringCipher.EncryptString(password, PasswordKey);
                section["Proxy"] = proxy;
                settings[Section] = section;
                File.WriteAllText(file, settings.ToString(Formatting.Indented));
            }
            catch (Exception e)
            {
                throw ErrorCodes.ErrorProcessingConfigFile(file, e);
            }
        }
    }
}
