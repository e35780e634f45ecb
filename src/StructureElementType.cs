/// <summary>
/// Bit flags that classify structure elements, so members can be combined with OR. None is 0.
/// </summary>
public enum StructureElementType
{
    None = 0,
    /// <summary>
    /// Unknown is an alias of None and also equals 0.
    /// </summary>
    Unknown = None,
    DrainPipe = 1,
    Ladder = 2,
    HiCover = 4,
    LowCover = 8,
    Cover = 16,
    Prop = 32,
    Cladding = 64,
    Decor = 128,
    Decal = 256,
    WallLayers = 512,
    FloorLayers = 1024,
    IgnoreNav = 2048,
    Interactive = 4096,
    /// <summary>
    /// No member uses 1 &lt;&lt; 13 (8192).
    /// </summary>
    GenWall = 16384,
    GenFloor = 32768,
    NamedWall = 65536,
    Ground = 131072,
    Vegetation = 262144,
    GameplayZone = 524288,
    Alien = 1048576,
    TwoRoundWall = 1 << 21,
    Breakable = 1 << 22,
    Translucent = 1 << 23,
    NoSelfDestruct = 1 << 24,
    Ignorable = 1 << 25,
    FakeFloor = 1 << 26,
    /// <summary>
    /// AnyZoneObjective is an alias of GameplayZone, so both name bit 1 &lt;&lt; 19 (524288).
    /// </summary>
    AnyZoneObjective = GameplayZone
}
