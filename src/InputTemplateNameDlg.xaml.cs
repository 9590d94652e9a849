/*
 * Dialog that asks for a template name, pre-filled through FileName, and closes with DialogResult
 * true only after the name is non-empty, contains no character from Path.GetInvalidFileNameChars,
 * and, while IsCheckExistTemplate is true, is not already used by an existing template. Cancel
 * closes with DialogResult false.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace UdonBoardMaker
{
	/// <summary>
	/// InputTemplateNameDlg.xaml の相互作用ロジック
	/// </summary>
	public partial class InputTemplateNameDlg : Window
	{
		private string beforeFileName;
		/// <summary>
		/// 入力されたテンプレート名
		/// </summary>
		public string FileName
		{
			get
			{
				return tbTemplateName.Text;
			}
			set
			{
				beforeFileName = value;
				tbTemplateName.Text = value;
			}
		}

		/// <summary>
		/// Set to true by the constructor; when false, btnOK_Click skips the duplicate-name check,
		/// as the rename flow in MainWindow does.
		/// </summary>
		public bool IsCheckExistTemplate { get; set; }

		public InputTemplateNameDlg()
		{
			InitializeComponent();

			FileName = string.Empty;
			IsCheckExistTemplate = true;
		}

		/// <summary>
		/// Activated fires every time the window regains focus, so this flag limits focusing and
		/// selecting the whole name to the first activation; later returns to the window keep the
		/// user's caret and selection.
		/// </summary>
		private bool firstActivate = true;

		private void Window_Activated(object sender, EventArgs e)
		{
			if (!firstActivate)
				return;

			tbTemplateName.Focus();
			tbTemplateName.SelectAll();

			firstActivate = false;
		}

		/// <summary>
		/// The empty and character checks run before the duplicate check; if any fails, the dialog
		/// stays open with DialogResult unset.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			//空の名前でないかチェック
			if (string.IsNullOrEmpty(tbTemplateName.Text))
			{
				MessageBox.Show("テンプレート名を入力してください。", CommonDefine.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			//禁則文字を含んでいないかチェック
			if (tbTemplateName.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
			{
				MessageBox.Show("ファイル名に使用できない文字が使用されています。", CommonDefine.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			//同名テンプレートが置いてないかチェック
			if (IsCheckExistTemplate && ((App)App.Current).IsExistTemplate(tbTemplateName.Text))
			{
				MessageBox.Show("同じ名前のテンプレートがすでにあります。", CommonDefine.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			DialogResult = true;
			Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
