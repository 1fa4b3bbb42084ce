namespace MelriZa
{
    /// <summary>
    /// The pages' theme; the colours themselves stand in Common.
    /// </summary>
    class Theme
    {
    }
}
