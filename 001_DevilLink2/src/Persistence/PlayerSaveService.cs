namespace DevilLink2.Persistence
{
    public enum PlayerSaveStatus { Saved, WaitingRetry, Failed, MemoryOnly }

    /// <summary>
    /// Which stored copy a load was served from.
    /// </summary>
    public enum SaveLoadSource { Primary, Backup, Defaults }
}
