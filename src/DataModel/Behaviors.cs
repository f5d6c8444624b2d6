namespace SettingsConfiguration.DataModel
{
    /// <summary>
    /// How an action is handled.
    /// </summary>
    public enum Behaviors
    {
        /// <summary>
        /// Values are explicit, so reordering members leaves their numbers unchanged.
        /// </summary>
        Do = 0,
        Ask = 1,
        Skip = 2,
    }
}
