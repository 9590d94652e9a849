using System;
using System.Windows.Media;

namespace UdonBoardMaker
{
    /// <summary>
    /// テンプレート情報
    /// </summary>
    public class TemplateFileInfo
    {
        /// <summary>
        /// ファイルパス
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName { get { return System.IO.Path.GetFileNameWithoutExtension(this.FilePath); } }

        /// <summary>
        /// 更新日時
        /// </summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// テンプレート種別
        /// </summary>
        public TemplateType Type { get; set; }

        /// <summary>
        /// イメージボードにする画像ファイル名
        /// </summary>
        public string TargetImageFileName { get; set; }

        /// <summary>
        /// テンプレートに画像が含まれているか？
        /// </summary>
        public bool IsExistImage { get; set; }

        /// <summary>
        /// プレビュー画像（画像がなければnull）
        /// </summary>
        public ImageSource PreviewImage { get; set; }

    }
}
