/// <summary>
/// An enum with two values, Player and UI; nothing in it acts on them.
/// </summary>
public enum InputType
{
    Player,
    UI
}
