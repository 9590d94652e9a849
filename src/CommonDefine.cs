namespace UdonBoardMaker
{
    public class CommonDefine
    {
        private CommonDefine() { }

        /// <summary>
        /// アプリケーションの名称
        /// </summary>
        public static readonly string AppName = "UdonBoardMaker";

        /// <summary>
        /// 作成した画像サイズの最大値（2MB）
        /// </summary>
        public static long Image_MaxSize = 2097152;   // 2MB
    }
}
