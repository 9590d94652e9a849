/*
 * Settings window that shows the template list from App and lets the user add, delete and rename
 * template .zip files in App.TemplatePath, build an image board from the clipboard with the
 * selected template, and edit the startup, close and output-folder settings. Each file change ends
 * with UpdateTemplateList, which asks App to rescan, and the list is reloaded whenever App raises
 * TemplateUpdated. Closing the window only hides it unless IsExitWithCloseWindow is set.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;


namespace UdonBoardMaker
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// メインウィンドウ
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();

			//初期値表示
			chkIsShowWindowOnStartUp.IsChecked = ((App)App.Current).IsShowWindowOnStartUp;
			// The handlers are called directly so the second checkbox's enabled state matches the
			// loaded values; IsLoaded is still false here, so they do not write the values back to
			// App.
			chkIsShowWindowOnStartUp_IsCheckedChanged(null, null);
			chkIsExitWithCloseWindow.IsChecked = ((App)App.Current).IsExitWithCloseWindow;
			chkIsExitWithCloseWindow_IsCheckedChanged(null, null);
			tbOutputDirPath.Text = ((App)App.Current).OutputDirPath;

			((App)App.Current).TemplateUpdated += MainWindow_TemplateUpdated;
		}

		private void MainWindow_TemplateUpdated(object sender, EventArgs e)
		{
			// Clearing ItemsSource first makes the list rebind even when GetTemplateFiles hands
			// back the same collection instance.
			lstImageBoardTemplate.ItemsSource = null;
			lstImageBoardTemplate.ItemsSource = ((App)App.Current).GetTemplateFiles();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			lstImageBoardTemplate.ItemsSource = ((App)App.Current).GetTemplateFiles();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			App currentApp = (App)App.Current;

			//終了せずに非表示
			e.Cancel = true;
			// Cancelling the close and hiding keeps this window object alive so it can be shown
			// again; Shutdown is called only when IsExitWithCloseWindow is true.
			Visibility = Visibility.Hidden;

			if (currentApp.IsExitWithCloseWindow)
			{
				//設定アプリの終了
				currentApp.Shutdown();
			}
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			((App)App.Current).TemplateUpdated -= MainWindow_TemplateUpdated;
		}

		/// <summary>
		/// テンプレートリストの更新
		/// </summary>
		private void UpdateTemplateList()
		{
			// 「更新中...」を描画させてから更新する
			bdrUpdating.Visibility = Visibility.Visible;
			// Background priority runs the rescan after pending rendering, so the updating border
			// is drawn before UpdateTemplateFiles occupies the UI thread.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				((App)App.Current).UpdateTemplateFiles();
				bdrUpdating.Visibility = Visibility.Collapsed;
			}), System.Windows.Threading.DispatcherPriority.Background);
		}

		private void chkIsShowWindowOnStartUp_IsCheckedChanged(object sender, RoutedEventArgs e)
		{
			if (chkIsShowWindowOnStartUp.IsChecked == null)
			{
				chkIsShowWindowOnStartUp.IsChecked = false;
				return;
			}

			if (chkIsShowWindowOnStartUp.IsChecked == false)
			{
				// Turning startup display off also unchecks and disables exit-on-close; turning it
				// back on only re-enables that box and leaves it unchecked.
				chkIsExitWithCloseWindow.IsChecked = false;
				chkIsExitWithCloseWindow.IsEnabled = false;
			}
			else if (chkIsShowWindowOnStartUp.IsChecked == true)
			{
				chkIsExitWithCloseWindow.IsEnabled = true;
			}

			//Windowのロードが完了していなかったら何もしない
			if (!IsLoaded)
				return;

			((App)App.Current).IsShowWindowOnStartUp = (bool)chkIsShowWindowOnStartUp.IsChecked;
		}

		/// <summary>
		/// A null state is turned into false, and like the other box the value is written to App
		/// only once the window has loaded.
		/// </summary>
		private void chkIsExitWithCloseWindow_IsCheckedChanged(object sender, RoutedEventArgs e)
		{
			if (chkIsExitWithCloseWindow.IsChecked == null)
			{
				chkIsExitWithCloseWindow.IsChecked = false;
				return;
			}

			//Windowのロードが完了していなかったら何もしない
			if (!IsLoaded)
				return;

			((App)App.Current).IsExitWithCloseWindow = (bool)chkIsExitWithCloseWindow.IsChecked;
		}

		private void btnAddImageBoard_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog fileDialog = new OpenFileDialog();
			fileDialog.Title = "テンプレートファイルを追加";

			fileDialog.CheckFileExists = true;
			fileDialog.AddExtension = true;
			fileDialog.CheckPathExists = true;
			fileDialog.Filter = "Zipファイル(*.zip)|*.zip";
			fileDialog.FilterIndex = 1;

			if (!(bool)fileDialog.ShowDialog())
				return;

			string rpath = fileDialog.FileName;
			string wpath = null;
			string outputFileName = System.IO.Path.GetFileNameWithoutExtension(rpath);
			bool isOverWrite = false;

			// A name clash gives three outcomes: Yes overwrites the existing zip, No asks for a
			// new name through InputTemplateNameDlg, whose OK button rejects names already in use,
			// and Cancel aborts.
			if (((App)App.Current).IsExistTemplate(outputFileName))
			{
				var result = MessageBox.Show($"{outputFileName}\r\n\r\n同じ名前のテンプレートが登録されています。\r\n上書きしますか？\r\n（「いいえ」を選ぶと、名前を変えて登録します。）", CommonDefine.AppName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if (result == MessageBoxResult.Yes)
				{
					isOverWrite = true;
				}
				else if (result == MessageBoxResult.No)
				{
					InputTemplateNameDlg dlg = new InputTemplateNameDlg() { Owner = this };
					dlg.FileName = outputFileName;
					if (!(bool)dlg.ShowDialog())
						return;

					outputFileName = dlg.FileName;
				}
				else
				{
					return;
				}
			}

			//テンプレート配置Dirに登録
			wpath = System.IO.Path.Combine(((App)App.Current).TemplatePath, outputFileName + ".zip");

			try
			{
				// With isOverWrite false, File.Copy throws if wpath exists and the catch shows the
				// message; the list is refreshed even after a failure.
				System.IO.File.Copy(rpath, wpath, isOverWrite);
			}
			catch (Exception ex)
			{
				MessageBox.Show("登録に失敗しました。\r\n\r\n" + ex.Message, CommonDefine.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			//リストを更新
			UpdateTemplateList();
		}

		private void btnDelImageBoard_Click(object sender, RoutedEventArgs e)
		{
			TemplateFileInfo fileInfo = (TemplateFileInfo)lstImageBoardTemplate.SelectedItem;
			if (fileInfo == null)
				return;

			if (MessageBox.Show($"{fileInfo.FileName}\r\n\r\nこのテンプレートを削除します。（削除すると戻せません）\r\nよろしいですか？", CommonDefine.AppName, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
				return;

			//削除
			try
			{
				System.IO.File.Delete(fileInfo.FilePath);
			}
			catch(Exception ex)
			{
				MessageBox.Show("削除に失敗しました。\r\n\r\n" + ex.Message, CommonDefine.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			//リストを更新
			UpdateTemplateList();
		}

		private void btnMakeImageBoard_Click(object sender, RoutedEventArgs e)
		{
			TemplateFileInfo fileInfo = (TemplateFileInfo)lstImageBoardTemplate.SelectedItem;
			if (fileInfo == null)
				return;

			TemplateUtil.MakeImageBoardFromClipboard(fileInfo);
		}

		private void btnRenameImageBoard_Click(object sender, RoutedEventArgs e)
		{
			TemplateFileInfo fileInfo = (TemplateFileInfo)lstImageBoardTemplate.SelectedItem;
			if (fileInfo == null)
				return;

			var outputFileName = fileInfo.FileName;

			InputTemplateNameDlg dlg = new InputTemplateNameDlg() { Owner = this };
			dlg.FileName = outputFileName;
			dlg.IsCheckExistTemplate = false; //チェックをしないように
			if (!(bool)dlg.ShowDialog())
				return;

			outputFileName = dlg.FileName;
			// An unchanged name skips both the move and the list refresh.
			if (outputFileName == fileInfo.FileName)
				return;

			//テンプレート配置Dirに登録
			try
			{
				// The dialog's duplicate check is off, so a name already in use reaches File.Move,
				// which throws because it does not overwrite, and the catch shows the message.
				System.IO.File.Move(fileInfo.FilePath, System.IO.Path.Combine(((App)App.Current).TemplatePath, outputFileName + ".zip"));
			}
			catch (Exception ex)
			{
				MessageBox.Show("名前の変更に失敗しました。\r\n\r\n" + ex.Message, CommonDefine.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			//リストを更新
			UpdateTemplateList();
		}

		private void btnUpdateList_Click(object sender, RoutedEventArgs e)
		{
			UpdateTemplateList();
		}

		private void btnSelectOutputDir_Click(object sender, RoutedEventArgs e)
		{
			//FolderBrowserDialog
			var dlg = new System.Windows.Forms.FolderBrowserDialog();

			dlg.SelectedPath = ((App)App.Current).OutputDirPath;
			dlg.Description = "イメージボードの出力先フォルダを選択してください。";
			// Cancelling leaves SelectedPath at the preset value, so OutputDirPath is then written
			// back unchanged.
			dlg.ShowDialog();

			((App)App.Current).OutputDirPath = dlg.SelectedPath;
			tbOutputDirPath.Text = ((App)App.Current).OutputDirPath;
		}
	}
}
