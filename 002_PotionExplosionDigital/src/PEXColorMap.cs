using UnityEngine;

/// <summary>
/// Object stocking the colors assigned to each object of the game.
/// No references here other than the basic UnityEngine.Color struct.
/// This allows to put this object in a common place to store it even in a loading scene.
/// Each struct represents one color set.
/// </summary>
public class PEXColorMap : ScriptableObject
{
    #region Liquids

    /// <summary>
    /// Each struct is one colour set; arrays are filled in the asset, and indexing presumably
    /// follows the game's own numbering.
    /// </summary>
    [System.Serializable]
    public struct Liquid
    {
        public string description;
        public Color[] colors;
    };
    public Liquid[] liquids;

    #endregion

    #region Depots

    public Color[] depotBackgroundColors;

    #endregion

    #region Recipes

    [System.Serializable]
    public struct Recipe
    {
        public string description;
        public Color textColor;
        public Color borderColor;
        public Color watermarkColor;
    };
    public Recipe[] recipes;

    #endregion

    #region Potion Clouds

    [System.Serializable]
    public struct PotionClouds
    {
        public Color darkerColor;
        public Color lighterColor;
    };
    public PotionClouds[] clouds;

    #endregion
    #region Resolve Potion Buttons

    [System.Serializable]
    public struct ResolvePotionButtonColors
    {
        public string description;
        public Color[] colors;
    };
    public ResolvePotionButtonColors[] resolvePotionButton;

    #endregion
}
