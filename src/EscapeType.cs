/// <summary>
/// Three ways of escaping, with values 0, 1 and 2.
/// </summary>
public enum EscapeType
{
    KitchenBackDoor,
    MainDoor,
    LetHimRob
}
