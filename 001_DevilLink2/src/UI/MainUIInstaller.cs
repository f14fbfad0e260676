/*
 * Starts the Main scene's interface. Startup hooks catch scene loads, InstallScene finds the
 * single BoardDemoBootstrap, and BeginStart runs PrepareStart as a coroutine on it. PrepareStart
 * shows a loading view for one frame; then TryStart loads the player, builds the UI through
 * UIBuilder and binds save recovery. On failure TryStart disposes the player and shows a recovery
 * overlay whose buttons call BeginStart again, with the normal save or a memory-only session. The
 * preparing table blocks overlapping starts per bootstrap and is cleared when a start ends or its
 * scene unloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DevilLink2.Gameplay;
using DevilLink2.Loading;
using DevilLink2.Persistence;
using DevilLink2.Presentation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>
    /// Builds the main UI when the Main scene loads and offers a recovery choice
    /// when the save or the interface cannot be initialized.
    /// </summary>
    public static class MainUIInstaller
    {
        public const string ValidationSessionKey = "DevilLink2.Task08A.PlayPending";
        private const string MainScenePath = "Assets/DevilLink2/Scenes/Main.unity";
        /// <summary>
        /// Maps bootstrap instance id to scene handle for each start in progress; BeginStart adds
        /// entries, while PrepareStart and OnSceneUnloaded remove them.
        /// </summary>
        private static readonly Dictionary<int, int> preparing = new();

        /// <summary>
        /// When set, supplies the player for normal starts in place of the file-backed save;
        /// memory-only starts ignore it.
        /// </summary>
        public static Func<SavedPlayer> PlayerLoaderOverride;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStartupHooks()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            AppRuntimesEvents.OnPlatformOpen -= OnPlatformOpen;
            preparing.Clear();
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        [HotPatch.HotPatchInitializer(-100)]
        [UnityEngine.Scripting.Preserve]
        private static void RegisterStartupHooks()
        {
            // Each event is removed before it is added, so repeated calls, including the one in
            // InstallMain, leave a single subscription.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            AppRuntimesEvents.OnPlatformOpen -= OnPlatformOpen;
            AppRuntimesEvents.OnPlatformOpen += OnPlatformOpen;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void InstallMain()
        {
            RegisterStartupHooks();
            for (int i = 0; i < SceneManager.sceneCount; i++)
                InstallScene(SceneManager.GetSceneAt(i));
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => InstallScene(scene);

        /// <summary>
        /// Handles only a valid, loaded scene at the Main path. Automatic start is turned off on
        /// every bootstrap, inactive ones included, and the start goes ahead only when exactly one
        /// is found.
        /// </summary>
        private static void InstallScene(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded || scene.path != MainScenePath)
                return;
            BoardDemoBootstrap target = null;
            int count = 0;
            GameObject[] roots = scene.GetRootGameObjects();
            for (int i = 0; i < roots.Length; i++)
                foreach (BoardDemoBootstrap bootstrap in roots[i].GetComponentsInChildren<BoardDemoBootstrap>(true))
                { bootstrap.ConfigureAutomaticStart(false); target = bootstrap; count++; }
            if (count != 1)
            { Debug.LogError("Main requires exactly one BoardDemoBootstrap; found " + count + "."); return; }
            target.ConfigureAutomaticStart(false);
            BeginStart(target, false);
        }

        /// <summary>
        /// Drops pending entries whose stored handle matches the unloaded scene; keys are collected
        /// first because the dictionary cannot change while it is being enumerated.
        /// </summary>
        private static void OnSceneUnloaded(Scene scene)
        {
            var stale = new List<int>();
            foreach (KeyValuePair<int, int> pair in preparing)
                if ((SceneHandle)pair.Value == scene.handle) stale.Add(pair.Key);
            foreach (int id in stale) preparing.Remove(id);
        }

        private static bool HasInitializedUI(BoardDemoBootstrap bootstrap)
        {
            UIManager manager = bootstrap.GetComponentInChildren<UIManager>(true);
            // Unity's bool conversion makes a missing or destroyed manager count as false.
            return manager && manager.IsInitialized;
        }

        private static bool HasRecoveryUI(BoardDemoBootstrap bootstrap)
        {
            Transform frame = bootstrap.transform.Find("SafeArea/PortraitFrame");
            Transform recovery = frame ? frame.Find("SaveRecovery") : null;
            // Recovery counts as showing only while its overlay is active, which is why the
            // recovery buttons deactivate it before restarting.
            return recovery && recovery.gameObject.activeSelf;
        }

        private static void OnPlatformOpen()
        {
            // Turns music and sound effects off when the platform opens, and does nothing if no
            // audio manager exists yet.
            Debug.Log("[Main] Platform Open - Mute Audio");
            AudioManager audio = AudioManager.Instance;
            if (audio == null) return;
            audio.SetMusicEnabled(false);
            audio.SetSfxEnabled(false);
        }

        private static void BeginStart(BoardDemoBootstrap bootstrap, bool memoryOnly)
        {
            // Skips inactive bootstraps, ones already started or showing recovery, and ones with a
            // start in progress. The key is added before the coroutine starts and removed if
            // StartCoroutine throws, so a later attempt is not blocked.
            if (!bootstrap || !bootstrap.isActiveAndEnabled) return;
            bootstrap.ConfigureAutomaticStart(false);
            if (HasInitializedUI(bootstrap) || HasRecoveryUI(bootstrap)) return;
            int key = bootstrap.GetInstanceID();
            if (preparing.ContainsKey(key)) return;
            preparing.Add(key, (int)bootstrap.gameObject.scene.handle);
            try { bootstrap.StartCoroutine(PrepareStart(bootstrap, memoryOnly, key)); }
            catch { preparing.Remove(key); throw; }
        }

        private static IEnumerator PrepareStart(BoardDemoBootstrap bootstrap, bool memoryOnly, int id)
        {
            GameLoadingView loading = null;
            bool success = false;
            try
            {
                loading = GameLoadingView.Create(bootstrap.transform);
                loading.InitializationStarted();
                loading.Indeterminate(memoryOnly ? "Preparing temporary session" : "Reading local save and initializing interface");
                // Allows the scene/UI hierarchy to initialize and the loading panel to render one
                // frame before any storage failure can show the recovery choice.
                yield return null;
                // The bootstrap may be destroyed during the waited frame; leaving here still runs
                // the finally block.
                if (!bootstrap) yield break;
                success = TryStart(bootstrap, memoryOnly);
            }
            finally
            {
                // The loading view closes on success and is dismissed for recovery otherwise,
                // including when the bootstrap vanished. The pending entry is removed in every
                // case, so another start can run.
                if (loading)
                {
                    if (success) loading.Close();
                    else loading.DismissForRecovery();
                }
                preparing.Remove(id);
            }
        }

        /// <summary>
        /// Returns true at once if the UI is already initialized. The player comes from a
        /// memory-only session, else the override, else a file save in a DevilLink2 folder under
        /// persistentDataPath, with a flag set for Windows players and the editor.
        /// </summary>
        private static bool TryStart(BoardDemoBootstrap bootstrap, bool memoryOnly)
        {
            if (HasInitializedUI(bootstrap)) return true;
            SavedPlayer player = null;
            try
            {
                bool windowsPlatform = Application.platform == RuntimePlatform.WindowsPlayer ||
                    Application.platform == RuntimePlatform.WindowsEditor;
                player = memoryOnly ? SavedPlayer.CreateMemoryOnly() :
                    PlayerLoaderOverride != null ? PlayerLoaderOverride() :
                    new SavedPlayer(new LocalSaveService(
                        new FileSaveStorage(System.IO.Path.Combine(Application.persistentDataPath, "DevilLink2"), windowsPlatform)));

                var frame = bootstrap.transform.Find("SafeArea/PortraitFrame") as RectTransform;
                var board = bootstrap.GetComponentInChildren<BoardView>(true);
                // A missing frame or board throws here and reaches the generic catch, which shows
                // the initialization-failed variant.
                if (!frame || !board)
                    throw new InvalidOperationException("Existing Main Canvas/board structure is incomplete.");
                var title = frame.Find("Title")?.GetComponent<Text>();
                AudioManager audio = AudioManager.Ensure(bootstrap.gameObject);
                audio.SetMusic(MusicTrack.Lobby);
                UIManager manager = UIBuilder.Build(frame, bootstrap, board, title);
                // The manager must be built and initialized with the player before settings bind
                // the audio and recovery binds the same player.
                manager.Initialize(player, bootstrap, true);
                manager.Settings.BindAudio(audio);

                SaveRecoveryController recovery = manager.GetComponent<SaveRecoveryController>();
                // Reuses an existing recovery controller so retries do not stack components.
                if (!recovery) recovery = manager.gameObject.AddComponent<SaveRecoveryController>();
                recovery.Bind(player, frame);
                return true;
            }
            catch (Exception ex) when (
                ex is System.IO.IOException || ex is UnauthorizedAccessException ||
                ex is UnsupportedSaveVersionException || ex is SaveFormatException ||
                ex is System.Security.SecurityException)
            {
                // Storage and save-format errors dispose the partly created player and offer
                // recovery, including the temporary session.
                player?.Dispose();
                ShowRecovery(bootstrap, ex);
                return false;
            }
            catch (Exception ex)
            {
                // Any other error is logged and offers only retry and exit.
                player?.Dispose();
                Debug.LogError("DevilLink2 UI startup failed: " + ex);
                ShowRecovery(bootstrap, ex, false);
                return false;
            }
        }

        /// <summary>
        /// Builds the overlay inside the portrait frame, or only logs when there is no frame.
        /// Heading and message depend on whether the failure came from storage and, if so, whether
        /// the save version is unsupported.
        /// </summary>
        private static void ShowRecovery(BoardDemoBootstrap bootstrap, Exception error, bool storageFailure = true)
        {
            var frame = bootstrap.transform.Find("SafeArea/PortraitFrame") as RectTransform;
            if (!frame) { Debug.LogError("Save recovery requires the existing PortraitFrame: " + error); return; }
            Debug.LogWarning("DevilLink2 save unavailable: " + error.Message);
            RectTransform overlay = UIBuilder.Rect("SaveRecovery", frame, 0, 0, ScreenLayout.Width, ScreenLayout.Height);
            var scrim = overlay.gameObject.AddComponent<Image>();
            scrim.color = new Color(0.04f, 0.015f, 0.07f, 0.96f);
            RoundedPanel card = UIBuilder.Fill("RecoveryCard", overlay, UIBuilder.Hex("291333"), UIBuilder.Hex("150D20"), 35, 280, 360, 360, 18);
            bool versionMismatch = error is UnsupportedSaveVersionException;
            UIBuilder.Label("Heading", card.transform, !storageFailure ? "INITIALIZATION FAILED" : versionMismatch ? "SAVE VERSION INCOMPATIBLE" : "SAVE UNAVAILABLE", 19, UIBuilder.Gold, 16, 18, 328, 50, TextAnchor.MiddleCenter);
            UIBuilder.Label("Message", card.transform,
                !storageFailure ? "The game could not finish initialization. Please retry or exit. No loading percentage is being simulated." :
                versionMismatch ? "This save needs a newer game version. Your original save and backup will not be overwritten. Retry, exit, or play temporarily without saving." :
                "Your save could not be accessed. Retry when storage is available, or play temporarily. Temporary progress will not be saved and your disk saves will not be changed.",
                14, UIBuilder.LightGold, 20, 76, 320, 120, TextAnchor.MiddleCenter);
            // Deactivating before Destroy matters: Destroy takes effect later in the frame, and
            // until then BeginStart would still see active recovery UI and refuse to start.
            AddRecoveryButton(card.transform, "RETRY", 208, () => { overlay.gameObject.SetActive(false); UnityEngine.Object.Destroy(overlay.gameObject); BeginStart(bootstrap, false); });
            // The temporary session is offered only for storage failures.
            if (storageFailure)
                AddRecoveryButton(card.transform, "PLAY WITHOUT SAVING", 254, () => { overlay.gameObject.SetActive(false); UnityEngine.Object.Destroy(overlay.gameObject); BeginStart(bootstrap, true); });
            AddRecoveryButton(card.transform, "EXIT", 300, Application.Quit);
            // Places the overlay after the frame's other children so it draws on top.
            overlay.SetAsLastSibling();
        }

        private static void AddRecoveryButton(Transform parent, string caption, float y, UnityAction action)
        {
            // Buttons stack on the card by y, with their visual transition off and label text in
            // light gold.
            Button button = UIBuilder.Button(caption, parent, caption, 36, y, 288, 40, UIBuilder.Hex("382044"), UIBuilder.Hex("21122F"), 14);
            button.transition = Selectable.Transition.None;
            button.GetComponentInChildren<Text>().color = UIBuilder.LightGold;
            button.onClick.AddListener(action);
        }
    }

    /// <summary>Owns one presentation-level session per mode selection attempt.</summary>
    public sealed class ModeSelectionController : IDisposable
    {
        private readonly BoardDemoBootstrap bootstrap;
        private readonly SavedPlayer player;
        /// <summary>
        /// The flow whose LobbyRequested event is currently subscribed, or null when there is none.
        /// </summary>
        private GameFlowController boundFlow;

        public event Action LobbyRequested;

        public ModeSelectionController(BoardDemoBootstrap bootstrap, SavedPlayer player)
        {
            this.bootstrap = bootstrap;
            this.player = player;
        }

        /// <summary>
        /// Unsubscribes from the previous flow first, so an older session can no longer raise
        /// LobbyRequested here. It then initializes the bootstrap for the mode and subscribes to
        /// its new Flow.
        /// </summary>
        public GameFlowController StartMode(GameMode mode)
        {
            Detach();
            bootstrap.InitializePersistent(mode, player);
            boundFlow = bootstrap.Flow;
            boundFlow.LobbyRequested += OnLobby;
            return boundFlow;
        }

        /// <summary>
        /// Does nothing before any mode has started.
        /// </summary>
        public void ReturnToLobby() => boundFlow?.ReturnToLobby();
        private void OnLobby() => LobbyRequested?.Invoke();

        private void Detach()
        {
            if (boundFlow != null) boundFlow.LobbyRequested -= OnLobby;
            boundFlow = null;
        }

        /// <summary>
        /// Dispose only unsubscribes; the bootstrap and player are not released here.
        /// </summary>
        public void Dispose() => Detach();
    }

    public sealed class PauseScreen : UIScreen
    {
        public Button ResumeButton { get; private set; }
        public Button RestartButton { get; private set; }
        public Button LobbyButton { get; private set; }

        /// <summary>
        /// Stores the buttons and starts hidden.
        /// </summary>
        public void Configure(Button resume, Button restart, Button lobby)
        {
            ResumeButton = resume; RestartButton = restart; LobbyButton = lobby;
            SetVisible(false);
        }

        public void Show()
        {
            // Moving to the last sibling draws the pause screen above the other children of its
            // parent.
            transform.SetAsLastSibling();
            SetVisible(true);
        }
    }
}
