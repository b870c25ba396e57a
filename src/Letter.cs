/*
 * Defines a collectable letter whose character selects a mesh from a serialized array. Its
 * collection is announced through a static event before the base collection runs.
 */
using System;
using UnityEngine;

public class Letter : Collectable
{
    public static event Action<Letter> OnLetterCollected;

    public enum eCharacter
    {
        A,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        Q,
        R,
        S,
        T,
        U,
        V,
        W,
        X,
        Y,
        Z,
        _,
    }

    [SerializeField] private Mesh[] letterMeshes;

    private eCharacter _character;

    public eCharacter Character
    {
        get { return _character; }
        set
        {
            // Stores the character, then swaps the icon's mesh to match.
            SetLetterMesh(icon.GetComponent<MeshFilter>(), _character = value);
        }
    }

    protected override void OnCollected()
    {
        if (OnLetterCollected != null)
        {
            OnLetterCollected(this);
        }
        base.OnCollected();
    }

    private void SetLetterMesh(MeshFilter meshFilter, eCharacter character)
    {
        // The enum value is the array index, so letterMeshes must follow enum order: C uses index
        // 2 and _ uses index 26; out-of-range values log an error and keep the current mesh.
        int index = (int)character;
        if (index < 0 || index >= letterMeshes.Length)
        {
            Debug.LogErrorFormat("Invalid eCharacter: {0}", character);
            return;
        }
        meshFilter.mesh = letterMeshes[index];
    }
}
