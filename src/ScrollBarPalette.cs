namespace PlatformHeads;

/// A scroll bar's colours: the track, the arrows and thumb, and a part under the pointer or pressed.
public sealed record ScrollBarPalette(Color Track, Color Part, Color Hot);

/// The parts of a scroll bar, in their order along it.
public enum ScrollBarPart { None, BackArrow, BeforeThumb, Thumb, AfterThumb, ForwardArrow }
