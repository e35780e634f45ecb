/// <summary>
/// Each value is a distinct bit, so types combine with |. 8192 is skipped between Interactive and
/// GenWall.
/// </summary>
public enum StructureElementType
{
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
    GenWall = 16384,
    GenFloor = 32768,
    NamedWall = 65536,
    Ground = 131072,
    Vegetation = 262144,
    GameplayZone = 524288,
    Alien = 1048576
}
