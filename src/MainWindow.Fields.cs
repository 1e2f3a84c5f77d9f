/*
 * The window's shared state: the controls that the Build* methods store, the parallel tile arrays
 * and preset tables they index, the tuning selections, and the settings kept in one JSON file.
 * The selections start as the texts built in MainWindow.Dashboard.cs describe them: tuning on,
 * the first preset, the Gate noise mode and the -12dB ducking level.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace StreamTunePro
{
    public partial class MainWindow : Window
    {
        // Window frame and views
        private Grid rootGrid;
        private Grid contentGrid;
        private StackPanel mainDashboardLayout;
        private StackPanel onboardingLayout;
        private Border obsWaitingOverlay;
        private Border modalPurchaseOverlay;
        private Border modalHelpOverlay;
        private Border modalFeedbackOverlay;
        private System.Windows.Forms.NotifyIcon trayIcon;

        // Title bar badges
        private Border trialBadgeBdr;
        private TextBlock trialBadgeText;
        private Border updatePillBdr;
        private TextBlock updatePillText;

        // Dashboard controls
        private Border btnRawPill;
        private TextBlock txtRawPill;
        private Border btnActivePill;
        private TextBlock txtActivePill;
        private TextBlock selectedPresetHeader;
        private TextBlock selectedPresetDetail;
        /// <summary>
        /// Each deck array holds one slot per preset, so index i here matches index i in
        /// presetNames and the other preset tables; the Build* methods fill the slots.
        /// </summary>
        private readonly Border[] presetDeckBtns = new Border[5];
        private readonly TextBlock[] presetDeckIcons = new TextBlock[5];
        private readonly TextBlock[] presetDeckLabels = new TextBlock[5];
        private Border btnQuickCalib;
        private TextBlock txtQuickCalib;
        private TextBlock meterDbValText;
        private Rectangle liveMeterGradFill;
        private Border liveMeterThumb;
        /// <summary>
        /// The three noise segments are indexed by noiseDefenseMode, and the four duck segments by
        /// duckingLevel.
        /// </summary>
        private readonly Border[] noiseSegmentBtns = new Border[3];
        private readonly TextBlock[] noiseSegmentLabels = new TextBlock[3];
        private TextBlock noiseStatusText;
        private readonly Border[] duckSegmentBtns = new Border[4];
        private readonly TextBlock[] duckSegmentLabels = new TextBlock[4];
        private TextBlock duckStatusText;
        private TextBlock filterNoiseStat;
        private TextBlock filterEqStat;
        private TextBlock filterCompStat;
        private TextBlock filterGateStat;
        private TextBlock filterDuckStat;

        // Preset tables, in the order of ApplyPresetToObs's switch
        private readonly string[] presetNames = { "Deep Podcast", "Competitive FPS", "The Deep Focus", "The Deep Narrator", "The Clear Articulator" };
        /// <summary>
        /// These detail lines follow presetNames one for one. Adding a preset means adding an entry
        /// to all four tables and raising the deck array sizes from 5.
        /// </summary>
        private readonly string[] presetDetails =
        {
            "+5.5dB Chest Warmth • -3.0dB Mud Cut • Deep Fullness in the Yellow Sweet Spot",
            "+1.5dB Punch Body • +3.5dB Razor Clarity • +4.0dB Game Leveler (Punchy & Full)",
            "+2.0dB Natural Body • +2.0dB Breath Air • +2.5dB Transparent Soft Glue",
            "+4.5dB Deep Thunder • +3.5dB Hollywood Air • +5.5dB Heavy Broadcast Punch",
            "+0.5dB Clean Body • +4.0dB Consonants • +3.5dB Crisp Diction Leveler"
        };
        /// <summary>
        /// The deck symbols and short labels use the same order as presetNames, so index 0 is the
        /// Deep Podcast preset.
        /// </summary>
        private readonly string[] presetDeckSymbols = { "📻", "🎮", "☕", "🎬", "🎧" };
        private readonly string[] presetShortLabels = { "Radio", "Gaming", "Chill", "Cinema", "Comms" };

        // Onboarding wizard controls
        private Border wizardStep1Panel;
        private Border wizardStep2Panel;
        private Border wizardStep3Panel;
        private Border wizardStep4Panel;
        private Border wizardStep5Panel;
        private Border wizardObsStatusDot;
        private TextBlock wizardObsStatusTxt;
        private Border btnRecheckObs;
        private TextBlock txtRecheckObs;
        private TextBlock wizardMicNameTxt;
        private TextBlock wizardLiveVoiceTxt;
        private Rectangle wizardLiveVoiceFill;
        private TextBlock silenceStatusTxt;
        private ProgressBar silenceProgressBar;
        private TextBlock silenceTimerTxt;
        private Border btnStartSilence;
        private Border btnNextToVoice;
        private TextBlock voiceStatusTxt;
        private ProgressBar voiceProgressBar;
        private TextBlock voiceTimerTxt;
        private Border btnStartVoice;
        private Border btnFinishCalib;

        // Feedback form
        private TextBlock[] ratingStarBlocks;
        private TextBox feedbackCommentBox;
        private TextBox feedbackEmailBox;
        /// <summary>
        /// The star rating starts at the top of five stars.
        /// </summary>
        private int feedbackRating = 5;

        // Tuning and calibration state
        private bool isTunedActive = true;
        /// <summary>
        /// This indexes the five preset tables, so it must stay within 0 to 4.
        /// </summary>
        private int currentPresetIndex = 0;
        /// <summary>
        /// This is an index into the three noise segments, so its range is 0 to 2.
        /// </summary>
        private int noiseDefenseMode = 0;
        /// <summary>
        /// This is an index into the four ducking segments, not a decibel value.
        /// </summary>
        private int duckingLevel = 2;
        private bool isAutoDuckOn = true;
        /// <summary>
        /// This starts false, so the window treats OBS as not connected until something sets it.
        /// </summary>
        private bool isObsCurrentlyConnected;
        private bool isCalibratingSilence;
        private bool isCalibratingVoice;
        private DispatcherTimer silenceCalibTimer;
        private DispatcherTimer voiceCalibTimer;
        /// <summary>
        /// Both calibration readings start at -60 before any calibration stores a value.
        /// </summary>
        private float silenceFloorSeen = -60f;
        private float voiceMaxPeakSeen = -60f;

        // Saved settings
        private static readonly string ConfigPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StreamTune", "config.json");
        private bool hasCompletedOnboarding;
        private bool isLifetimeUnlocked;
        private string licenseKey = "";
        /// <summary>
        /// The trial start is kept in Unix seconds; 0 means no start was read from the file.
        /// </summary>
        private long trialStartTime;
        /// <summary>
        /// This default survives whenever the file has no serviceUrl key.
        /// </summary>
        private string serviceUrl = "http://localhost:5055";

        /// <summary>
        /// With no file this is the first start: the trial starts now and is saved at once, so a
        /// restart does not renew it. An unreadable file keeps the defaults, in which the trial
        /// start stays at 0 and so counts as used.
        /// </summary>
        private void LoadConfig()
        {
            if (!File.Exists(ConfigPath))
            {
                trialStartTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                SaveConfig();
                return;
            }
            try
            {
                // Reading stops at the first failure. A malformed file makes Parse throw; a file
                // holding only null makes the indexer below throw; a value of the wrong JSON type
                // makes its cast throw. The catch swallows each of these, and any field assigned
                // before the failure keeps the value read from the file.
                JsonNode config = JsonNode.Parse(File.ReadAllText(ConfigPath));
                // A missing key makes the indexer return null, and the nullable cast then falls
                // back to false.
                hasCompletedOnboarding = (bool?)config["hasCompletedOnboarding"] ?? false;
                isLifetimeUnlocked = (bool?)config["isLifetimeUnlocked"] ?? false;
                licenseKey = (string)config["licenseKey"] ?? "";
                // A file without trialStartTime sets the start to 0 rather than to now, so the
                // trial counts as used.
                trialStartTime = (long?)config["trialStartTime"] ?? 0;
                // Falling back to serviceUrl itself keeps the built-in default, unlike the other
                // keys, which fall back to fixed values.
                serviceUrl = (string)config["serviceUrl"] ?? serviceUrl;
            }
            catch { }
        }

        /// <summary>
        /// This rewrites the whole file from the five current fields. It has no try, so any I/O
        /// exception goes to the caller.
        /// </summary>
        private void SaveConfig()
        {
            // On first start the StreamTune folder may not exist yet. CreateDirectory makes it,
            // and does nothing when it already exists.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ConfigPath));
            JsonObject config = new JsonObject
            {
                ["hasCompletedOnboarding"] = hasCompletedOnboarding,
                ["isLifetimeUnlocked"] = isLifetimeUnlocked,
                ["licenseKey"] = licenseKey,
                ["trialStartTime"] = trialStartTime,
                ["serviceUrl"] = serviceUrl
            };
            // The indented output is still valid JSON, so LoadConfig can parse it back.
            File.WriteAllText(ConfigPath, config.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
