/*
 * Keeps string settings in one shared instance, loaded at type initialization from a UTF-8 file of
 * key=value lines in which lines starting with "#" are skipped. Defaults are registered before the
 * file is read. GetValue falls back to a default and copies it into the live table, and the typed
 * getters parse that string, giving 0, false or null when parsing fails. SaveConfig rewrites the
 * whole file from the live table, so keys never read or set are not written, and comment lines in
 * the file do not survive a save.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PeriodicAccess
{
    /// <summary>
    /// アプリケーション設定クラスです。
    /// Singletonパターンで実装されています。
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// Key names shared by the file and by callers such as MainForm.
        /// </summary>
        public const String DriveSetting = "DriveSetting";
        public const String AccessInterval = "AccessInterval";
        public const String WriteAccess = "WriteAccess";

        const string delimiter = "=";
        const string comment = "#";
        /// <summary>
        /// A relative name, so the file is looked up in the process's current working directory.
        /// </summary>
        protected static string configFilePath = "PeriodicAccess.ini";
        private Dictionary<string, string> configDatas;
        private Dictionary<string, string> configDefaultDatas;

        /// <summary>
        /// Created when the type is first used, so the file is read once, on the first access to
        /// Instance.
        /// </summary>
        private static readonly AppConfig instace = new AppConfig();

        public static AppConfig Instance
        {
            get { return AppConfig.instace; }
        }

        /// <summary>
        /// The order matters: the tables must exist before defaults are stored, and defaults must
        /// be stored before ReadConfigFile, which may write the defaults table to a new file.
        /// </summary>
        private AppConfig()
        {
            Initialize();

            // デフォルト設定値を取得
            SetDefaultValue(DriveSetting, "");
            // MainForm reads this value as seconds.
            SetDefaultValue(AccessInterval, "60");
            SetDefaultValue(WriteAccess, "false");

            // 設定値を取得
            ReadConfigFile();
        }


        protected void Initialize()
        {
            // 設定値を保存するテーブル
            this.configDatas = new Dictionary<string, string>();

            // デフォルト設定値を保存するテーブル
            this.configDefaultDatas = new Dictionary<string, string>();
        }

        /// <summary>
        /// 設定ファイルを読み込みます
        /// </summary>
        protected void ReadConfigFile()
        {
            if (File.Exists(configFilePath))
            {
                string line;

                StreamReader reader = new StreamReader(configFilePath , System.Text.Encoding.UTF8 );
                while ((line = reader.ReadLine()) != null)
                {
                    // Trimming first lets indented "#" lines count as comments and drops spaces at
                    // the ends of the line.
                    line = line.Trim();
                    //#で始まっていればコメント行なので無視
                    if (line.StartsWith(comment) == false)
                    {
                        // Only the first "=" splits the line, so "a=b=c" gives key "a" and value
                        // "b=c"; lines with no "=" are ignored.
                        int n = line.IndexOf(delimiter);
                        if (n >= 0)
                        {
                            string key = line.Substring(0, n);
                            // After the trim, the key is empty only when the line starts with "=".
                            // A later line with the same key overwrites an earlier one.
                            if (key != "")
                            {
                                string value = line.Substring(n + 1, line.Length - n - 1);
                                SetValue(key.Trim(), value.Trim());
                            }
                        }
                    }
                }
                reader.Close();
            }
            else
            {
                // 設定ファイルが無ければ作成する
                FileUtils.CreteEmptyFile(configFilePath);
                // The live table stays empty here; values come from the defaults through GetValue.
                SaveDefaultConfig();
            }
        }

        /// <summary>
        /// 指定された項目からデータを取得します
        /// </summary>
        /// <param name="key">項目名</param>
        /// <returns>指定された項目のデータ</returns>
        public string GetValue(string key)
        {
            // Lookup order is live value, then default, then "". An unknown key therefore yields
            // "", which the typed getters turn into 0, false or null.
            if (configDatas.ContainsKey(key))
            {
                return configDatas[key];
            }
            else if (configDefaultDatas.ContainsKey(key))
            {
                // 存在しない場合は、デフォルト値をコピー
                configDatas[key] = configDefaultDatas[key];
                return configDatas[key];
            }
            return "";
        }

        public bool GetBoolValue(string key)
        {
            bool ret = false;
            try
            {
                // bool.Parse ignores case, so both "true" and the "True" written by MainForm are
                // read back; "" or "yes" give false.
                ret = bool.Parse(GetValue(key));
            }
            catch (FormatException)
            {
                // どうにもできない
            }
            return ret;
        }

        public int GetIntValue(string key)
        {
            try
            {
                // An empty, non-numeric or out-of-range value gives 0.
                return int.Parse(GetValue(key));
            }
            catch (FormatException)
            {
                return 0;
            }
            catch (OverflowException)
            {
                return 0;
            }
        }

        public long GetLongValue(string key)
        {
            try
            {
                // Same rules as GetIntValue, over the long range.
                return long.Parse(GetValue(key));
            }
            catch (FormatException)
            {
                return 0;
            }
            catch (OverflowException)
            {
                return 0;
            }
        }

        public DateTime? GetDateTimeValue(string key)
        {
            DateTime? ret = null;
            try
            {
                // Parsed with the current culture's formats; "" gives null.
                ret =  DateTime.Parse(GetValue(key));
            }
            catch (FormatException)
            {
                // どうにもできない
            }
            return ret;
        }

        public void SetValue(String key, String value)
        {
            this.configDatas[key] = value;
        }

        public void SetValue(string key, bool value)
        {
            // Writes lowercase text, which GetBoolValue reads back.
            configDatas[key] = value ? "true" : "false";
        }

        public void SetValue(String key, int value)
        {
            this.configDatas[key] = value.ToString();
        }


        public void RemoveKey(String key)
        {
            // After removal, the next GetValue returns the default again, if one is registered.
            this.configDatas.Remove(key);
        }

        public void SetDefaultValue(String key, String value)
        {
            this.configDefaultDatas[key] = value;
        }

        /// <summary>
        /// 設定値を保存します
        /// </summary>
        public void SaveConfig()
        {
            SaveConfig(this.configDatas);
        }
        public void SaveDefaultConfig()
        {
            SaveConfig(this.configDefaultDatas);
        }

        /// <summary>
        /// 設定値を保存します
        /// </summary>
        private void SaveConfig(Dictionary<string, string> config)
        {
            // Write and permission errors are swallowed, so the caller gets no sign that saving
            // failed.
            try
            {
                // false means the file is overwritten, not appended to; entries are written in the
                // dictionary's enumeration order.
                using (StreamWriter sw = new StreamWriter(configFilePath, false))
                {
                    foreach (KeyValuePair<string, string> e in config)
                    {
                        sw.WriteLine(e.Key + delimiter + e.Value);
                    }
                }
            }
            catch (System.IO.IOException)
            {
                // どうにもできない
            }
            catch (UnauthorizedAccessException)
            {
                // どうにもできない
            }
        }
    }
}
