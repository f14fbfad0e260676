/*
 * Builds a GameFlowController around a BoardView and hands it to a BoardInteractionController on
 * the same GameObject. On Start, unless automatic start was turned off first, it loads or creates
 * a save under the persistent data path and starts a Classic flow. Progress and economy come
 * either from a SavedPlayer or from in-memory ModeProgress plus a PlayerEconomy kept by this
 * component. Each new flow disposes the previous one. The saved player is disposed here only when
 * this component created it from a directory, and SaveFailed is subscribed on whichever player is
 * current.
 */
using System;
using System.IO;
using DevilLink2.Gameplay;
using DevilLink2.Persistence;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.Presentation
{
    /// <summary>Composes a demo game flow around a BoardView, backed by a local save or by in-memory progress.</summary>
    [DisallowMultipleComponent]
    public sealed class BoardDemoBootstrap : MonoBehaviour
    {
        [SerializeField] private int randomSeed = 2026;
        [SerializeField] private BoardView boardView;
        private ModeProgress progress;
        private PlayerEconomy memoryEconomy;
        private SavedPlayer savedPlayer;
        private bool ownsSavedPlayer;
        /// <summary>
        /// Must be switched off before Unity calls Start, for example right after AddComponent, or
        /// the save is loaded and a flow started on its own.
        /// </summary>
        private bool automaticStart = true;

        /// <summary>
        /// Null when no player is loaded and the in-memory Initialize has not run yet, because
        /// InitializePersistent clears memoryEconomy.
        /// </summary>
        public PlayerEconomy Economy => savedPlayer == null ? memoryEconomy : savedPlayer.Economy;
        public SavedPlayer SavedPlayer => savedPlayer;
        public GameFlowController Flow { get; private set; }
        public GameSession Session => Flow?.Runtime.Session;

        public void Configure(BoardView view) { boardView = view; }
        public void ConfigureAutomaticStart(bool enabled) { automaticStart = enabled; }

        private void Start()
        {
            if (!automaticStart) return;
            // Only the four listed exception types are logged and swallowed; any other exception
            // propagates out of Start.
            try { InitializePersistent(GameMode.Classic, Path.Combine(Application.persistentDataPath, "DevilLink2")); }
            catch (Exception error) when (error is IOException || error is UnauthorizedAccessException || error is UnsupportedSaveVersionException || error is SaveFormatException)
            {
                Debug.LogError("DevilLink2 save load failed; no session created: " + error.Message, this);
            }
        }
        /// <summary>
        /// The flow is disposed before the player it draws on, and the handler is removed whether
        /// or not the player is owned.
        /// </summary>
        private void OnDestroy() { Flow?.Dispose(); if (savedPlayer != null) savedPlayer.SaveFailed -= OnSaveFailed; if (ownsSavedPlayer) savedPlayer?.Dispose(); }
        /// <summary>
        /// Keeps the loaded player if there is one; otherwise reuses the last in-memory progress,
        /// or starts empty on the first call.
        /// </summary>
        public void Initialize() { if (savedPlayer != null) { InitializePersistent(GameMode.Classic, savedPlayer); } else Initialize(GameMode.Classic, progress ?? new ModeProgress()); }
        public void Initialize(GameMode mode, ModeProgress progress)
        {
            if (savedPlayer != null)
            {
                // While a player is loaded, only its own Progress instance is accepted, so
                // in-memory progress cannot replace saved progress; the mode argument is still
                // honoured.
                if (!ReferenceEquals(savedPlayer.Progress, progress)) throw new InvalidOperationException("Use the loaded player's progress.");
                InitializePersistent(mode, savedPlayer); return;
            }
            // Without a view this logs and returns, and the current flow keeps running.
            if (!CheckView()) return;
            if (progress == null) throw new ArgumentNullException("progress");
            Flow?.Dispose(); this.progress = progress;
            // Created once and reused across in-memory restarts, so its balance carries over from
            // one flow to the next.
            if (memoryEconomy == null) memoryEconomy = new PlayerEconomy(2000L, 0, null, null, null, null, null);
            StartFlow(new GameFlowController(mode, progress, memoryEconomy, new StopwatchClock(), randomSeed));
        }
        /// <summary>Loads or creates a local save in the given directory and starts a flow from it.</summary>
        public void InitializePersistent(GameMode mode, string saveDirectory)
        {
            if (!CheckView()) return;
            // The flag given to FileSaveStorage is true only in the Windows player or the Windows
            // editor.
            bool windowsStorage = Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor;
            SavedPlayer player = new SavedPlayer(new LocalSaveService(new FileSaveStorage(saveDirectory, windowsStorage)));
            // Ownership is set after the call because the overload resets it to false when it
            // adopts a new player. If that call throws, the new player is let go and disposed.
            try { InitializePersistent(mode, player); ownsSavedPlayer = true; }
            catch { if (ReferenceEquals(savedPlayer, player)) { player.SaveFailed -= OnSaveFailed; savedPlayer = null; } player.Dispose(); throw; }
        }
        /// <summary>Starts a flow from the given player; a different player replaces the current one without being owned.</summary>
        public void InitializePersistent(GameMode mode, SavedPlayer player)
        {
            if (!CheckView()) return;
            if (player == null) throw new ArgumentNullException("player");
            // The old flow is disposed before any player swap, so it never runs against a disposed
            // player.
            Flow?.Dispose();
            if (!ReferenceEquals(savedPlayer, player))
            {
                if (savedPlayer != null) savedPlayer.SaveFailed -= OnSaveFailed;
                // A player that came from a caller is never disposed here; only one built by the
                // directory overload is.
                if (ownsSavedPlayer) savedPlayer?.Dispose();
                savedPlayer = player; ownsSavedPlayer = false; savedPlayer.SaveFailed += OnSaveFailed;
            }
            progress = player.Progress;
            // Clearing this makes Economy resolve through the player until the in-memory path is
            // used again.
            memoryEconomy = null;
            StartFlow(player.CreateFlow(mode, new StopwatchClock(), randomSeed));
        }
        public void ResetSaveData()
        {
            if (savedPlayer == null) throw new InvalidOperationException("No persistent player loaded.");
            savedPlayer.ResetSaveData();
            // The cached progress is refreshed, but the running flow is not restarted by this
            // call.
            progress = savedPlayer.Progress;
        }

        private bool CheckView()
        {
            if (boardView) return true;
            Debug.LogError("DevilLink2 demo requires a BoardView.", this);
            return false;
        }
        private void StartFlow(GameFlowController flow)
        {
            // Ensure tile boundaries are final before the interaction overlay measures its path endpoints.
            Canvas.ForceUpdateCanvases();
            Flow = flow;
            // The controller is initialized before Flow.Start so its event handlers are attached
            // when the flow raises its first events.
            BoardInteractionController interaction = GetComponent<BoardInteractionController>();
            if (!interaction) interaction = gameObject.AddComponent<BoardInteractionController>();
            interaction.Initialize(boardView, Flow);
            Flow.Start();
        }
        private void OnSaveFailed(Exception error)
        {
            // Only logs; the flow keeps running after a failed save.
            Debug.LogError("DevilLink2 save failed; in-memory rewards retained for retry: " + error.Message, this);
        }
    }
}
