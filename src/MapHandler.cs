/*
 * Builds a map chunk from tile and spawner data kept in the MongoDB "map" collection, where chunkX
 * and chunkY identify each chunk. On Awake it reads the tileset reference text into a static table
 * of tileset number to atlas path. Once the Mirror server is active it loads chunk (0,0). It then
 * paints each packed tile's sprite pixels into one 1024x1024 texture and spawns a networked
 * spawner for each spawner record. Sprite arrays are loaded per atlas on first use and cached in
 * static dictionaries that all instances share.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class MapHandler : MonoBehaviour
{
    [SerializeField]
    private Material spriteMaterial;
    [SerializeField]
    private GameObject spawnerPrefab;
    private bool init;
    [Serializable]
    public struct Tile
    {
        public ushort tileLayer;
        public ushort tilePosX;
        public ushort tilePosY;
        public ushort tileSet;
        public ushort tileID;
    }


    public static MapHandler Instance { get; private set; }
    
    /// <summary>
    /// Singleton: a second instance destroys its own GameObject and returns before loading the
    /// tileset table.
    /// </summary>
    void Awake() {
        if(Instance != null) {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        InitializeSprites();
    }

    static Dictionary<int, string> tilesetReferences = new Dictionary<int, string>();
    static Dictionary<string, Sprite[]> loadedTilesets = new Dictionary<string, Sprite[]>();
    static Dictionary<Vector2Int, MapChunk> loadedChunks = new Dictionary<Vector2Int, MapChunk>();
    void InitializeSprites() {
        TextAsset tilesetReferenceText = Resources.Load<TextAsset>("TileSets/TileSetReference");
        Debug.Log(tilesetReferenceText.text);
        // Groups[0] is the whole match, brackets included, so each entry is expected to look like
        // "[id:atlas]".
        string[] matches = Regex.Matches(tilesetReferenceText.text, @"\[(.*?)\]").OfType<Match>().Select(m => m.Groups[0].Value).ToArray();

       foreach(string match in matches) {
            string[] Line = match.Split(':');
            // Substring(1) drops the leading bracket and the next line drops the trailing one, so
            // "[3:Grass]" gives ID 3 and the path "TileSets/Grass". A non-numeric ID makes
            // Int32.Parse throw.
            int ID = Int32.Parse(Line[0].Substring(1));
            string atlas = Line[1].Substring(0, Line[1].Length - 1);

            tilesetReferences[ID] = "TileSets/" + atlas; 
        }
        init = true;
    }

    /// <summary>
    /// On the first request for an atlas, all its sprites are loaded and cached. tileID is then
    /// used as an index into that array. An unknown tileSet throws KeyNotFoundException, and a
    /// tileID past the end of the array throws IndexOutOfRangeException.
    /// </summary>
    Sprite GetSprite(int tileSet, int tileID) {
        string atlas = tilesetReferences[tileSet];
        if(loadedTilesets.TryGetValue(atlas, out _)) { return loadedTilesets[atlas][tileID]; }
        loadedTilesets[atlas] = Resources.LoadAll<Sprite>(atlas); 
        print(tileID);
        print(atlas);
        return loadedTilesets[atlas][tileID];
    }

    public class SpawnerDetails
    {
        public int mobID;
        public int maxMobsSpawned;
        public int minSpawnTime;
        public int maxSpawnTime;
        public int roamRadius;
        public int posY;
        public int posX;
    }

    public class MapChunk
    {
        [BsonId, BsonIgnoreIfDefault]
        public ObjectId _id;
        public int chunkX;
        public int chunkY;
        public List<uint> tiles;
        public List<SpawnerDetails> spawners;
    }

    /// <summary>
    /// Upsert on the chunk coordinates: this replaces the matching document or inserts a new one.
    /// Any exception is logged and swallowed.
    /// </summary>
    private void SaveChunk(MapChunk chunk) {
        var collection = MongoDBConnector.Instance.Db.GetCollection<MapChunk>("map");
        var builder = new FilterDefinitionBuilder<MapChunk>();
        var filter = builder.Eq(field: "chunkX", chunk.chunkX) & builder.Eq(field: "chunkY", chunk.chunkY);
        var replaceOptions = new ReplaceOptions { IsUpsert = true };

        try { 
            collection.ReplaceOne(filter, chunk, replaceOptions); 
        }
        catch(Exception e) {
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Returns the first document whose coordinates match, or null if none does.
    /// </summary>
    public MapChunk LoadChunk(int x, int y) {
        var collection = MongoDBConnector.Instance.Db.GetCollection<MapChunk>("map");
        var builder = new FilterDefinitionBuilder<MapChunk>();
        var filter = builder.Eq(field: "chunkX", x) & builder.Eq(field: "chunkY", y);
        using (var cursor = collection.Find(filter).ToCursor()) {
            while (cursor.MoveNext()) {
                foreach (var document in cursor.Current) {
                    return document;
                }    
            }
        }
        return null;
    }

    private void Start() {
        StartCoroutine(WaitForServer());
    }
    /// <summary>
    /// Yields one frame at a time until the server is running, because SpawnChunk calls
    /// NetworkServer.Spawn.
    /// </summary>
    IEnumerator WaitForServer() {
        while (!NetworkServer.active) {
            yield return null;
        }
        MapChunk chunk = LoadChunk(0, 0);
        SpawnChunk(chunk);
    }



    void SpawnChunk(MapChunk chunk) {
        GameObject chunkBase = new GameObject();
        chunkBase.transform.position = new Vector2(chunk.chunkX, chunk.chunkY);
        // 1024 = 64 tiles × 16 px, and the 6-bit position fields range from 0 to 63, so a full
        // 64x64 grid fills the texture exactly.
        Texture2D chunkTexture = new Texture2D(1024, 1024, TextureFormat.RGBA32, 1, false);

        for(int i = 0; i < chunk.tiles.Count; i++) {
            Tile tile = GetTile(chunk.tiles[i]);

            Sprite tileSpriteToApply = GetSprite(tile.tileSet, tile.tileID);
            // SetPixels below writes a 16x16 block, so the sprite rect must be 16x16 for the array
            // length to match.
            Color[] spriteColorArray = tileSpriteToApply.texture.GetPixels((int)tileSpriteToApply.rect.x,
                                                       (int)tileSpriteToApply.rect.y,
                                                       (int)tileSpriteToApply.rect.width,
                                                       (int)tileSpriteToApply.rect.height);


            // A tile at (2,5) is written at pixel origin (32,80). The layer field is not used, so
            // a later tile in the list overwrites an earlier one in the same cell.
            chunkTexture.SetPixels(tile.tilePosX * 16, tile.tilePosY * 16, 16, 16, spriteColorArray);
        }
        chunkTexture.filterMode = FilterMode.Point;
        // Apply uploads the SetPixels changes to the GPU; without it the sprite would not show the
        // painted tiles.
        chunkTexture.Apply();

        SpriteRenderer renderer = chunkBase.AddComponent<SpriteRenderer>();
        // The pivot is bottom-left and 16 pixels make one unit, so the chunk covers 64x64 world
        // units, one tile per unit.
        renderer.sprite = Sprite.Create(chunkTexture, new Rect(0, 0, 1024, 1024), new Vector2(0, 0), 16);

        foreach(SpawnerDetails spawner in chunk.spawners) {
            // Parenting under chunkBase makes the localPosition set by LoadSpawner relative to the
            // chunk.
            GameObject go = Instantiate(spawnerPrefab, chunkBase.transform);
            go.GetComponent<MobSpawner>().LoadSpawner(spawner);
            NetworkServer.Spawn(go, null);
        }
        renderer.sortingOrder = -1;
    }


    void SpawnChunk(List<uint> tiles) {
    }

    /// <summary>
    /// Bit layout from high to low: layer 3 bits (28-30), posX 6 (22-27), posY 6 (16-21), tileSet 7
    /// (9-15), tileID 9 (0-8). Values wider than their field are not masked.
    /// </summary>
    static uint GetTileSaved(ushort layer, ushort posX, ushort posY, ushort tileSet, ushort tileID) {
        // The fields do not overlap, so XOR acts as OR here: (1,2,3,4,5) gives 0x10000000 ^
        // 0x00800000 ^ 0x00030000 ^ 0x800 ^ 5 = 0x10830805. An oversized value would flip bits in
        // the neighbouring field.
        return 0 ^ (uint)layer << (16 + 12) ^ (uint)posX << (16 + 6) ^ (uint)posY << 16 ^ (uint)tileSet << 9 ^ tileID;
    }
    static Tile GetTile(uint tile) {
        Tile coolTile = new Tile();
        // These masks invert GetTileSaved, so 0x10830805 gives back 1,2,3,4,5. Bit 31 is never
        // read.
        coolTile.tileLayer = (ushort)((tile & 0x70000000) >> (16 + 12));
        coolTile.tilePosX = (ushort)((tile & 0x0FC00000) >> (16 + 6)); 
        coolTile.tilePosY = (ushort)((tile & 0x003F0000) >> 16);
        coolTile.tileSet =  (ushort)((tile & 0x0000FE00) >> 9);
        coolTile.tileID =   (ushort)(tile & 0x000001FF);
        return coolTile;
    }

    /// <summary>
    /// Writes bit i at index 31-i, most significant bit first, so 5 becomes 29 zeros followed by
    /// "101".
    /// </summary>
    static string GetIntBinaryString(uint n) {
        char[] b = new char[32];
        int pos = 31;
        int i = 0;

        while (i < 32) {
            if ((n & (1 << i)) != 0) {
                b[pos] = '1';
            }
            else {
                b[pos] = '0';
            }
            pos--;
            i++;
        }
        return new string(b);
    }
}
