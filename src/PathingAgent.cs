/*
 * Moves a transform along a caller-supplied path of tile indices, using LevelController to convert
 * between tile indices and local positions. ProcessMovement spends a movement distance along the
 * path, possibly passing several tiles in one call. It then writes the tile under the new position
 * into the ILevelPosition. Direction follows the current segment through Pathfinding.Direction,
 * and SetPath can start partway along a path.
 */
using System.Linq;
using UnityEngine;

public class PathingAgent
{
    #region Sibling Class References
    private LevelController levelController;
    private Pathfinding pathfinding;
    #endregion

    #region Private Variables
    private int[] _path;
    private int _index;

    private ILevelPosition _position;
    private Transform _transform;
    #endregion 

    #region Public Properties
    public eDirection Direction { get; private set; }
    #endregion 

    #region Constructor
    public PathingAgent(ILevelPosition position, Transform transform)
    {
        levelController = LevelController.Instance;
        pathfinding = Pathfinding.Instance;

        _position = position;
        _transform = transform;
        _path = null;
        Direction = eDirection.None;
    }
    #endregion 

    #region Public Accessors
    /// <summary>
    /// Example with tiles 1 apart and the agent on path[0]: a movement of 1.5 passes path[0] and
    /// path[1] and ends about halfway to path[2].
    /// </summary>
    public void ProcessMovement(float movement)
    {
        if (!HasPath())
        {
            return;
        }

        int tile = _path[_index];
        Vector3 start = _transform.localPosition;
        Vector3 target = levelController.GetLevelPosition(tile);

        // The floor lets an agent already standing on its target tile advance, and keeps the Lerp
        // from dividing by zero.
        float distance = Mathf.Max(0.001f, Vector3.Distance(start, target));

        while(distance <= movement)
        {
            movement -= distance;
            start = target;
            _index++;

            if (_index < _path.Length)
            {
                tile = _path[_index];
                target = levelController.GetLevelPosition(tile);
                // The same floor as above keeps two equal tiles in a row from making the Lerp
                // below divide by zero.
                distance = Mathf.Max(0.001f, Vector3.Distance(start, target));
                // Taken from the tile just reached, as LevelPosition is only updated after the
                // loop.
                Direction = pathfinding.Direction(_path[_index - 1], tile);
            }
            else
            {
                // At the path's end the agent stops on the last tile and any leftover movement is
                // dropped; the index now equals the length, so HasPath is false.
                movement = 0;
                break;
            }
        }

        _transform.localPosition = Vector3.Lerp(start, target, movement/distance);

        // LevelPosition is recomputed from the new local position, not taken from the path index.
        _position.LevelPosition = levelController.GetPosition(_transform.localPosition);
    }

    #region Path Accessors
    public bool PathContains(int tile)
    {
        return _path == null ? false : _path.Contains(tile);
    }

    public bool HasPath()
    {
        return _path != null && _path.Length > 0 && _index < _path.Length;
    }

    /// <summary>
    /// The index lets a path resume partway along. Direction points from the current LevelPosition
    /// to path[index], which gives None if they are the same tile or not in line. A null path
    /// leaves Direction unchanged.
    /// </summary>
    public void SetPath(int[] path, int index)
    {
        _path = path;
        _index = index;

        if (path != null && index < path.Length)
        {
            Direction = pathfinding.Direction(_position.LevelPosition, path[index]);
        }
    }

    public void SetPath(int[] path)
    {
        SetPath(path, 0);
    }

    public void ClearPath()
    {
        // Direction keeps its last value.
        SetPath(null, 0);
    }   

    public int PathLength()
    {
        return _path == null ? 0 : _path.Length;
    }    

    public int GetPathIndex()
    {
        return _index;
    }

    /// <summary>
    /// Returns the stored array itself, so changes by the caller affect the agent.
    /// </summary>
    public int[] GetPath()
    {
        return _path;
    }
    #endregion
    #endregion 
}
