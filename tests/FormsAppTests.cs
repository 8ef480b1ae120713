namespace PlatformHeads.Tests;

public class FormsAppTests
{
  [Fact]
  public void Configure_applies_the_settings_once()
  {
    // No other test configures, so this is the process's first call.
    Assert.True(FormsApp.Configure(HighDpiMode.PerMonitorV2, SystemColorMode.System));
    Assert.False(FormsApp.Configure(HighDpiMode.SystemAware, SystemColorMode.Dark));
  }
}
