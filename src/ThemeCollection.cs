/*
 * An asset listing Themes, each with a background prefab, a background colour and a set of
 * materials. Both indexers wrap non-negative indices with modulo, so index 5 of 3 entries gives
 * entry 2. Random picks uniformly, using the int Range whose upper bound is exclusive. IndexOf
 * maps a Theme back to its stored index, or gives -1 if it is absent.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "themes-collection.asset", menuName = "priviRel/Theme Collection")]
public class ThemeCollection : ScriptableObject
{
    #region Private Variables
    [SerializeField]
    private Theme[] themes;
    #endregion

    #region Public Properties
    public int Count { get { return themes.Length; } }
    public Theme this[int theme] { get { return themes[theme % themes.Length]; } }
    public Theme Random { get { return themes[UnityEngine.Random.Range(0, themes.Length)]; } }
    #endregion

    public int IndexOf(Theme theme)
    {
        // Theme is a class, so this compares references.
        return Array.IndexOf(themes, theme);
    }
}

[Serializable]
public class Theme
{
    #region Private Variables
    [SerializeField]
    private GameObject backgroundPrefab;

    [SerializeField]
    private Color backgroundColor;

    [SerializeField]
    private Material[] colours;
    #endregion

    #region Public Properties
    public GameObject BackgroundPrefab { get { return backgroundPrefab; } }
    public Color BackgroundColor { get { return backgroundColor; } }
    /// <summary>
    /// Wraps like the collection indexer: colour 7 of 3 materials gives material 1.
    /// </summary>
    public Material this[int colour] { get { return colours[colour % colours.Length]; } }
    public Material Random { get { return colours[UnityEngine.Random.Range(0, colours.Length)]; } }
    #endregion
}
