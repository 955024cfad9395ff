/// <summary>
/// Anything the player can look at and use: PlayerInteractor shows its text and calls Interact on
/// the interact key.
/// </summary>
public interface IInteractable
{
    void Interact();
    string GetInteractText();
}
