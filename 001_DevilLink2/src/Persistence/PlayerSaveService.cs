using System;
using System.IO;

namespace DevilLink2.Persistence
{
    public enum PlayerSaveStatus { Saved, WaitingRetry, Failed, MemoryOnly }

    /// <summary>
    /// Which stored copy a load was served from.
    /// </summary>
    public enum SaveLoadSource { Primary, Backup, Defaults }

    /// <summary>
    /// A primary save and a backup of the previous one. Load serves the primary, else the backup
    /// (writing the primary again), else defaults, which it stores, when nothing is stored. Every operation holds
    /// the storage's SyncRoot.
    /// </summary>
    public sealed class LocalSaveService
    {
        public const string PrimaryName = "player.json", BackupName = "player.json.bak", TemporaryName = "player.json.tmp";
        readonly ISaveStorage storage; readonly ISaveCodec codec;
        public LocalSaveService(ISaveStorage storage, ISaveCodec codec = null) { this.storage = storage ?? throw new ArgumentNullException(nameof(storage)); this.codec = codec ?? new JsonSaveCodec(); }
        public SaveLoadResult Load()
        {
            lock (storage.SyncRoot)
            {
                SaveFormatException failure = null;
                if (storage.Exists(PrimaryName))
                {
                    // An unsupported version escapes here, before anything is written.
                    try { var primary = codec.Decode(storage.Read(PrimaryName)); if (primary.NeedsRewrite) Replace(primary.Data); return new SaveLoadResult(primary.Data, SaveLoadSource.Primary, primary.NeedsRewrite); }
                    catch (SaveFormatException error) { failure = error; }
                }
                if (storage.Exists(BackupName))
                {
                    try { var backup = codec.Decode(storage.Read(BackupName)); Replace(backup.Data); return new SaveLoadResult(backup.Data, SaveLoadSource.Backup, true); }
                    catch (SaveFormatException error) { failure = failure ?? error; }
                }
                if (failure != null) throw new SaveFormatException("No stored save could be read.", failure);
                // A first start stores its defaults, so the next start loads them as the primary.
                var defaults = new SaveData(); Replace(defaults);
                return new SaveLoadResult(defaults, SaveLoadSource.Defaults, false);
            }
        }
        public void Save(SaveData data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            lock (storage.SyncRoot)
            {
                string previous = storage.Exists(PrimaryName) ? storage.Read(PrimaryName) : null;
                bool previousReadable = false;
                // A stored newer version throws from Decode and is never overwritten; a corrupt one is not kept as the backup.
                if (previous != null) { try { codec.Decode(previous); previousReadable = true; } catch (SaveFormatException) { } }
                if (previousReadable) storage.WriteDurable(BackupName, previous);
                Replace(data);
            }
        }
        /// <summary>Stores fresh defaults and drops the backup, so old progress cannot come back.</summary>
        public SaveData ResetSaveData()
        {
            lock (storage.SyncRoot) { var data = new SaveData(); Replace(data); storage.Delete(BackupName); return data.Copy(); }
        }
        void Replace(SaveData data)
        {
            storage.WriteDurable(TemporaryName, codec.Encode(data));
            if (!storage.TryAtomicReplace(TemporaryName, PrimaryName)) throw new IOException("The save could not replace " + PrimaryName + ".");
        }
    }
}
