namespace UINavigation
{
    /// <summary>
    /// The four directions a remote can point.
    /// </summary>
    public enum NavigationDirection
    {
        Up,
        Down,
        Left,
        Right
    }
}
