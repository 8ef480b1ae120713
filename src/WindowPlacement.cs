namespace PlatformHeads;

/// Where a top-level window stood: its frame in screen coordinates, and whether it was maximised.
public sealed record WindowPlacement(int X, int Y, int Width, int Height, bool Maximized);
