/*
 * Holds per-user upload and download volume settings and stores them as XML in isolated storage,
 * in UserSettings.xml under a directory named after the login name. Reading returns a fresh object
 * with both volumes at zero when no file has been saved for the current login.
 */
using System;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.IO;
using Utility;

namespace Jalteto
{
    public class UserSettings
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to rebuild the object on read.
        /// </summary>
        public UserSettings()
        {
        }
        [XmlElement]
        public long UploadDataflow { get; set; }

        [XmlElement]
        public long DownloadDataflow { get; set; }

        public override string ToString()
        {
            return "Settings";
        }

        public static void SerializeCredentials(UserSettings _userSettings)
        {
            String userId = UserManager.CreateInstance().getLoginName();
            // The write and the read build the same path from the current login name, so the
            // settings switch with the logged-in user.
            String rootPath = string.Format(@"\{0}", userId);

            Utility.IsolatedHelper.IsoFileHelper.DirectoryExists(rootPath);

            var settingsPath = Path.Combine(rootPath, "UserSettings.xml");

            XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));
            using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates an existing file, so each save fully replaces the
                // previous settings.
                using (IsolatedStorageFileStream file = appStorage.OpenFile(settingsPath, FileMode.Create))
                {
                    StreamWriter writer = new StreamWriter(file);

                    serializer.Serialize(writer, _userSettings);
                }
            }
        }

        public static UserSettings DeserializeCredentials()
        {
            UserSettings _userSettings = null;
            String userId = UserManager.CreateInstance().getLoginName();
            String rootPath = string.Format(@"\{0}", userId);
            var settingsPath = Path.Combine(rootPath, "UserSettings.xml");
           
            Utility.IsolatedHelper.IsoFileHelper.DirectoryExists(rootPath);

            IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication();

            if (appStorage.FileExists(settingsPath))
            {
                using (IsolatedStorageFileStream file = appStorage.OpenFile(settingsPath, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));
                    StreamReader reader = new StreamReader(file);
                    _userSettings = (UserSettings)serializer.Deserialize(reader);
                }
            } else
            {
                // A missing file yields default settings; nothing is written until
                // SerializeCredentials is called.
                _userSettings = new UserSettings();
            }
            appStorage.Dispose();

            return _userSettings;
        }
    }
}
