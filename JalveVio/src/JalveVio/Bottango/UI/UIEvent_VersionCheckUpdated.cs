using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the result of the version check and the version available.
  /// </summary>
  public class UIEvent_VersionCheckUpdated : BaseEvent
  {
    public ProjectDefaults.VersionState versionState { get; }
    public string updatableVersion { get; }

    public UIEvent_VersionCheckUpdated(ProjectDefaults.VersionState versionState, string updatableVersion)
    {
      this.versionState = versionState;
      this.updatableVersion = updatableVersion;
    }
  }
}
