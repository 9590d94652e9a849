using System.Windows;

namespace UdonBoardMaker
{
	/// <summary>
	/// テンプレートの種類
	/// </summary>
	public enum TemplateType
	{
		/// <summary>
		/// 不明
		/// </summary>
		Unknown,
		/// <summary>
		/// テキストノート
		/// </summary>
		TextNote,
		/// <summary>
		/// 地形エディタで作成したセーブデータ
		/// </summary>
		Terrain,
	}
}
