/*
 * Holds the input folder, output folder, copy flag and date format in one shared instance and
 * persists it as XML in the roaming application data folder. LoadFromXmlFile replaces the shared
 * instance with the file's contents when the file exists, and SaveToXmlFile writes the current
 * shared instance back. Instance creates a default object on first use, so callers can read it
 * whether or not anything was loaded.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace WpfApplication1
{
    [Serializable]
    public class Settings
    {
        public string InDir;
        public string OutDir;
        public bool IsCopy;
        /// <summary>
        /// Default used until a saved file supplies another value.
        /// </summary>
        public string DateFormat = "yyyy-MM-dd HH-mm-ss";
        #region シリアライズ対象から除外
        [NonSerialized]
        static Settings _instance = null;
        #endregion

        // コンストラクタ
        public Settings()
        {

        }

        #region プロパティ
        [XmlIgnore]
        public static Settings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Settings();
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }
        #endregion

        #region XMLを使った保存と読込

        public static void LoadFromXmlFile()
        {
            string settingPath = GetSettingPath();
            // With no file, Instance is left as it was, so first runs keep the defaults.
            if (File.Exists(settingPath))
            {
                using (FileStream f1 = new FileStream(settingPath, FileMode.Open, FileAccess.Read))
                {
                    System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(Settings));
                    // XmlSerializer builds the object with the parameterless constructor before
                    // setting members, so a field missing from the file keeps its initializer
                    // value.
                    Settings.Instance = (Settings)xml.Deserialize(f1);
                }
            }
        }

        public static void SaveToXmlFile()
        {
            string settingPath = GetSettingPath();
            string settingDir = Path.GetDirectoryName(settingPath);
            if (!Directory.Exists(settingDir))
            {
                Directory.CreateDirectory(settingDir);
            }

            // FileMode.Create truncates an existing file, so each save fully replaces the previous
            // settings.
            FileStream f2 = new FileStream(settingPath, FileMode.Create, FileAccess.Write);

            System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(Settings));

            xml.Serialize(f2, Settings.Instance);

            f2.Close();
        }

        private static string GetSettingPath()
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Gives ApplicationData\CompanyName\ProductName\ProductName.config, with both names
            // taken from the running assembly's attributes by Windows Forms.
            string settingPath = Path.Combine(folderPath, Application.CompanyName + @"\" + Application.ProductName + @"\" + Application.ProductName + ".config");
            return settingPath;
        }
        #endregion
    }
}
