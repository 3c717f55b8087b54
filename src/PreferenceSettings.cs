/*
 * Stores the chosen navigation mode and persists it as XML in the extension's AppData folder.
 * LoadOrCreate starts from a default instance set to Alias and replaces it with the deserialized
 * file when one exists and reads without error; Save overwrites the file with the current object.
 * Both log failures through a static logger that LoadOrCreate assigns, so LoadOrCreate must run
 * before Save.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using ClutchKeysViewExtension.Infrastructure;

namespace ClutchKeysViewExtension
{
    public class PreferenceSettings
    {
        /// <summary>
        /// Computed on the first access to FilePath and reused afterwards.
        /// </summary>
        private static string filePath;

        /// <summary>
        /// Navigation settings.
        /// </summary>
        public NavigationSettings NavigationSettings { get; set; }

        /// <summary>
        /// Preference settings file path.
        /// </summary>
        [XmlIgnore]
        public static string FilePath
        {
            get
            {
                if (string.IsNullOrEmpty(filePath) == false)
                {
                    return filePath;
                }

                filePath = Path.Combine(Utils.GetExtensionDirectory(), Properties.Resources.SettingsFileName);
                return filePath;
            }
        }

        private static Logger logger;

        /// <summary>
        /// XmlSerializer also uses this constructor, so a file without the NavigationSettings
        /// element loads as Alias.
        /// </summary>
        public PreferenceSettings()
        {
            // Alias is default navigation settings.
            NavigationSettings = NavigationSettings.Alias;
        }

        /// <summary>
        /// Loads a preference settings or create a new one.
        /// </summary>
        /// <param name="log">Logger.</param>
        /// <returns>Preference settings.</returns>
        public static PreferenceSettings LoadOrCreate(Logger log)
        {
            logger = log;

            // Create a default one.
            var preferenceSetting = new PreferenceSettings();

            // If there's no saved file, return default one.
            if (File.Exists(FilePath) == false)
            {
                return preferenceSetting;
            }

            try
            {
                // Make object from the saved file.
                XmlSerializer serializer = new XmlSerializer(typeof(PreferenceSettings));
                using (FileStream stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                {
                    // On a read or parse error this assignment does not happen, and the default
                    // Alias instance is returned.
                    preferenceSetting = serializer.Deserialize(stream) as PreferenceSettings;
                    stream.Close();
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);
            }

            return preferenceSetting;
        }

        /// <summary>
        /// Saves preference settings.
        /// </summary>
        public void Save()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(PreferenceSettings));
                // FileMode.Create truncates an existing file, so after a successful save the file
                // holds only this object.
                using (FileStream stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write))
                {
                    serializer.Serialize(stream, this);
                    stream.Close();
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);
            }
        }
    }
}
