using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asset holding the tile list for one selectable game version.
/// </summary>
public class TileMap : ScriptableObject
{
    public EGameVersion _SelectionGameVersion;

    // indicates which asset bundle this tilemap is included in
    public string AssetBundleName;

    public List<Tile> _Tiles;
}
