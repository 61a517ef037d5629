/// <summary>
/// Category an AudioList belongs to; the example's world sounds use World.
/// </summary>
public enum AudioType
{
    UI,
    Music,
    World
}
