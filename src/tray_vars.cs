/*
 * Declares the enumerations the tray code shares: the states an airing can take, the message-box
 * result references, and option sets for power prevention, double-click action, web launch page,
 * tray icon and web detail view.
 */
using System.Security.Cryptography;
using System.Windows.Forms;

namespace SageTray
{
  public enum MsgBoxResultReferences : int
  {
    EMPTY = 0,
    CLOSE_ON_YES = 1,
  }

  public enum enumSageStates
  {
    Idle,
    Pending,
    Recording,
    Playing,
    /// <summary>
    /// EntryAiring starts in this state and falls back to it when its start time is unset.
    /// </summary>
    Error,
    Recorded,
  };

  public enum enumPowerPreventOptions
  {
    Never,
    Custom,
    Always,
  };

  // double-click options
  public enum enumDoubleClickPreference
  {
    Setup,
    SageTV,
  };

  // open web interface options
  public enum enumWebLaunchOptions
  {
    Home,
    Schedule,
    Favorites,
    Guide,
    Conflicts,
  };

  // tray icon options
  public enum enumIconPreference
  {
    Playing,
    Recording,
  };

  // web details dataview options
  public enum enumWebDetailOptions
  {
    Recording,
    Playing,
    Scheduled,
  };

} // namespace SageTray
