namespace Plugin.App.Enums
{
    /// <summary>
    /// The point's status on the EvoKitchen server.
    /// </summary>
    public enum PointStatus
    {
        Normal,
        Boosted,
        Stopped,
        Unconfigured
    }
}
