/*
 * A ground item worth coins: interacting adds its value to the player's inventory, plays the
 * pickup sound and removes the object. The spawn methods set amount, sprite and denomination
 * before the coin is spawned.
 */
using TMPro;
using UnityEngine;
using Mirror;

public class GroundCoin : GroundItem, IInteractable
{
    public enum CoinType
    {
        Copper = 0,
        Silver = 100,
        Gold = 10000
    }

    public CoinType type;

    public void Interact(PlayerInteraction player)
    {
        // Enum values act as copper multipliers, so 3 Silver give 300, and Copper's 0 becomes 1.
        int multiplier = (int)type;

        if (multiplier == 0) multiplier = 1;
        if (item.amount == 0) item.amount = 1;
        
        player.GetComponent<PlayerInventory>().AddCoins(multiplier * item.amount);
        player.GetComponent<PlayerEffects>().TargetRpcInvPickupSound();
        Destroy(gameObject);
    }

    public void SpawnAsCopper(int amt)
    {
        item.amount = amt;
        item.spriteID = 2;
        type = CoinType.Copper;
    }

    public void SpawnAsSilver(int amt)
    {
        item.amount = amt;
        item.spriteID = 1;
        type = CoinType.Silver;
    }

    public void SpawnAsGold(int amt)
    {
        item.amount = amt;
        item.spriteID = 0;
        type = CoinType.Gold;
    }
}
