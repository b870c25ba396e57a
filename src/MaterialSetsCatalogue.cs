/*
 * An asset holding a list of material sets, each set an array of materials wrapped in MatPair so
 * the nested arrays can be serialized by Unity.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "materialCatalogue#.asset", menuName = "priviRel/Material Catalogue")]
public class MaterialSetsCatalogue : ScriptableObject
{
    [Serializable]
    public struct MatPair
    {
        public Material[] materials;
    }

    public MatPair[] materialSets;
}
