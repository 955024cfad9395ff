/// <summary>
/// Three kinds of escape interactable, with values 0, 1 and 2.
/// </summary>
public enum EscapeInteractableType
{
    Plank,
    Screw,
    Cupboard
}
