namespace UdonBoardMaker
{
    /// <summary>
    /// Numeric values are compared when preview caches are matched; Unknown templates cannot be
    /// turned into boards.
    /// </summary>
    public enum TemplateType
    {
        Unknown = 0,
        TextNote = 1,
        Terrain = 2,
    }
}
