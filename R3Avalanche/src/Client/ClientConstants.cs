/*
 * Shared client constants: the audio capture format, string keys whose trailing comments name the
 * type of value stored under them, executor identifiers for the editor and assessment screens,
 * fixed layout sizes, service names, and one AppDetails instance built when the type initialises.
 * Most members are compile-time consts. A few are plain static fields, so code can assign them at
 * run time and every reader then sees the new value. DefaultAudioFormat is a property that returns
 * the same enum value on every call.
 */
using System.Drawing;
using R3.Avalanche.Plugin;
using R3.Avalanche.Types;
using ObjectSynchronization;

namespace R3.Avalanche.Client {
    public class ClientConstants {
        /// <summary>
        /// Together these three values give 16000 samples × 16 bits ÷ 8 × 1 channel = 32000 bytes
        /// per second of raw audio.
        /// </summary>
        public const int AUDIO_SAMPLE_RATE = 16000;
        public const short AUDIO_BITS_PER_SAMPLE = 16;
        public const short AUDIO_CHANNELS = 1;

        /// <summary>
        /// The trailing comment on each key names the type expected under it, for example a Guid
        /// for the scenario and a UInt64 for its revision. A reader that casts to any other type
        /// will fail.
        /// </summary>
        public const string CURRENT_SCREEN_TITLE = @"curscreentitle"; // String
        public const string CURRENT_MENU = @"currentmenu"; // Menu
        public const string CURRENT_SESSION = @"cursession"; // int
        public const string CURRENT_SESSION_SCENARIOTYPE = @"cursessiontype"; // SessionHandlingType
        public const string CURRENT_SCENARIO = @"curscenario"; // Guid
        public const string CURRENT_SCENARIO_VERSION = @"curscenariorevision"; // UInt64
        public const string CURRENT_REGION = @"curregion"; // string

        public const string SCENARIO_PLAY_MODE = @"scenplaymode"; // ScenarioPlayMode
        public const string SESSION_SELECT_MODE = @"sessselectmode"; // SessionSelectMode
        public const string RESUMING_SESSION = @"resumingsess"; // bool
        public const string REJOINING_SESSION = @"rejoiningsess"; // bool

        public const string UNDO_SUPPORTED = @"undosupported"; // bool
        public const string UNDO_LEVELS_AVAILABLE = @"undolevelsavail"; // int
        public const string REDO_LEVELS_AVAILABLE = @"redolevelsavail"; // int

        public const string REPORT_NAME = @"reportname";
        public const string REPORT_PARAMS = @"reportparams";

        /// <summary>
        /// These keys use Pascal case, unlike the lower-case keys above. Any lookup that compares
        /// keys case-sensitively must use them exactly as written.
        /// </summary>
        public const string SERVER_NAME = @"ServerName";
        public const string WEB_INTERFACE_WEB_REDIRECTION = @"WebInterfaceWebRedirection";
        public const string BLUEBOX_HOSTNAME = @"BlueBoxHostName";
        public const string BLUEBOX_HOSTPORT = @"BlueBoxHostPort";
        public const string LANGUAGE = @"Language";
        public const string SELECTED_CAMERA_DEVICE = @"SelectedCameraDevice";

        public const string DEFAULT_SERVER_NAME = @"localhost";

        public const string AdminLoginName = @"admin";

        public static FileType DefaultAudioFormat {
            get { return FileType.SpeexAudio; }
        }

        public const string TIMELINE_EDITOR_EXECUTOR_ID = @"Timeline Editor";
        public const string TIMELINE_ITEM_EDITOR_EXECUTOR_ID = @"Timeline Item Editor";
        public const string ADVANCED_INJECT_EDITOR_EXECUTOR_ID = @"Advanced Inject Editor";
        public const string COMMAND_MANAGER_EXECUTOR_ID = @"Command Manager";
        public const string FACILITATOR_CONTROL_CENTER_EXECUTOR_ID = @"Facilitator Control Center";
        public const string SCENARIO_FACTORY_EXECUTOR_ID = @"Scenario Factory";
        public const string ASSESSMENT_DESIGNER_EXECUTOR_ID = @"Assessment Designer";
        public const string ASSESSMENT_WIZARD_EXECUTOR_ID = @"Assessment Wizard";
        public const string ASSESSMENT_SCREEN_EXECUTOR_ID = @"Assessment Screen";
        public const string ASSESSMENT_EDITOR_EXECUTOR_ID = @"Assessment Editor";
        public const string SCENARIO_WORLD_SETTINGS_EDITOR_EXECUTOR_ID = @"Scenario World Settings";
        public const string SCENARIO_DETAILS_EDITOR_EXECUTOR_ID = @"Scenario Details Editor";

        public const int PLAYER_CONTROL_HUB_HEIGHT = 34;
        public const int PLAYER_TASKBAR_HEIGHT = 41;

        //USED WHEN RECOVERING FROM LOST CONNECTION OR When A session is launched from the editor
        public const string RECOVERED_SCENARIO = @"RECOVERED_SCENARIO";
        public const string AVALANCHE_REMOTE_SERVICE_NAME = @"Avalanche Remote Service";
        public const string AVALANCHE_REMOTE_WEBSERVER_SERVICE_NAME = @"Avalanche Remote WebServer";

        /// <summary>
        /// The initialiser can refer to APPLICATION_NAME_MY_APPLICATION, declared further down,
        /// because a const is substituted at compile time and never depends on field initialisation
        /// order.
        /// </summary>
        public static readonly AppDetails APP_DETAILS_FOR_MY_APPLICATIONS =
            AppDetails.CreateWindowsAppDetails(APPLICATION_NAME_MY_APPLICATION,
                APPLICATION_NAME_MY_APPLICATION, null);
        /// <summary>
        /// This is static but not readonly or const. Any assignment elsewhere changes the value for
        /// every later reader.
        /// </summary>
        public static string SCENARIO_ASSESSOR_EXECUTOR_ID = @"SCENARIO_ASSESSOR_EXECUTOR_ID";

        /// <summary>
        /// Size is a value type, so reading this field gives a copy. Only assigning the whole field
        /// changes the stored 256 × 256 value.
        /// </summary>
        public static Size ScenarioImageDimensions = new Size(256, 256);
        public static int DURATION_OF_SESSION_SHUTDOWN = 5;

        public static string SESSION_CONNECT_MODE = @"SessionConnectMode";
        public const string NO_SPOTLIGHT_CONSTANT = @"[None]";

        public const string APPLICATION_NAME_MY_APPLICATION = @"MyApplications";
        public const string SCENARIO_DETAILS = @"ScenarioDetails";
        public const string TARGET_SCREEN = @"TargetScreen";

        /// <summary>
        /// The undo-depth cap is 100 levels.
        /// </summary>
        public const int MAX_UNDO_LIMIT = 100;
        public const string BACKGROUNDLOOPAUDIO_CATEGORY = "BackgroundLoopAudio";

        public const string PLUGIN_LOCAL_WEBSERVER_ROOT_DIRECTORY = @"www";
    }
}
