namespace ActiveProtect.Common.SqlModel
{
    /// <summary>
    /// Marks the three scan record kinds (new, safe, infected) wherever any of them may stand.
    /// </summary>
    public interface IScannFile
    {
    }
}
