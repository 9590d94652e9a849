/*
 * Runs the application with its main window shown only on demand. OnStartup loads the settings,
 * makes sure the template and working folders exist, deletes leftovers in the working folder,
 * scans the templates and creates the NotifyIconWrapper, showing the window only if the setting
 * asks for it. Because ShutdownMode is explicit, closing windows does not by itself end the
 * process; only Shutdown does. Template data lives in one dictionary, and replacing it raises
 * TemplateUpdated. Temporary paths are collected in a list that ClearTemporaryFile deletes, files
 * before folders, and OnExit saves the settings, disposes the icon and removes the whole working
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;


namespace UdonBoardMaker
{
    /// <summary>
    /// アプリケーション。
    /// デフォルトのWindow_Initializedの代わりにShowMainWindowを使用する
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// notifyIcon is created near the end of OnStartup and disposed and cleared in OnExit;
        /// mainWindow stays null until the first ShowMainWindow call and is then reused.
        /// </summary>
        private NotifyIconWrapper notifyIcon;
        private MainWindow mainWindow;


        /// <summary>
        /// Keys are template file names without extension, as TemplateUtil builds them; values
        /// carry the path, type, image entry and preview.
        /// </summary>
        private Dictionary<string, TemplateFileInfo> _templateFiles;

        /// <summary>
        /// 所有しているテンプレートファイル情報のセット
        /// </summary>
        private Dictionary<string, TemplateFileInfo> templateFiles
        {
            get { return _templateFiles; }
            // Every assignment raises TemplateUpdated, including the constructor's and each
            // rescan, so subscribers see a replaced dictionary rather than edits; during
            // construction no handler can be attached yet, so nothing fires.
            set
            {
                _templateFiles = value;
                if (this.TemplateUpdated != null)
                {
                    this.TemplateUpdated(this, new System.EventArgs());
                }
            }
        }

        /// <summary>
        /// テンプレートファイルのパス
        /// </summary>
        public string TemplatePath
        {
            get
            {
                if (this._TemplatePath != null)
                {
                    return this._TemplatePath;
                }

                // A relative path, resolved against the process's current directory rather than
                // the executable's folder; the value is cached on first read, as are the two paths
                // below.
                this._TemplatePath = @".\Template";

                return this._TemplatePath;
            }
        }
        private string _TemplatePath;

        /// <summary>
        /// テンポラリーファイルのパス
        /// </summary>
        public string TemporaryPath
        {
            get
            {
                if (this._TemporaryPath != null)
                {
                    return this._TemporaryPath;
                }

                this._TemporaryPath = @".\Temporary";

                return this._TemporaryPath;
            }
        }
        private string _TemporaryPath;


        /// <summary>
        /// 設定ファイルのファイルパス
        /// </summary>
        public string SettingFilePath
        {
            get
            {
                if (this._SettingFilePath != null)
                {
                    return this._SettingFilePath;
                }

                this._SettingFilePath = @".\Setting.xml";

                return this._SettingFilePath;
            }
        }
        private string _SettingFilePath;


        /// <summary>
        /// Null until OnStartup loads it, so the three properties below throw
        /// NullReferenceException if used earlier; their changes reach disk only when OnExit saves.
        /// </summary>
        private Setting setting;

        /// <summary>
        /// アプリ起動時にウィンドウを表示するか？
        /// </summary>
        public bool IsShowWindowOnStartUp
        {
            get { return this.setting.IsShowWindowOnStartUp; }
            set { this.setting.IsShowWindowOnStartUp = value; }
        }

        /// <summary>
        /// ウィンドウを閉じたらアプリを終了するか？
        /// </summary>
        public bool IsExitWithCloseWindow
        {
            get { return this.setting.IsExitAppOnCloseWindow; }
            set { this.setting.IsExitAppOnCloseWindow = value; }
        }
        
        /// <summary>
        /// 出力先
        /// </summary>
        public string OutputDirPath
        {
            get { return this.setting.OutputDirPath; }
            set { this.setting.OutputDirPath = value; }
        }

        /// <summary>
        /// テンポラリファイル・フォルダの記録
        /// </summary>
        private List<string> temporaryFileInf = new List<string>();

        /// <summary>
        /// テンプレート変更時のイベント
        /// </summary>
        public event EventHandler TemplateUpdated;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public App()
        {
            // Starting with an empty dictionary lets GetTemplateFiles and IsExistTemplate answer
            // before the first scan.
            this.templateFiles = new Dictionary<string, TemplateFileInfo>();
        }

        /// <summary>
        /// 起動時の処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // メインウィンドウはアプリ独自で表示させる
            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // 各種設定を読み込む
            this.setting = Setting.LoadSetting(this.SettingFilePath);

            // テンプレートフォルダがなければ作成する
            if (Directory.Exists(this.TemplatePath) == false)
            {
                // If the folder cannot be created the user is told and Shutdown is requested; the
                // return stops the rest of startup from running.
                try
                {
                    Directory.CreateDirectory(this.TemplatePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("予期せぬエラーにより、起動が失敗しました。\r\n\r\n" + ex.Message, CommonDefine.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Shutdown();
                    return;
                }
            }

            // 作業フォルダがなければ作成する
            if (Directory.Exists(this.TemporaryPath) == false)
            {
                try
                {
                    Directory.CreateDirectory(this.TemporaryPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("予期せぬエラーにより、起動が失敗しました。\r\n\r\n" + ex.Message, CommonDefine.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Shutdown();
                    return;
                }
            }

            // 作業フォルダ配下の掃除
            this.MakeTemporaryFileInfoFromTemporaryDir(this.TemporaryPath);
            // Deletes everything left in the working folder by earlier runs; the folder itself is
            // not recorded here, so it remains for this run.
            this.ClearTemporaryFile();

            // テンプレートファイル一覧を作る
            this.templateFiles = TemplateUtil.MakeTemplateList(this.TemplatePath);

            // 通知領域アイコンのセットアップ
            notifyIcon = new NotifyIconWrapper();

            // When false the app starts with no window until ShowMainWindow is called.
            if (this.IsShowWindowOnStartUp == true)
            {
                this.ShowMainWindow();
            }
        }

        /// <summary>
        /// メインウィンドウを表示させる
        /// </summary>
        public void ShowMainWindow()
        {
            // The first call creates and shows the window; later calls reuse that instance, making
            // it visible, restoring it from minimized and activating it.
            if(this.mainWindow == null)
            {
                this.mainWindow = new MainWindow();
                this.mainWindow.Show();
                return;
            }

            this.mainWindow.Visibility = Visibility.Visible;
            this.mainWindow.WindowState = WindowState.Normal;
            this.mainWindow.Activate();
        }

        /// <summary>
        /// アプリケーション終了時の処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // 各種設定を保存する
            if (!Setting.SaveSetting(this.setting, this.SettingFilePath))
            {
                MessageBox.Show("設定の保存に失敗しました。", CommonDefine.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            if (notifyIcon != null)
            {
                notifyIcon.Dispose();
            }
            notifyIcon = null;

            // 作業領域を掃除する
            this.MakeTemporaryFileInfoFromTemporaryDir(this.TemporaryPath);
            // The working folder is appended after its contents, so the directory pass in
            // ClearTemporaryFile reaches it last, once it should be empty; anything that still
            // fails to delete stays in the list.
            this.AddTemporaryFileInfo(this.TemporaryPath);
            this.ClearTemporaryFile();
        }

        /// <summary>
        /// 設定されているテンプレート一覧を返す
        /// </summary>
        /// <returns>テンプレート一覧</returns>
        public TemplateFileInfo[] GetTemplateFiles()
        {
            // Returns a new array, empty rather than null when there are no templates, so callers
            // cannot alter the dictionary; order follows the dictionary's enumeration.
            List<TemplateFileInfo> tfis = new List<TemplateFileInfo>();
            if ((this.templateFiles != null) && (this.templateFiles.Count > 0))
            {
                tfis.AddRange(this.templateFiles.Values.ToArray());
            }

            return tfis.ToArray();
        }

        /// <summary>
        /// テンプレートを更新する
        /// </summary>
        internal void UpdateTemplateFiles()
        {
            // Rescans the folder, reusing previews of templates whose write time, type and image
            // are unchanged; the assignment raises TemplateUpdated.
            this.templateFiles = TemplateUtil.UpdateTemplateList(this.TemplatePath, this.templateFiles);
        }

        /// <summary>
        /// テンポラリ情報を追加する
        /// </summary>
        /// <param name="filePath"></param>
        public void AddTemporaryFileInfo(string filePath)
        {
            // Duplicates are not checked; a path recorded twice is simply attempted twice.
            this.temporaryFileInf.Add(filePath);
        }

        /// <summary>
        /// テンポラリフォルダ配下に居るファイル、フォルダの情報をtemporaryFileInfに登録する
        /// </summary>
        /// <param name="dirPath">テンポラリフォルダのパス</param>
        private void MakeTemporaryFileInfoFromTemporaryDir(string dirPath)
        {
            DirectoryInfo tdi = new DirectoryInfo(dirPath);
            // The folder must exist, as enumeration throws otherwise. Subfolders are recorded
            // after their contents: for Temporary\a.zip and Temporary\x\b.png the list becomes
            // a.zip, x\b.png, x.
            foreach (FileInfo fi in tdi.EnumerateFiles())
            {
                this.AddTemporaryFileInfo(fi.FullName);
            }

            foreach (DirectoryInfo di in tdi.EnumerateDirectories())
            {
                this.MakeTemporaryFileInfoFromTemporaryDir(di.FullName);
                this.AddTemporaryFileInfo(di.FullName);
            }
        }

        /// <summary>
        /// テンポラリファイルの記録にあるものを削除する
        /// </summary>
        public void ClearTemporaryFile()
        {
            // FileStreamの開放漏れによって異常終了してしまった時に備え
            // フォルダの削除からではなくファイルの削除から始める
            List<string> lstNg = new List<string>();
            // The first pass removes only paths that are files; folder paths fail File.Exists and
            // wait for the second pass.
            foreach (string ent in temporaryFileInf)
            {
                // 削除に失敗したときに備え失敗したパスはリストに残しておく
                try
                {
                    if (System.IO.File.Exists(ent) == true)
                    {
                        System.IO.File.Delete(ent);
                    }
                }
                catch (Exception)
                {
                    lstNg.Add(ent);
                }
            }
            // Directory.Delete without recursion removes only empty folders, so this relies on the
            // files being gone and on subfolders preceding their parents in the list; a folder
            // still holding an undeleted file fails and is kept.
            foreach (string ent in temporaryFileInf)
            {
                // 削除に失敗したときに備え失敗したパスはリストに残しておく
                try
                {
                    if (System.IO.Directory.Exists(ent) == true)
                    {
                        System.IO.Directory.Delete(ent);
                    }
                }
                catch (Exception)
                {
                    lstNg.Add(ent);
                }
            }
            // Deleted or already missing paths drop out; only failures stay for the next call to
            // retry.
            this.temporaryFileInf = lstNg;
        }

        /// <summary>
        /// テンプレートが存在しているかチェックする
        /// </summary>
        /// <param name="name">テンプレート名</param>
        /// <returns>true: 存在している false: 存在していない</returns>
        public bool IsExistTemplate(string name)
        {
            // An exact, case-sensitive match against file names without extension.
            return this.templateFiles.ContainsKey(name);
        }
    }
}
