namespace DevilLink2.Gameplay
{
    /// <summary>
    /// Whether a session has been set up for play.
    /// </summary>
    public enum SessionInitializationState
    {
        NotInitialized,
        Ready
    }
}
