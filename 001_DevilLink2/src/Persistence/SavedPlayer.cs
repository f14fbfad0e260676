/*
 * Turns player state into versioned save records and back, and keeps a live player's changes
 * written to storage. SaveDataMigration raises an older SaveData one schema step at a time, then
 * hands it to SaveDataValidator. The validator clamps and filters a copy, and RewardSaveMapper
 * then reconciles reward history with the saved check-in and free-spin dates. SavedPlayer loads
 * through LocalSaveService and rebuilds its runtime services from the data. It queues a full
 * snapshot whenever the economy or profile changes or a victory settles. It writes each snapshot
 * at once, and after a failure retries on a background task that PollSaveRecovery drives with a
 * monotonic clock. pendingSnapshot, recoveryWrite and recoverySnapshot are the shared state that
 * decides which snapshot is written and when a save counts as finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using DevilLink2.Gameplay;

namespace DevilLink2.Persistence
{
    public static class RewardSaveMapper
    {
        /// <summary>
        /// A null date stays null; otherwise only the date part is written in a fixed invariant
        /// format, and any time of day is dropped.
        /// </summary>
        public static string DateText(DateTime? date) => date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        /// <summary>
        /// Null, empty or malformed text gives null rather than throwing. The parsed value is read
        /// as UTC and trimmed to midnight, so it compares directly with the UTC dates taken from
        /// record timestamps.
        /// </summary>
        public static DateTime? DateValue(string text) => DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal|DateTimeStyles.AdjustToUniversal, out var date) ? (DateTime?)date.Date : null;
        /// <summary>
        /// Kind is cast from int without a range check. Normalize treats an ArgumentException
        /// raised here as an invalid record and drops it.
        /// </summary>
        public static RewardOperationRecord RestoreRecord(RewardOperationData data) => new RewardOperationRecord(data.Id, (RewardOperationKind)data.Kind, data.Number, data.TimestampUtc, data.UsedTicket, data.RemainingTicketsAfter);
        public static RewardOperationData CaptureRecord(RewardOperationRecord record) => new RewardOperationData{Id=record.Id,Kind=(int)record.Kind,Number=record.Number,TimestampUtc=record.TimestampUtc,UsedTicket=record.UsedTicket,RemainingTicketsAfter=record.RemainingTicketsAfter};
        /// <summary>
        /// Rebuilds the reward history in place and lets the newest check-in and free-spin records
        /// win over saved dates that are missing or older.
        /// </summary>
        internal static void Normalize(SaveData data)
        {
            var records=new List<RewardOperationRecord>(); var ids=new HashSet<Guid>();
            foreach(var source in data.RewardOperations)
            {
                if(source==null)continue;
                // When an Id repeats, the first occurrence is kept and later ones are dropped.
                // Records that fail to restore are skipped without an error.
                try{var record=RestoreRecord(source);if(ids.Add(record.Id))records.Add(record);}
                catch(ArgumentException){}
            }
            // Round-trips the accepted records, so the stored list holds only valid, unique
            // entries.
            data.RewardOperations=records.Select(CaptureRecord).ToList();
            // OrderByDescending is stable, so when two check-ins share a timestamp, the one
            // earlier in the list is chosen.
            var latestCheckIn=records.Where(r=>r.Kind==RewardOperationKind.DailyCheckIn).OrderByDescending(r=>r.TimestampUtc).FirstOrDefault();
            // Only wheel spins that did not use a ticket count as the free spin.
            var latestFreeSpin=records.Where(r=>r.Kind==RewardOperationKind.WheelSpin&&!r.UsedTicket).OrderByDescending(r=>r.TimestampUtc).FirstOrDefault();
            var checkInDate=DateValue(data.LastCheckInDateUtc); var freeSpinDate=DateValue(data.LastFreeSpinDateUtc);
            if(data.NextCheckInDay<1||data.NextCheckInDay>RewardCatalog.CheckInDays)data.NextCheckInDay=1;
            // On the same day the record still wins because of >=, so its Number always sets the
            // next day. For N check-in days, Number N wraps to day 1 and Number 3 gives day 4.
            if(latestCheckIn!=null&&(!checkInDate.HasValue||latestCheckIn.TimestampUtc.UtcDateTime.Date>=checkInDate.Value)){checkInDate=latestCheckIn.TimestampUtc.UtcDateTime.Date;data.NextCheckInDay=latestCheckIn.Number%RewardCatalog.CheckInDays+1;}
            // The comparison is strict here, because an equal day would leave the date unchanged
            // anyway.
            if(latestFreeSpin!=null&&(!freeSpinDate.HasValue||latestFreeSpin.TimestampUtc.UtcDateTime.Date>freeSpinDate.Value))freeSpinDate=latestFreeSpin.TimestampUtc.UtcDateTime.Date;
            data.LastCheckInDateUtc=DateText(checkInDate);data.LastFreeSpinDateUtc=DateText(freeSpinDate);
            // Every reward record Id is marked processed. The merged list is made distinct and
            // sorted, so saving the same state twice gives the same order.
            data.ProcessedTransactionIds=data.ProcessedTransactionIds.Concat(records.Select(r=>r.Id)).Distinct().OrderBy(id=>id).ToList();
        }
    }

    /// <summary>
    /// The serialized shape of a player. The initializers are the fresh-player values, and the
    /// validator reuses several of them as fallbacks.
    /// </summary>
    public sealed class SaveData
    {
        /// <summary>
        /// The validator rejects any other version, so older data must pass through
        /// SaveDataMigration first.
        /// </summary>
        public const int CurrentVersion=4;
        public int SchemaVersion{get;set;}=CurrentVersion;
        public string Nickname{get;set;}="LuckyPlayer";
        public string Avatar{get;set;}="gem";
        public long Coins{get;set;}=2000;
        public long SpinTickets{get;set;}
        public int ClassicProgress{get;set;}
        public int TimeAttackProgress{get;set;}
        public int ZenProgress{get;set;}
        public int HintCount{get;set;}=1;
        public int ShuffleCount{get;set;}=1;
        public int TimeCount{get;set;}
        public List<CoinTransactionData> CoinLedger{get;set;}=new List<CoinTransactionData>();
        public List<Guid> ProcessedTransactionIds{get;set;}=new List<Guid>();
        public int NextCheckInDay{get;set;}=1;
        /// <summary>
        /// Holds the yyyy-MM-dd text written by RewardSaveMapper.DateText, or null when no check-in
        /// is recorded.
        /// </summary>
        public string LastCheckInDateUtc{get;set;}
        public string LastFreeSpinDateUtc{get;set;}
        public List<RewardOperationData> RewardOperations{get;set;}=new List<RewardOperationData>();
        /// <summary>
        /// MemberwiseClone shares the strings, which is harmless because they are immutable. Each
        /// list is replaced, a null list becomes an empty one, and ledger and reward entries are
        /// copied one by one, with null elements kept as null.
        /// </summary>
        public SaveData Copy()
        {
            var copy=(SaveData)MemberwiseClone();
            copy.CoinLedger=CoinLedger==null?new List<CoinTransactionData>():CoinLedger.ConvertAll(t=>t?.Copy());
            copy.ProcessedTransactionIds=ProcessedTransactionIds==null?new List<Guid>():new List<Guid>(ProcessedTransactionIds);
            copy.RewardOperations=RewardOperations==null?new List<RewardOperationData>():RewardOperations.ConvertAll(t=>t?.Copy());
            return copy;
        }
    }
    public sealed class RewardOperationData
    {
        public Guid Id{get;set;}
        /// <summary>
        /// Holds the integer value of a RewardOperationKind. RewardSaveMapper casts it both ways.
        /// </summary>
        public int Kind{get;set;}
        public int Number{get;set;}
        public DateTimeOffset TimestampUtc{get;set;}
        public bool UsedTicket{get;set;}
        public long RemainingTicketsAfter{get;set;}
        public RewardOperationData Copy()=>(RewardOperationData)MemberwiseClone();
    }
    public sealed class CoinTransactionData
    {
        public Guid Id{get;set;}
        public long Delta{get;set;}
        /// <summary>
        /// Holds the integer value of a CoinCategory. The validator drops values that are not
        /// defined in the enum.
        /// </summary>
        public int Category{get;set;}
        public DateTimeOffset TimestampUtc{get;set;}
        public string Description{get;set;}
        public CoinTransactionData Copy()=>(CoinTransactionData)MemberwiseClone();
    }
    public sealed class UnsupportedSaveVersionException:Exception { public UnsupportedSaveVersionException(string version):base("Unsupported save schema: "+version+". Files were not overwritten."){} }
    public sealed class SaveFormatException:Exception { public SaveFormatException(string message,Exception inner=null):base(message,inner){} }
    public sealed class DecodedSave
    {
        public SaveData Data { get; }
        public bool NeedsRewrite { get; }
        public DecodedSave(SaveData data,bool needsRewrite){ Data=data; NeedsRewrite=needsRewrite; }
    }
    /// <summary>
    /// The memory-only player builds this with SaveLoadSource.Defaults and no rewrite.
    /// </summary>
    public sealed class SaveLoadResult
    {
        public SaveData Data { get; }
        public SaveLoadSource Source { get; }
        public bool WasRewritten { get; }
        public SaveLoadResult(SaveData data,SaveLoadSource source,bool rewritten) { Data=data;Source=source;WasRewritten=rewritten; }
    }
    public static class SaveDataValidator
    {
        /// <summary>
        /// Works on a deep copy, so neither the input nor its ledger entries are changed. It throws
        /// on null input or on any version other than CurrentVersion.
        /// </summary>
        public static SaveData Normalize(SaveData input)
        {
            if(input==null)throw new ArgumentNullException("input");
            if(input.SchemaVersion!=SaveData.CurrentVersion)throw new UnsupportedSaveVersionException(input.SchemaVersion.ToString());
            var data=input.Copy();
            if(PlayerProfile.NicknameError(data.Nickname)!=null)data.Nickname="LuckyPlayer";
            if(!PlayerProfile.IsAvatar(data.Avatar))data.Avatar="gem";
            // Negative coins are reset to the starting 2000, not to zero.
            if(data.Coins<0)data.Coins=2000;
            if(data.SpinTickets<0)data.SpinTickets=0;
            data.ClassicProgress=Clamp(data.ClassicProgress); data.TimeAttackProgress=Clamp(data.TimeAttackProgress);data.ZenProgress=Clamp(data.ZenProgress);
            data.HintCount=Math.Max(0,data.HintCount);data.ShuffleCount=Math.Max(0,data.ShuffleCount);data.TimeCount=Math.Max(0,data.TimeCount);
            var ids=new HashSet<Guid>();
            // ShopPurchase must be negative and every other category positive. long.MinValue is
            // excluded because it has no positive counterpart. After sorting newest first, only
            // the newest entry for each Id survives.
            var entries=data.CoinLedger.Where(t=>t!=null&&t.Id!=Guid.Empty&&t.Delta!=0&&t.Delta!=long.MinValue&&Enum.IsDefined(typeof(CoinCategory),t.Category)&&t.TimestampUtc!=DateTimeOffset.MinValue&&(t.Category==(int)CoinCategory.ShopPurchase?t.Delta<0:t.Delta>0)).OrderByDescending(t=>t.TimestampUtc).Where(t=>ids.Add(t.Id)).ToList();
            // Only the 200 newest valid entries are kept in the ledger.
            data.CoinLedger=entries.Take(200).ToList();
            // These edits touch only the copies made by SaveData.Copy.
            foreach(var t in data.CoinLedger){t.TimestampUtc=t.TimestampUtc.ToUniversalTime();t.Description=t.Description??string.Empty;}
            // Ids of every valid entry are kept, including those cut by the 200 cap, so trimmed
            // transactions stay marked as processed. Any Guid.Empty already in the list is
            // removed.
            data.ProcessedTransactionIds=data.ProcessedTransactionIds.Concat(entries.Select(t=>t.Id)).Where(id=>id!=Guid.Empty).Distinct().OrderBy(id=>id).ToList();
            // Runs on the same copy, whose lists Copy has already made non-null.
            RewardSaveMapper.Normalize(data);
            return data;
        }
        /// <summary>
        /// Limits progress to the range 0 to 20, so 25 becomes 20 and -3 becomes 0.
        /// </summary>
        private static int Clamp(int value)=>Math.Max(0,Math.Min(20,value));
    }

    public static class SaveDataMigration
    {
        /// <summary>
        /// Each case moves the version up by one and resets the fields whose older values are
        /// discarded. A version above current skips the loop, and the final Normalize rejects it.
        /// </summary>
        public static SaveData Upgrade(SaveData input)
        {
            var data=input.Copy();
            while(data.SchemaVersion<SaveData.CurrentVersion)
            {
                switch(data.SchemaVersion)
                {
                    case 0:
                        data.SchemaVersion=1;
                        break;
                    // Items and the coin ledger are reset to fresh values instead of being carried
                    // over from version 1.
                    case 1:
                        data.HintCount=1;
                        data.ShuffleCount=1;
                        data.TimeCount=0;
                        data.CoinLedger.Clear();
                        data.ProcessedTransactionIds.Clear();
                        data.SchemaVersion=2;
                        break;
                    // Version 2 data carries no reward state, so check-in and spin history start
                    // empty.
                    case 2:
                        data.NextCheckInDay=1;
                        data.LastCheckInDateUtc=null;
                        data.LastFreeSpinDateUtc=null;
                        data.RewardOperations.Clear();
                        data.SchemaVersion=3;
                        break;
                    case 3:
                        data.Nickname="LuckyPlayer";
                        data.Avatar="gem";
                        data.SchemaVersion=SaveData.CurrentVersion;
                        break;
                    default:
                        // Only negative versions reach this branch, because values from 0 to 3 are
                        // all handled above.
                        throw new UnsupportedSaveVersionException(data.SchemaVersion.ToString());
                }
            }
            // Normalize copies again and enforces the ranges that the migrated fields must meet.
            return SaveDataValidator.Normalize(data);
        }
    }

    /// <summary>
    /// Owns the live player services and keeps storage in step with them. Each change queues a
    /// complete snapshot, and only the newest queued one is ever written.
    /// </summary>
    public sealed class SavedPlayer:IDisposable
    {
        private readonly LocalSaveService saves;
        private readonly IUtcClock utcClock;
        private readonly Random wheelRandom;
        /// <summary>
        /// Kept so ReleaseFlow can remove exactly the delegate that CreateFlow added.
        /// </summary>
        private Action<GameResult> settlementHandler;
        /// <summary>
        /// Newest unsaved full state. Null means nothing is waiting to be written.
        /// </summary>
        private SaveData pendingSnapshot;
        private bool disposed;
        public bool IsMemoryOnly { get; }
        public PlayerSaveStatus SaveStatus { get; private set; } = PlayerSaveStatus.Saved;
        public event Action<PlayerSaveStatus> SaveStatusChanged;
        /// <summary>
        /// Raises SaveStatusChanged only when the value actually changes.
        /// </summary>
        private void SetStatus(PlayerSaveStatus value)
        {
            if(SaveStatus==value)return;
            SaveStatus=value; SaveStatusChanged?.Invoke(value);
        }
        /// <summary>
        /// Replaces any older pending snapshot, which is fine because each snapshot holds the full
        /// state. The save is then tried right away, but RetryPendingSave returns without writing
        /// while a background write is still running.
        /// </summary>
        private void QueueSnapshot()
        {
            pendingSnapshot=CaptureSnapshot();
            // A profile or settlement change is a new content attempt.  Retrying with
            // a deadline inherited from an older failure would look randomly stalled.
            automaticAttempts=0;
            RetryPendingSave();
        }
        public static SavedPlayer CreateMemoryOnly() => new SavedPlayer();
        /// <summary>
        /// Session ids of victories already saved, so a repeated settlement event queues nothing.
        /// </summary>
        private readonly HashSet<Guid> handledVictories = new HashSet<Guid>();
        private readonly IMonotonicClock recoveryClock=new StopwatchClock();
        /// <summary>
        /// Has no LocalSaveService. RetryPendingSave discards snapshots instead of writing them.
        /// </summary>
        private SavedPlayer()
        {
            IsMemoryOnly=true;
            utcClock=new SystemUtcClock();
            wheelRandom=new Random();
            LoadResult=new SaveLoadResult(new SaveData(),SaveLoadSource.Defaults,false);
            SaveStatus=PlayerSaveStatus.MemoryOnly;
            Restore(LoadResult.Data);
        }
        public PlayerProfile Profile { get; private set; }
        public event Action ProfileChanged;
        /// <summary>
        /// Returns null on success or a message for the player. Nothing changes unless both the
        /// nickname and the avatar are valid.
        /// </summary>
        public string UpdateProfile(string nickname,string avatar)
        {
            if(disposed)throw new ObjectDisposedException(nameof(SavedPlayer));
            string error=PlayerProfile.NicknameError(nickname);
            if(error!=null)return error;
            if(!PlayerProfile.IsAvatar(avatar))return "Select a valid avatar.";
            if(Profile.Nickname==nickname&&Profile.Avatar==avatar)
            {
                // Make an identical request idempotent even after a prior write failure.
                if(HasPendingSave)RetryPendingSave();
                return null;
            }
            Profile=new PlayerProfile(nickname,avatar);
            QueueSnapshot();
            // Raised after queuing, so listeners already see the new Profile.
            ProfileChanged?.Invoke();
            return null;
        }
        public PlayerEconomy Economy { get; private set; }
        public DailyCheckInService CheckIn { get; private set; }
        public LuckyWheelService Wheel { get; private set; }
        public ShopService Shop { get; private set; }
        public ModeProgress Progress { get; private set; }
        public GameFlowController ActiveFlow { get; private set; }
        public SaveLoadResult LoadResult { get; }
        public Exception LastSaveError { get; private set; }
        // A save failure must not roll back an already-earned result; it remains queued for the next save attempt.
        public bool HasPendingSave => pendingSnapshot!=null;
        public event Action<Exception> SaveFailed;
        public SavedPlayer(LocalSaveService saves,IUtcClock utcClock=null,Random wheelRandom=null,IMonotonicClock recoveryClock=null)
        {
            // The memory-only constructor intentionally bypasses this disk-backed one.
            this.saves=saves??throw new ArgumentNullException(nameof(saves)); this.utcClock=utcClock??new SystemUtcClock();this.wheelRandom=wheelRandom??new Random();
            this.recoveryClock=recoveryClock??new StopwatchClock();
            // Load errors reach the caller, and no services exist until Restore runs.
            LoadResult=saves.Load(); Restore(LoadResult.Data);
        }
        /// <summary>
        /// Rebuilds every service from data. It does not queue a snapshot or raise ProfileChanged.
        /// </summary>
        private void Restore(SaveData data)
        {
            Profile=new PlayerProfile(data.Nickname,data.Avatar);
            // Unsubscribes the old economy first, so a replaced instance can no longer trigger
            // saves.
            if(Economy!=null)Economy.PersistentStateChanged-=OnPlayerChanged;
            Economy=new PlayerEconomy(data.Coins,data.SpinTickets,utcClock,new ItemInventory(data.HintCount,data.ShuffleCount,data.TimeCount),data.CoinLedger.Select(t=>new CoinTransaction(t.Id,t.Delta,(CoinCategory)t.Category,t.TimestampUtc,t.Description)),data.ProcessedTransactionIds,new RewardState(data.NextCheckInDay,RewardSaveMapper.DateValue(data.LastCheckInDateUtc),RewardSaveMapper.DateValue(data.LastFreeSpinDateUtc),data.RewardOperations.Select(RewardSaveMapper.RestoreRecord)));
            Economy.PersistentStateChanged+=OnPlayerChanged;
            // The new services are bound to the new economy, so earlier service references stop
            // reflecting the player.
            Shop=new ShopService(Economy); CheckIn=new DailyCheckInService(Economy); Wheel=new LuckyWheelService(Economy,wheelRandom); Progress=new ModeProgress();
            // Progress is replayed through RecordClear, and only positive values are recorded.
            if(data.ClassicProgress>0)Progress.RecordClear(GameMode.Classic,data.ClassicProgress);
            if(data.TimeAttackProgress>0)Progress.RecordClear(GameMode.TimeAttack,data.TimeAttackProgress);
            if(data.ZenProgress>0)Progress.RecordClear(GameMode.Zen,data.ZenProgress);
        }

        /// <summary>
        /// The new flow is built before the old one is released, so if construction throws, the
        /// current flow stays active.
        /// </summary>
        public GameFlowController CreateFlow(GameMode mode,IMonotonicClock clock,int seed=2026)
        {
            if(disposed)throw new ObjectDisposedException(nameof(SavedPlayer));
            var flow=new GameFlowController(mode,Progress,Economy,clock,seed);
            ReleaseFlow();
            // The lambda captures this flow, so OnSettled can ignore events from a flow that has
            // been replaced.
            ActiveFlow=flow;settlementHandler=result=>OnSettled(flow,result);flow.Settled+=settlementHandler;return flow;
        }
        /// <summary>
        /// Builds a fresh SaveData at CurrentVersion from the live services. It is not normalized
        /// here.
        /// </summary>
        public SaveData CaptureSnapshot()
        {
            return new SaveData{Nickname=Profile.Nickname,Avatar=Profile.Avatar,Coins=Economy.Coins,SpinTickets=Economy.SpinTickets,ClassicProgress=Progress.GetHighestCleared(GameMode.Classic),TimeAttackProgress=Progress.GetHighestCleared(GameMode.TimeAttack),ZenProgress=Progress.GetHighestCleared(GameMode.Zen),HintCount=Economy.Inventory.GetCount(ItemType.Hint),ShuffleCount=Economy.Inventory.GetCount(ItemType.Shuffle),TimeCount=Economy.Inventory.GetCount(ItemType.Time),CoinLedger=Economy.Ledger.Entries.Select(t=>new CoinTransactionData{Id=t.Id,Delta=t.Delta,Category=(int)t.Category,TimestampUtc=t.TimestampUtc,Description=t.Description}).ToList(),ProcessedTransactionIds=Economy.ProcessedTransactionIds.ToList(),NextCheckInDay=Economy.Rewards.NextCheckInDay,LastCheckInDateUtc=RewardSaveMapper.DateText(Economy.Rewards.LastCheckInDateUtc),LastFreeSpinDateUtc=RewardSaveMapper.DateText(Economy.Rewards.LastFreeSpinDateUtc),RewardOperations=Economy.Rewards.Operations.Select(RewardSaveMapper.CaptureRecord).ToList()};
        }
        private void OnSettled(GameFlowController source,GameResult result)
        {
            // Only the still-current flow and one session id may commit rewards, even if duplicate events arrive.
            if(!(!disposed&&source==ActiveFlow&&result.Outcome==GameOutcome.Victory&&result.IsSettled&&result.SessionId==source.Runtime.Session.Id)||!handledVictories.Add(result.SessionId))return;
            QueueSnapshot();
        }
        private void OnPlayerChanged(PlayerChangeKind kind)
        {
            if(disposed)return;
            QueueSnapshot();
        }
        /// <summary>
        /// Seconds to wait before each background retry, indexed by automaticAttempts. The last
        /// value repeats after that.
        /// </summary>
        private static readonly double[] RetryDelays={2, 5, 15};
        private SaveData recoverySnapshot;
        private System.Threading.Tasks.Task<Exception> recoveryWrite;
        private double retryAt;
        private int automaticAttempts;
        /// <summary>
        /// In the synchronous path only these exceptions count as save failures, and any other
        /// exception reaches the caller. The background path catches every exception.
        /// </summary>
        private static bool IsStorageFailure(Exception error)=>error is IOException||error is UnauthorizedAccessException||error is UnsupportedSaveVersionException||error is SaveFormatException||error is System.Security.SecurityException;
        /// <summary>
        /// Returns true when nothing is pending or the write succeeded. Returns false while a
        /// background write is running or when the write fails.
        /// </summary>
        public bool RetryPendingSave()
        {
            if(disposed)throw new ObjectDisposedException(nameof(SavedPlayer));
            if(IsMemoryOnly){pendingSnapshot=null;return true;}
            // A completed background result is applied first, so its Saved or Failed runs before a
            // new attempt.
            if(recoveryWrite!=null){ if(!recoveryWrite.IsCompleted)return false; FinishRecovery(); }
            if(pendingSnapshot==null)return true;
            var snapshot=pendingSnapshot;
            // A direct attempt leaves automaticAttempts unchanged.
            try{ saves.Save(snapshot); Saved(snapshot); return true; }
            catch(Exception error) when(IsStorageFailure(error)){ Failed(error); return false; }
        }
        /// <summary>
        /// Resets the retry state. The status stays WaitingRetry when a newer snapshot is still
        /// queued.
        /// </summary>
        private void Saved(SaveData snapshot)
        {
            // A queued newer snapshot must survive an older one reporting success.
            if(ReferenceEquals(pendingSnapshot,snapshot))pendingSnapshot=null;LastSaveError=null;automaticAttempts=0;retryAt=recoveryClock.Seconds;SetStatus(pendingSnapshot==null?PlayerSaveStatus.Saved:PlayerSaveStatus.WaitingRetry);
        }
        /// <summary>
        /// Trace from a failed direct save: the first retry waits 2s and background failures then
        /// wait 5s and 15s. When automaticAttempts reaches 3, the status becomes Failed and polling
        /// stops. An unsupported version stops at once.
        /// </summary>
        private void Failed(Exception error)
        {
            LastSaveError=error;
            bool stop=error is UnsupportedSaveVersionException||automaticAttempts>=RetryDelays.Length;
            retryAt=recoveryClock.Seconds+RetryDelays[Math.Min(automaticAttempts,RetryDelays.Length-1)];
            SetStatus(stop?PlayerSaveStatus.Failed:PlayerSaveStatus.WaitingRetry); SaveFailed?.Invoke(error);
        }
        /// <summary>
        /// Never blocks. It either collects a finished write, or starts one when the status is
        /// WaitingRetry and the delay has passed.
        /// </summary>
        public void PollSaveRecovery()
        {
            if(disposed||IsMemoryOnly)return;
            if(recoveryWrite!=null&&recoveryWrite.IsCompleted)FinishRecovery();
            else if(recoveryWrite==null&&pendingSnapshot!=null&&SaveStatus==PlayerSaveStatus.WaitingRetry&&recoveryClock.Seconds>=retryAt)BeginRecoveryWrite();
        }
        /// <summary>
        /// Resetting automaticAttempts gives a Failed save three more automatic attempts. This is
        /// refused for an unsupported version, which a retry cannot fix.
        /// </summary>
        public void RequestSaveRecovery()
        {
            if(disposed||IsMemoryOnly)return;
            if(recoveryWrite!=null){ if(recoveryWrite.IsCompleted)FinishRecovery();else return; }
            if(pendingSnapshot==null||LastSaveError is UnsupportedSaveVersionException)return;
            // Player action may retry by itself, but not while an old write is hung.
            automaticAttempts=0;BeginRecoveryWrite();
        }
        /// <summary>
        /// Keeps the exact snapshot instance so Saved can tell whether a newer one arrived while
        /// the write was running.
        /// </summary>
        private void BeginRecoveryWrite()
        {
            recoverySnapshot=pendingSnapshot; var snapshot=recoverySnapshot;automaticAttempts++;SetStatus(PlayerSaveStatus.WaitingRetry);
            // Returns the exception instead of throwing, so any exception type reaches Failed
            // through FinishRecovery.
            recoveryWrite=System.Threading.Tasks.Task.Run<Exception>(()=>{try{saves.Save(snapshot);return null;}catch(Exception error){return error;}});
        }
        /// <summary>
        /// Clears both fields before Saved or Failed run, so those handlers can start a new write.
        /// GetResult does not block because callers only get here once the task has completed.
        /// </summary>
        private void FinishRecovery()
        {
            var error=recoveryWrite.GetAwaiter().GetResult();var snapshot=recoverySnapshot;recoveryWrite=null;recoverySnapshot=null;
            if(error==null)Saved(snapshot);else Failed(error);
        }
        // A still-queued snapshot is written on the caller's thread, after waiting
        // for any background write to finish.
        public bool FlushPendingSave()
        {
            if(IsMemoryOnly)return true;
            // After disposal no write is tried, and the result only reports whether anything was
            // left unsaved.
            if(disposed)return pendingSnapshot==null;
            if(recoveryWrite!=null)
            {
                // Blocks the caller until the background write finishes.
                recoveryWrite.GetAwaiter().GetResult();FinishRecovery();
            }
            return RetryPendingSave();
        }
        public void ResetSaveData()
        {
            if(disposed)throw new ObjectDisposedException(nameof(SavedPlayer));
            // Waits for any background write first, so it finishes before storage is reset.
            if(recoveryWrite!=null){recoveryWrite.GetAwaiter().GetResult();FinishRecovery();}
            var reset=IsMemoryOnly?new SaveData():saves.ResetSaveData();
            // Clears queued state and the victory history after Restore, then raises
            // ProfileChanged because Restore does not.
            ReleaseFlow();Restore(reset);handledVictories.Clear();pendingSnapshot=null;LastSaveError=null;automaticAttempts=0;SetStatus(IsMemoryOnly?PlayerSaveStatus.MemoryOnly:PlayerSaveStatus.Saved);ProfileChanged?.Invoke();
        }
        private void ReleaseFlow()
        {
            // Unsubscribes before disposing, so the released flow cannot call OnSettled.
            if(ActiveFlow==null)return; ActiveFlow.Settled-=settlementHandler; ActiveFlow.Dispose(); ActiveFlow=null; settlementHandler=null;
        }
        public void Dispose()
        {
            if(disposed)return;
            try
            {
                // Flushes while the player is not yet marked disposed, because FlushPendingSave
                // skips writing after disposal.
                if(!FlushPendingSave())SetStatus(PlayerSaveStatus.Failed);
            }
            finally
            {
                // The finally block ensures the flow and economy handlers are removed even if the
                // flush throws an exception that is not a storage failure.
                ReleaseFlow();Economy.PersistentStateChanged-=OnPlayerChanged;disposed=true;
            }
        }
    }
}
