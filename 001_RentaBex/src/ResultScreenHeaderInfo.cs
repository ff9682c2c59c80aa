/*
 * Inspector-editable header settings: text key, region, resources flag and two icon variants.
 */
using UnityEngine;

[System.Serializable]
public class ResultScreenHeaderInfo
{ 
	public string HeaderTextKey;
    public ERegion RegionType;
    public bool IsResources;
    public Sprite ClassicIcon;
    public Sprite WinterIcon;
}
