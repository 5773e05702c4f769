/*
 * Spawns a mob's loot on the server. GenerateDrops stores the drop table from MobInfo, and
 * DropItems then reads it. DropItems may split a random coin total into copper, silver and gold
 * piles, and it rolls each table entry on its own. Each pile or item is spawned and then starts
 * its landing animation.
 */
using UnityEngine;
using Mirror;

public class MobDrops : NetworkBehaviour
{
    private ItemDrops dropTable;
    public GameObject coinPrefab;
    public GameObject itemPrefab;
    int coinsToDrop;

    ItemDrops drops;

    public void GenerateDrops(MobInfo info)
    {
        drops = info.dropTable;
    }

    public void DropItems()
    {
        // The int overload of Random.Range excludes the maximum, so maxCoins itself is never
        // rolled.
        int amount = Random.Range(drops.minCoins, drops.maxCoins);
        int copper = amount % 100;
        int rest = (amount - copper) / 100;
        int silver = rest % 100;
        // Example: 123456 splits into 56 copper, 34 silver and 12 gold.
        int gold = ((rest - silver) / 100) % 100;

        // Coins drop on about 30% of calls.
        if (Random.Range(0f, 1f) > 0.7f)
        {
            if (copper > 0)
            {
                GameObject c = Instantiate(coinPrefab);
                c.GetComponent<GroundCoin>().SpawnAsCopper(copper);
                // SpawnAnim sends a ClientRpc, so it comes after Spawn, while the coin values set
                // before Spawn go out with it.
                NetworkServer.Spawn(c);
                c.GetComponent<GroundCoin>().SpawnAnim(transform.position);
            }

            if (silver > 0)
            {
                GameObject c = Instantiate(coinPrefab);
                c.GetComponent<GroundCoin>().SpawnAsSilver(silver);
                NetworkServer.Spawn(c);
                c.GetComponent<GroundCoin>().SpawnAnim(transform.position);
            }

            if (gold > 0)
            {
                GameObject c = Instantiate(coinPrefab);
                c.GetComponent<GroundCoin>().SpawnAsGold(gold);
                NetworkServer.Spawn(c);
                c.GetComponent<GroundCoin>().SpawnAnim(transform.position);
            }
        }

        foreach (var item in drops.dropTable)
        {
            if (Random.Range(0f, 1f) < item.dropChance)
            {
                Item drop = ItemHandler.GetItem(item.itemType, item.itemID);
                // Adding 1 makes maxDrop itself a possible amount.
                drop.amount = Random.Range(item.minDrop, item.maxDrop + 1);
                if (drop.amount == 0) drop.amount = 1; 

                GameObject groundItem = Instantiate(itemPrefab);
                groundItem.GetComponent<GroundItem>().item = drop;
                NetworkServer.Spawn(groundItem);
                groundItem.GetComponent<GroundItem>().SpawnAnim(transform.position);
            }
        }
    }
}
