using System.Windows;

namespace UdonBoardMaker
{
    /// <summary>
    /// テンプレートの種類
    /// Numeric values are compared when preview caches are matched; Unknown templates cannot be
    /// turned into boards.
    /// </summary>
    public enum TemplateType
    {
        /// <summary>
        /// 不明
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// テキストノート
        /// </summary>
        TextNote = 1,
        /// <summary>
        /// 地形エディタで作成したセーブデータ
        /// </summary>
        Terrain = 2,
    }
}
