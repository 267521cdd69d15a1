/*
 * Writes a key and value into the running executable's appSettings file, adding the key if absent
 * or overwriting it. It then refreshes the section so ConfigurationManager.AppSettings returns the
 * new value at once.
 */
using System;

namespace FENLAVIA.SharedLibraries.HereMap.Helpers
{
    using System;
    using System.Configuration;

    internal class UpdateConfigurationSettings
    {
        public static void AddUpdateAppSettings(string key, string value)
        {
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                configFile.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
                // Only ConfigurationErrorsException is wrapped, and the original error is not kept
                // as an inner exception.
                throw new Exception("Error writing app settings");
            }
        }
    }
}
