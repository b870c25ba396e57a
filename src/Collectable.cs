using System;
using UnityEngine;

/// <summary>
/// Base of every pickup on the grid. The player takes one by touching it; OnCollected reports it
/// and despawns it.
/// </summary>
public class Collectable : MonoBehaviour, ILevelPosition
{
    public static Action<Collectable> OnCollectableCollected;
    public static Action<Collectable> OnCollectableDespawn;
    public static Action<Collectable> OnCollectableSpawned;

    [SerializeField] protected GameObject icon;

    private bool despawned;

    public int LevelPosition { get; set; }

    public GameObject GetIcon()
    {
        return icon;
    }

    public virtual void Spawn()
    {
        if (OnCollectableSpawned != null)
            OnCollectableSpawned(this);
    }

    /// <summary>
    /// Reports once and destroys the object, so a second call in the same frame does nothing.
    /// </summary>
    public void Despawn()
    {
        if (despawned)
            return;

        despawned = true;
        if (OnCollectableDespawn != null)
            OnCollectableDespawn(this);

        Destroy(gameObject);
    }

    /// <summary>
    /// Subclasses raise their own event first and then call this, which reports and despawns.
    /// </summary>
    protected virtual void OnCollected()
    {
        if (OnCollectableCollected != null)
            OnCollectableCollected(this);

        Despawn();
    }

    protected void OnTriggerEnter(Collider collider)
    {
        if (!despawned && collider.GetComponent<Player>())
            OnCollected();
    }

    GameObject ILevelPosition.gameObject { get { return gameObject; } }
}
