/*
 * Keeps six user-scoped limits in one shared settings object. Each property reads or writes the
 * settings store under its own name, and the values reach disk only when Save is called.
 */
using System.Configuration;

namespace BxShadow
{
  /// <summary>
  /// The limits saved between runs, as user-scoped settings; each default is the one that the
  /// designer gives its box.
  /// </summary>
  public sealed class PersistentProperties : ApplicationSettingsBase
  {
    /// <summary>
    /// Synchronized wraps the object so that its settings can be used through Instance from more
    /// than one thread.
    /// </summary>
    private static readonly PersistentProperties instance =
      (PersistentProperties)Synchronized(new PersistentProperties());

    public static PersistentProperties Instance
    {
      get { return instance; }
    }

    /// <summary>
    /// When no user value has been saved, the string default is converted to a double, so HighRange
    /// starts at 1.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("1")]
    public double HighRange
    {
      // The indexer key has to equal the property name, because settings are looked up by that
      // name.
      get { return (double)this["HighRange"]; }
      set { this["HighRange"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public double LowRange
    {
      get { return (double)this["LowRange"]; }
      set { this["LowRange"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0.8")]
    public double OpacityHigh
    {
      get { return (double)this["OpacityHigh"]; }
      set { this["OpacityHigh"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public double OpacityLow
    {
      get { return (double)this["OpacityLow"]; }
      set { this["OpacityLow"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("1")]
    public double VolumeHigh
    {
      get { return (double)this["VolumeHigh"]; }
      set { this["VolumeHigh"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0.2")]
    public double VolumeLow
    {
      get { return (double)this["VolumeLow"]; }
      set { this["VolumeLow"] = value; }
    }
  }
}
