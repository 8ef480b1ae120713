namespace PlatformHeads;

/// How often the frame loop runs.
public static class Pacing
{
  /// One frame at sixty a second.
  public static readonly TimeSpan Frame = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
}
