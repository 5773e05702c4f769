/// <summary>
/// Something in the world a player can point at and use with "E".
/// </summary>
public interface IInteractable
{
    void Hover(PlayerInteraction player);

    void UnHover(PlayerInteraction player);

    void Interact(PlayerInteraction player);
}
