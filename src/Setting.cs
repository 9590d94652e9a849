using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace UdonBoardMaker
{
    /// <summary>
    /// アプリ設定クラス
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// アプリの起動時にウィンドウを表示するか？
        /// </summary>
        public bool IsShowWindowOnStartUp { get; set; }

        /// <summary>
        /// ウィンドウを閉じたらアプリを終了するか？
        /// </summary>
        public bool IsExitAppOnCloseWindow { get; set; }

        /// <summary>
        /// 出力先
        /// </summary>
        public string OutputDirPath { get; set; }

        /// <summary>
        /// デフォルトの値を設定したインスタンスを作成するコンストラクタ
        /// </summary>
        public Setting()
        {
            this.IsShowWindowOnStartUp = true;
            this.IsExitAppOnCloseWindow = true;
            string docPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Default output folder is a subfolder named after the app under the user's Documents
            // folder.
            this.OutputDirPath = Path.Combine(docPath, CommonDefine.AppName);
        }

        /// <summary>
        /// 設定ファイルから設定を読み込む
        /// </summary>
        /// <param name="filePath">読み込み元のファイルパス</param>
        /// <returns></returns>
        public static Setting LoadSetting(string filePath)
        {
            // Any read or parse failure, including a missing file on first start, silently falls
            // back to default settings, so this never returns null.
            Setting retSetting = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Setting));
                // UTF-8 without a byte order mark, matching SaveSetting.
                using(StreamReader sr = new StreamReader(filePath, new UTF8Encoding(false)))
                {
                    retSetting = (Setting)serializer.Deserialize(sr);
                }
            }
            catch(Exception)
            {
                retSetting = new Setting();
            }

            return retSetting;
        }

        /// <summary>
        /// 設定ファイルに設定を書き込む
        /// </summary>
        /// <param name="setting">書き込みを行う設定情報</param>
        /// <param name="filePath">設定ファイルの保存先</param>
        /// <returns>true: 保存できた false: 保存に失敗した</returns>
        public static bool SaveSetting(Setting setting, string filePath)
        {
            // Write failures are reported by the result, so the caller can tell the user.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Setting));
                using(StreamWriter sw = new StreamWriter(filePath, false, new UTF8Encoding(false)))
                {
                    serializer.Serialize(sw, setting);
                }
            }
            catch(Exception) { return false; }
            return true;
        }
    }
}
