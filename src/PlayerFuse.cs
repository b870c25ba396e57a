/*
 * Draws a fuse trailing from the player. OnEnable lays out a row of segment objects and a flame in
 * world space. LateUpdate pulls each one toward the one before it, so the fuse shortens as the
 * level timer's GameTimer falls relative to MaxTimer.
 */
using UnityEngine;

public class PlayerFuse : MonoBehaviour
{
    public const float initialDistance = 0.1f;

    [SerializeField]
    private int fuseSegments;

    [SerializeField]
    private float maxDistance;

    [SerializeField]
    private float fuseMinPercent;

    [SerializeField]
    private Vector3 segmentOffset;

    [SerializeField]
    private Vector3 flameOffset;

    [SerializeField]
    private Transform fuseSegmentPrefab;

    [SerializeField]
    private Transform fuseFlamePrefab;

    private Transform[] segments;
    private LevelTimer levelTimer;

    /// <summary>
    /// Checks the neighbours in the order West, North, East, South and returns a fixed world
    /// direction for the first one that has a tile; if none has a tile, forward is used.
    /// </summary>
    private Vector3 GetSpawnDirection()
    {
        var player = GetComponentInParent<Player>();
        var pathfinding = Pathfinding.Instance;
        if (pathfinding.PositionInDirection(player.LevelPosition, eDirection.West) >= 0)
            return Vector3.forward;
        else if (pathfinding.PositionInDirection(player.LevelPosition, eDirection.North) >= 0)
            return Vector3.right;
        else if (pathfinding.PositionInDirection(player.LevelPosition, eDirection.East) >= 0)
            return Vector3.back;
        else if (pathfinding.PositionInDirection(player.LevelPosition, eDirection.South) >= 0)
            return Vector3.left;
        else
            return Vector3.forward;
    }

    /// <summary>
    /// Segments are created without a parent, so they are destroyed here by hand; OnEnable calls
    /// this first to clear any earlier set.
    /// </summary>
    void OnDisable()
    {
        if (segments != null)
        {
            foreach (Transform transform in segments)
            {
                if (transform != null)
                    Destroy(transform.gameObject);
            }
        }
        segments = null;
    }

    void OnEnable()
    {
        OnDisable();

        levelTimer = FindObjectOfType<LevelTimer>();

        Vector3 spawnDirection = GetSpawnDirection();
        // Create our segments
        segments = new Transform[fuseSegments + 1];
        for (int loop = 0; loop < fuseSegments; loop++)
        {
            Transform segment = Instantiate(fuseSegmentPrefab, null, true);
            segment.position = transform.position + segmentOffset + spawnDirection * (initialDistance * loop);
            segments[loop] = segment;
        }

        // flame one
        Transform flame = Instantiate(fuseFlamePrefab, null, true);
        flame.position = transform.position + segmentOffset + flameOffset + spawnDirection * (initialDistance * fuseSegments);
        segments[fuseSegments] = flame;
    }
    void LateUpdate()
    {
        float fusePercent = 1;
        float segmentPercentOf = 1f / segments.Length;
        if (levelTimer != null)
        {
            fusePercent = (levelTimer.GameTimer / levelTimer.MaxTimer);
        }

        // The timer fraction is remapped into the range fuseMinPercent to 1. With a minimum of 0.2
        // and half the time left, 0.2 + 0.5 × 0.8 = 0.6.
        fusePercent = fuseMinPercent + fusePercent * (1 - fuseMinPercent);

        for (int index = 0; index < segments.Length; index++)
        {
            // Base segment must exist
            if (index == 0)
            {
                segments[index].position = transform.position + segmentOffset;
                continue;
            }

            // Final 'flame' segment will be the same
            Vector3 progress = segments[index].position;

            // Calculate distance current segment should be from its parent
            Vector3 parent = segments[index - 1].position;
            progress.y = parent.y;
            float previousMagnitude = (parent - progress).magnitude;
            // Each entry owns a slice of 1 / Length, and Mathf.Lerp clamps its fraction to 0..1.
            // With 4 entries at 0.6, entry 1 gets (0.6 − 0.25) / 0.25 = 1.4, clamped to
            // maxDistance. Entry 2 gets 0.4 of maxDistance, and entry 3 gets a negative value, so
            // 0.
            float targetMagnitude = Mathf.Lerp(0, maxDistance, (fusePercent - (index * segmentPercentOf)) / segmentPercentOf);

            // Entries are only ever pulled closer and never pushed out, so the fuse does not grow
            // back if the percentage rises.
            if (previousMagnitude > targetMagnitude)
                progress = Vector3.MoveTowards(progress, parent, previousMagnitude - targetMagnitude);

            // Update our final 'flame' position
            if (index + 1 == segments.Length)
                progress += flameOffset;

            // Set this new position
            segments[index].position = progress;
        }
    }
}
