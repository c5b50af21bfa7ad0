/*
 * Holds the program's saved settings as one serializable object, with private fields behind public
 * read/write properties. Many getters swap an unset value (0 for a number, null for a string) for
 * a built-in default at read time, so the field stays unset while callers see a usable value.
 * Booleans and a few numbers get their defaults from field initializers instead. Fixed addresses
 * and registry key names are read-only properties over constants. The web-server and
 * service-control path settings fall back to matching constants while null. There are no methods,
 * so no call order is needed.
 */
using System;
using System.Timers;
using System.IO.Ports;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Net.Mail;
using System.Net.Sockets;
using Microsoft.Win32;
using IWshRuntimeLibrary;
using System.Security.Cryptography.X509Certificates;

namespace SageTray {
	#region ===== class SageTrayData =====
	///<summary>
	/// This is where all our data structure for serializing/deserializing variables,
	/// and the constants are defined.
	///</summary>
	[Serializable()] public class SageTrayData {
		#region private data members
		/// <summary>
		/// Forum and download addresses are stored as strings and turned into a new Uri by the
		/// read-only properties further down, on every read.
		/// </summary>
		private const string c_sSageTrayForumUrl = @"http://forums.sage.tv/forums/showthread.php?t=23677";
		private const string c_sSageTrayDownloadUrl = @"http://forums.sage.tv/forums/downloads.php?do=file&id=168";
		private const string c_sWebServerForumUrl = @"http://forums.sage.tv/forums/showthread.php?t=8426";
		/// <summary>
		/// Two registry paths for the same install key: the second is where 64-bit Windows
		/// redirects 32-bit registry entries, so callers can check both. This class only holds the
		/// names and does no registry lookup.
		/// </summary>
		private const string c_sSageInstallRegKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\Frey Technologies";
		private const string c_sSageInstallRegKeyName64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Frey Technologies";
		/// <summary>
		/// Value name read under either install key, exposed through SageInstallRegValueName.
		/// </summary>
		private const string c_sSageInstallRegValueName = @"LastInstallDir";
		/// <summary>
		/// Key under which Windows stores the command used to open http links; exposed as
		/// HttpShellRegKeyName.
		/// </summary>
		private const string c_sHttpOpenRegKeyName = @"HKEY_CLASSES_ROOT\http\shell\open\command";
		/// <summary>
		/// Default for RelativePathToServiceControl; because it is relative, a base directory must
		/// come from elsewhere before it can be used.
		/// </summary>
		private const string c_sRelativePathToServiceControl = @"SageTV\SageTVServiceControl.exe";
		/// <summary>
		/// Server-relative defaults for the hidden path settings; each getter returns its constant
		/// only while the matching field is null.
		/// </summary>
		private const string c_sWebServerScheduleRssPath = @"/sagepublic/Rss/RecordingSchedule";
		private const string c_sWebServerScheduleXmlPath = @"/sage/RecordingSchedule?xml=yes";
		private const string c_sWebServerPlayingXmlPath = @"/sage/Home?xml=currplaying";
		private const string c_sWebServerPlayingBaseContext = @"&amp;context=";
		private const string c_sWebServerRecordingXmlPath = @"/sage/Home?xml=currrecording";
		private const string c_sWebServerRecordedXmlPath = @"/sage/Recordings?xml=yes";
		private const string c_sWebServerConflictsRssPath = @"/sagepublic/Rss/Conflicts";
		private const string c_sWebServerHomePath = @"/sage/Home";
		private const string c_sWebServerSchedulePath = @"/sage/RecordingSchedule";
		private const string c_sWebServerFavoritesPath = @"/sage/Favorites";
		private const string c_sWebServerEpgPath = @"/sage/EpgGrid";
		private const string c_sWebServerConflictsPath = @"/sage/Conflicts";
		private const string c_sWebServerScheduleDetailsPath = @"/sage/DetailedInfo?AiringId=";
		private const string c_sWebServerPlayingDetailsPath = @"sage/DetailedInfo?MediaFileId=";
		private const string c_sWebServerRecordingDetailsPath = @"sage/DetailedInfo?MediaFileId=";

		// user configurable
		private	int			m_nRegularPollInterval;
		/// <summary>
		/// Numeric fields with no initializer start at 0, and several getters treat that as unset;
		/// for example WarningMinutes reads 90 until a nonzero value is stored. String fields
		/// likewise start null.
		/// </summary>
		private	int			m_nErrorPollInterval;
		private	int			m_nWarningMinutes;
		private enumIconPreference			m_eIconPreference;
		private enumDoubleClickPreference	m_eDoubleClickPreference;
		/// <summary>
		/// Initialized fields take these values when the object is constructed, and their getters
		/// return them unchanged, so a stored false is honoured rather than replaced.
		/// </summary>
		private bool		m_bIncludeEndTime = true;
		private bool		m_bIncludeChannel = true;
		private bool		m_bIncludeEpisode = true;
		private int			m_nMaxRowsDisplayed;
		/// <summary>
		/// Font size, popup duration and Y margin get their defaults from initializers rather than
		/// getter fallbacks, so storing 0 in any of them makes its getter return 0.
		/// </summary>
		private int			m_nPopupFontSize = 8;
		private bool		m_bDisplayRecorded = true;
		private int			m_nRecordedRowsDisplayed;
		private int			m_nPopupDuration = 6;
		private int			m_nPopupOpacity;
		private int			m_nPopupXmargin;
		private int			m_nPopupYmargin = 2;
		private bool		m_bPopupShowOnTop;
		private bool		m_bShowPopupOnStateChange = true;
		private bool		m_bShowPopupOnScheduleChange = true;
		private string		m_sServerAddress;
		private int			m_nWebServerPort;
		private bool		m_bLoginRequired;
		private bool		m_bAutoLogin;
		private bool		m_bUseSsl;
		private string		m_sWebServerUsername;
		private string		m_sWebServerPassword;
		private int			m_nWebServerTimeoutSecs;
		private bool		m_bOpenLinksUsingDefaultBrowser = true;
		private string		m_sEmailServer;
		private bool		m_bEmailUseManualSettings;
		private int			m_nEmailPort;
		private bool		m_bEmailUseSsl = true;
		private string		m_sEmailFrom;
		private string		m_sEmailPassword;
		private string		m_sEmailTo;
		private string		m_sEmailSubject;
		private bool		m_bEmailScheduleConflict;
		private bool		m_bEmailSystemError;
		/// <summary>
		/// Enum fields have no initializer and no getter fallback, so a new object holds the enum
		/// member whose value is 0.
		/// </summary>
		private enumPowerPreventOptions	m_ePreventSleep;
		private bool		m_bPreventSleepWhenPlaying = true;
		private bool		m_bPreventSleepWhenRecording = true;
		private bool		m_bPreventSleepWhenPending = true;
		private bool		m_bReloadStartupApps = true;
		private enumPowerPreventOptions	m_ePreventShutdown;
		private bool		m_bPreventShutdownWhenPlaying = true;
		private bool		m_bPreventShutdownWhenRecording = true;
		private bool		m_bPreventShutdownWhenPending = true;
		private int			m_nSleepWakeupTimeSecs;
		private bool		m_bWakeMonitorOnResume = true;
		private enumWebLaunchOptions				m_eWebServerLaunchPage;

		// hidden settings
		private string		m_sRelativePathToServiceControl;
		/// <summary>
		/// Because getters substitute defaults while fields keep 0 or null, a serializer that reads
		/// public properties writes out the substituted values, while one that reads fields keeps
		/// them unset.
		/// </summary>
		private string		m_sWebServerScheduleRssPath;
		private string		m_sWebServerScheduleXmlPath;
		private string		m_sWebServerPlayingXmlPath;
		private string		m_sWebServerPlayingBaseContext;
		private string		m_sWebServerRecordingXmlPath;
		private string		m_sWebServerRecordedXmlPath;
		private string		m_sWebServerConflictsRssPath;
		private string		m_sWebServerHomePath;
		private string		m_sWebServerSchedulePath;
		private string		m_sWebServerFavoritesPath;
		private string		m_sWebServerEpgPath;
		private string		m_sWebServerConflictsPath;
		private string		m_sWebServerScheduleDetailsPath;
		private string		m_sWebServerPlayingDetailsPath;
		private string		m_sWebServerRecordingDetailsPath;
		/// <summary>
		/// The Gmail and Yahoo defaults here match their getter fallbacks, so they read 587 and 25
		/// whether left at construction or zeroed later.
		/// </summary>
		private int		m_nEmailTimeout = 4000;
		private int		m_nGmailPort = 587;
		private int		m_nYahooPort = 25;
		private bool	m_bGmailUseSsl = true;
		private bool	m_bYahooUseSsl = true;

		// update settings
		private bool	m_bCheckUpdateOnStartup;
		/// <summary>
		/// Starts at 10, and the getter also maps 0 to 10, so an unset or zeroed timeout reads as
		/// 10 either way.
		/// </summary>
		private int		m_nCheckUpdateTimeoutSecs = 10;

		#endregion

		#region SageTrayData accessors
		/// <summary>
		/// Only 0 counts as unset and reads as 5; any other value, including a negative one, is
		/// returned as stored.
		/// </summary>
		public int RegularPollInterval {
			get { return (m_nRegularPollInterval == 0 ? 5 : m_nRegularPollInterval); }
			set { m_nRegularPollInterval = value; }
		}
		/// <summary>
		/// Uses a floor instead of a zero test: any stored value below 2 reads as 5, so 1 gives 5
		/// and 0 gives 5, while 2 gives 2.
		/// </summary>
		public int ErrorPollInterval {
			get { return (m_nErrorPollInterval < 2 ? 5 : m_nErrorPollInterval); }
			set { m_nErrorPollInterval = value; }
		}
		public int WarningMinutes {
			// 0 reads as 90; negative values pass through unchanged.
			get { return (m_nWarningMinutes == 0 ? 90 : m_nWarningMinutes); }
			set { m_nWarningMinutes = value; }
		}
		public enumIconPreference IconPreference {
			get { return m_eIconPreference; }
			set { m_eIconPreference = value; }
		}
		public enumDoubleClickPreference DoubleClickPreference {
			get { return m_eDoubleClickPreference; }
			set { m_eDoubleClickPreference = value; }
		}
		public bool IncludeEndTime {
			get { return m_bIncludeEndTime; }
			set { m_bIncludeEndTime = value; }
		}
		public bool IncludeChannel {
			get { return m_bIncludeChannel; }
			set { m_bIncludeChannel = value; }
		}
		public bool IncludeEpisode {
			get { return m_bIncludeEpisode; }
			set { m_bIncludeEpisode = value; }
		}
		public int MaxRowsDisplayed {
			get { return m_nMaxRowsDisplayed; }
			set { m_nMaxRowsDisplayed = value; }
		}
		public int PopupFontSize {
			get { return m_nPopupFontSize; }
			set { m_nPopupFontSize = value; }
		}
		public bool ShowRecorded {
			get { return m_bDisplayRecorded; }
			set { m_bDisplayRecorded = value; }
		}
		public int MaxRecordedRows {
			get { return m_nRecordedRowsDisplayed; }
			set { m_nRecordedRowsDisplayed = value; }
		}
		public int PopupDuration {
			get { return m_nPopupDuration; }
			set { m_nPopupDuration = value; }
		}
		public int PopupOpacity {
			// A stored 0 reads as 100, so this property cannot return 0 opacity.
			get { return (m_nPopupOpacity == 0 ? 100 : m_nPopupOpacity); }
			set { m_nPopupOpacity = value; }
		}
		public int PopupXmargin {
			get { return m_nPopupXmargin; }
			set { m_nPopupXmargin = value; }
		}
		public int PopupYmargin {
			get { return m_nPopupYmargin; }
			set { m_nPopupYmargin = value; }
		}
		public bool PopupShowOnTop {
			get { return m_bPopupShowOnTop; }
			set { m_bPopupShowOnTop = value; }
		}
		public bool ShowPopupOnStateChange {
			get { return m_bShowPopupOnStateChange; }
			set { m_bShowPopupOnStateChange = value; }
		}
		public bool ShowPopupOnScheduleChange {
			get { return m_bShowPopupOnScheduleChange; }
			set { m_bShowPopupOnScheduleChange = value; }
		}
		public string ServerAddress {
			get { return (m_sServerAddress == null ? "127.0.0.1" : m_sServerAddress); }
			set { m_sServerAddress = value; }
		}
		public int WebServerPort {
			// A port of 0 reads as 8080.
			get { return (m_nWebServerPort == 0 ? 8080 : m_nWebServerPort); }
			set { m_nWebServerPort = value; }
		}
		public bool LoginRequired {
			get { return m_bLoginRequired; }
			set { m_bLoginRequired = value; }
		}
		public bool AutoLogin {
			get { return m_bAutoLogin; }
			set { m_bAutoLogin = value; }
		}
		public bool UseSsl {
			get { return m_bUseSsl; }
			set { m_bUseSsl = value; }
		}
		public string WebServerUsername {
			// Null username and password fall back to fixed built-in values; only null triggers
			// the substitution.
			get { return (m_sWebServerUsername == null ? "sage" : m_sWebServerUsername); }
			set { m_sWebServerUsername = value; }
		}
		public string WebServerPassword {
			get { return (m_sWebServerPassword == null ? "frey" : m_sWebServerPassword); }
			set { m_sWebServerPassword = value; }
		}
		public int WebServerTimeoutSecs {
			// A timeout of 0 reads as 15 seconds.
			get { return (m_nWebServerTimeoutSecs == 0 ? 15 : m_nWebServerTimeoutSecs); }
			set { m_nWebServerTimeoutSecs = value; }
		}
		public bool OpenLinksUsingDefaultBrowser {
			get { return m_bOpenLinksUsingDefaultBrowser; }
			set { m_bOpenLinksUsingDefaultBrowser = value; }
		}


		public string EmailServer {
			// While their fields are null, the email getters return placeholder values, so a
			// never-configured object still yields a server, sender, recipient, password and
			// subject.
			get { return (m_sEmailServer == null ? "smtp.gmail.com" : m_sEmailServer); }
			set { m_sEmailServer = value; }
		}
		public bool EmailUseManualSettings {
			get { return m_bEmailUseManualSettings; }
			set { m_bEmailUseManualSettings = value; }
		}
		public int EmailPort {
			// 0 reads as 587, the same value GmailPort falls back to.
			get { return (m_nEmailPort == 0 ? 587 : m_nEmailPort); }
			set { m_nEmailPort = value; }
		}
		public bool EmailUseSsl {
			get { return m_bEmailUseSsl; }
			set { m_bEmailUseSsl = value; }
		}
		public string EmailFrom {
			get { return (m_sEmailFrom == null ? "someone@gmail.com" : m_sEmailFrom); }
			set { m_sEmailFrom = value; }
		}
		public string EmailPassword {
			get { return (m_sEmailPassword == null ? "password" : m_sEmailPassword); }
			set { m_sEmailPassword = value; }
		}
		public string EmailTo {
			get { return (m_sEmailTo == null ? "someone@gmail.com" : m_sEmailTo); }
			set { m_sEmailTo = value; }
		}
		public string EmailSubject {
			get { return (m_sEmailSubject == null ? "SageTray Notification" : m_sEmailSubject); }
			set { m_sEmailSubject = value; }
		}
		public bool EmailScheduleConflict {
			get { return m_bEmailScheduleConflict; }
			set { m_bEmailScheduleConflict = value; }
		}
		public bool EmailSystemError {
			get { return m_bEmailSystemError; }
			set { m_bEmailSystemError = value; }
		}
		public enumPowerPreventOptions PreventSleepOption {
			get { return m_ePreventSleep; }
			set { m_ePreventSleep = value; }
		}
		public bool PreventSleepWhenPlaying {
			get { return m_bPreventSleepWhenPlaying; }
			set { m_bPreventSleepWhenPlaying = value; }
		}
		public bool PreventSleepWhenRecording {
			get { return m_bPreventSleepWhenRecording; }
			set { m_bPreventSleepWhenRecording = value; }
		}
		public bool PreventSleepWhenPending {
			get { return m_bPreventSleepWhenPending; }
			set { m_bPreventSleepWhenPending = value; }
		}
		public bool ReloadStartupApps {
			get { return m_bReloadStartupApps; }
			set { m_bReloadStartupApps = value; }
		}
		public enumPowerPreventOptions PreventShutdownOption {
			get { return m_ePreventShutdown; }
			set { m_ePreventShutdown = value; }
		}
		public bool PreventShutdownWhenPlaying {
			get { return m_bPreventShutdownWhenPlaying; }
			set { m_bPreventShutdownWhenPlaying = value; }
		}
		public bool PreventShutdownWhenRecording {
			get { return m_bPreventShutdownWhenRecording; }
			set { m_bPreventShutdownWhenRecording = value; }
		}
		public bool PreventShutdownWhenPending {
			get { return m_bPreventShutdownWhenPending; }
			set { m_bPreventShutdownWhenPending = value; }
		}
		public int SleepWakeupTimeSecs {
			// Floor of 20 seconds: a stored 0 or 19 reads as 25, while 20 and above are returned
			// as stored.
			get { return (m_nSleepWakeupTimeSecs < 20 ? 25 : m_nSleepWakeupTimeSecs); }
			set { m_nSleepWakeupTimeSecs = value; }
		}
		public bool WakeMonitorOnResume {
			get { return m_bWakeMonitorOnResume; }
			set { m_bWakeMonitorOnResume = value; }
		}

		/// <summary>
		/// Each read builds a fresh Uri from the constant; there is no setter and no backing field,
		/// so nothing here is saved per user.
		/// </summary>
		public Uri SageTrayForumUrl {
			get { return (new Uri(c_sSageTrayForumUrl)); }
		}
		public Uri SageTrayDownloadUrl {
			get { return (new Uri(c_sSageTrayDownloadUrl)); }
		}
		public Uri WebServerForumUrl {
			get { return (new Uri(c_sWebServerForumUrl)); }
		}
		/// <summary>
		/// Read-only views of the registry constants; without setters they carry no user value.
		/// </summary>
		public string SageInstallRegKeyName {
			get { return (c_sSageInstallRegKeyName); }
		}
		public string SageInstallRegKeyName64 {
			get { return (c_sSageInstallRegKeyName64); }
		}
		public string SageInstallRegValueName {
			get { return (c_sSageInstallRegValueName); }
		}
		public string HttpShellRegKeyName {
			get { return (c_sHttpOpenRegKeyName); }
		}
		public enumWebLaunchOptions WebServerLaunchPage {
			get { return m_eWebServerLaunchPage; }
			set { m_eWebServerLaunchPage = value; }
		}

		/// <summary>
		/// Hidden overrides: null means use the built-in constant, any assigned string replaces it
		/// completely, and assigning null again restores the default.
		/// </summary>
		public string RelativePathToServiceControl {
			get { return (m_sRelativePathToServiceControl == null ? c_sRelativePathToServiceControl : m_sRelativePathToServiceControl); }
			set { m_sRelativePathToServiceControl = value; }
		}
		public string WebServerScheduleRssPath {
			get { return (m_sWebServerScheduleRssPath == null ? c_sWebServerScheduleRssPath : m_sWebServerScheduleRssPath); }
			set { m_sWebServerScheduleRssPath = value; }
		}
		public string WebServerScheduleXmlPath {
			get { return (m_sWebServerScheduleXmlPath == null ? c_sWebServerScheduleXmlPath : m_sWebServerScheduleXmlPath); }
			set { m_sWebServerScheduleXmlPath = value; }
		}
		public string WebServerPlayingXmlPath {
			get { return (m_sWebServerPlayingXmlPath == null ? c_sWebServerPlayingXmlPath : m_sWebServerPlayingXmlPath); }
			set { m_sWebServerPlayingXmlPath = value; }
		}
		public string WebServerPlayingBaseContext {
			get { return (m_sWebServerPlayingBaseContext == null ? c_sWebServerPlayingBaseContext : m_sWebServerPlayingBaseContext); }
			set { m_sWebServerPlayingBaseContext = value; }
		}
		public string WebServerRecordingXmlPath {
			get { return (m_sWebServerRecordingXmlPath == null ? c_sWebServerRecordingXmlPath : m_sWebServerRecordingXmlPath); }
			set { m_sWebServerRecordingXmlPath = value; }
		}
		public string WebServerRecordedXmlPath {
			get { return (m_sWebServerRecordedXmlPath == null ? c_sWebServerRecordedXmlPath : m_sWebServerRecordedXmlPath); }
			set { m_sWebServerRecordedXmlPath = value; }
		}
		public string WebServerConflictsRssPath {
			get { return (m_sWebServerConflictsRssPath == null ? c_sWebServerConflictsRssPath : m_sWebServerConflictsRssPath); }
			set { m_sWebServerConflictsRssPath = value; }
		}
		public string WebServerHomePath {
			get { return (m_sWebServerHomePath == null ? c_sWebServerHomePath : m_sWebServerHomePath); }
			set { m_sWebServerHomePath = value; }
		}
		public string WebServerSchedulePath {
			get { return (m_sWebServerSchedulePath == null ? c_sWebServerSchedulePath : m_sWebServerSchedulePath); }
			set { m_sWebServerSchedulePath = value; }
		}
		public string WebServerFavoritesPath {
			get { return (m_sWebServerFavoritesPath == null ? c_sWebServerFavoritesPath : m_sWebServerFavoritesPath); }
			set { m_sWebServerFavoritesPath = value; }
		}
		public string WebServerEpgPath {
			get { return (m_sWebServerEpgPath == null ? c_sWebServerEpgPath : m_sWebServerEpgPath); }
			set { m_sWebServerEpgPath = value; }
		}
		public string WebServerConflictsPath {
			get { return (m_sWebServerConflictsPath == null ? c_sWebServerConflictsPath : m_sWebServerConflictsPath); }
			set { m_sWebServerConflictsPath = value; }
		}
		public string WebServerScheduleDetailsPath {
			get { return (m_sWebServerScheduleDetailsPath == null ? c_sWebServerScheduleDetailsPath : m_sWebServerScheduleDetailsPath); }
			set { m_sWebServerScheduleDetailsPath = value; }
		}
		public string WebServerPlayingDetailsPath {
			get { return (m_sWebServerPlayingDetailsPath == null ? c_sWebServerPlayingDetailsPath : m_sWebServerPlayingDetailsPath); }
			set { m_sWebServerPlayingDetailsPath = value; }
		}
		public string WebServerRecordingDetailsPath {
			get { return (m_sWebServerRecordingDetailsPath == null ? c_sWebServerRecordingDetailsPath : m_sWebServerRecordingDetailsPath); }
			set { m_sWebServerRecordingDetailsPath = value; }
		}
		/// <summary>
		/// The fallback of 2000 differs from the field's starting 4000, so a new object reads 4000
		/// while one whose field has been set to 0 reads 2000.
		/// </summary>
		public int EmailTimeout {
			get { return (m_nEmailTimeout == 0 ? 2000 : m_nEmailTimeout); }
			set { m_nEmailTimeout = value; }
		}
		public int GmailPort {
			get { return (m_nGmailPort == 0 ? 587 : m_nGmailPort); }
			set { m_nGmailPort = value; }
		}
		public int YahooPort {
			get { return (m_nYahooPort == 0 ? 25 : m_nYahooPort); }
			set { m_nYahooPort = value; }
		}
		public bool GmailUseSsl {
			get { return m_bGmailUseSsl; }
			set { m_bGmailUseSsl = value; }
		}
		public bool YahooUseSsl {
			get { return m_bYahooUseSsl; }
			set { m_bYahooUseSsl = value; }
		}
		public bool CheckUpdateOnStartup {
			get { return m_bCheckUpdateOnStartup; }
			set { m_bCheckUpdateOnStartup = value; }
		}
		/// <summary>
		/// Same fallback as the initializer above, so 0 and a fresh object both read 10 seconds.
		/// </summary>
		public int CheckUpdateTimeoutSecs {
			get { return (m_nCheckUpdateTimeoutSecs == 0 ? 10 : m_nCheckUpdateTimeoutSecs); }
			set { m_nCheckUpdateTimeoutSecs = value; }
		}

		#endregion
	}
	#endregion
}
