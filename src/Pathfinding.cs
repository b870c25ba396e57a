/*
 * A singleton that mirrors the current level as a walkability grid of Width*Height bools, indexed
 * y*Width + x, and answers movement queries on it. It rebuilds the grid when LevelController
 * raises OnLevelSpawning and clears it on OnLevelDespawning. When a movable tile changes state, it
 * flips that single cell and passes the change on through OnPathStateChange. Queries return None,
 * emptyPath or emptyPosition while no level is loaded or when the start cell is off the grid or
 * not walkable. PathToPositionAgainstPlayer runs the path search with the player's cell blocked
 * for the search only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Pathfinding
{
    #region Constants
    /// <summary>
    /// One shared zero-length result; every caller that gets it holds the same array.
    /// </summary>
    public static readonly int[] emptyPath = new int[0];
    public static readonly eDirection[] AllDirections = { eDirection.North, eDirection.East, eDirection.South, eDirection.West };

    /// <summary>
    /// Marks "no tile"; it is also the parent of the start tile in PathToPosition, which ends the
    /// backward walk there.
    /// </summary>
    public const int emptyPosition = -1;
    #endregion

    #region Singleton
    public static readonly Pathfinding Instance = new Pathfinding();

    private Pathfinding()
    {
        LevelController.OnLevelDespawning += OnLevelDespawning;
        LevelController.OnLevelSpawning += OnLevelSpawning;
        LevelMovableTile.OnMovableTileStateChange += OnMovableTileStateChange;
        // Picks up a level that was already loaded before the singleton was first used.
        OnLevelSpawning();
    }

    ~Pathfinding()
    {
        LevelController.OnLevelDespawning -= OnLevelDespawning;
        LevelController.OnLevelSpawning -= OnLevelSpawning;
        LevelMovableTile.OnMovableTileStateChange -= OnMovableTileStateChange;
    }
    #endregion

    #region Public Variables
    /// <summary>
    /// Raised with the cell index and its new walkability.
    /// </summary>
    public Action<int, bool> OnPathStateChange;
    #endregion

    #region Private Variables
    /// <summary>
    /// True means walkable; the index is y*Width + x.
    /// </summary>
    private bool[] grid;
    private Level level;
    #endregion

    #region Event Listeners
    private void OnMovableTileStateChange(LevelMovableTile tile)
    {
        if (tile == null)
        {
            return;
        }

        if (grid == null)
        {
            return;
        }

        int index = tile.LevelPosition;
        // A tile that is out has been lowered, so its cell stops being walkable. The event is
        // raised after IsOut has flipped, so this reads the new state.
        grid[index] = !tile.IsOut;

        if (OnPathStateChange != null)
        {
            OnPathStateChange(index, grid[index]);
        }
    }
    #endregion

    #region Public Static
    /// <summary>
    /// Gives the compass direction between two walkable cells in the same row or column, however
    /// far apart and whatever lies between; other pairs give None. With Width 5, from 7 (x2, y1) to
    /// 17 (x2, y3) is South.
    /// </summary>
    public eDirection Direction(int fromPosition, int toPosition)
    {
        if (level == null || grid == null)
        {
            return eDirection.None;
        }

        if (fromPosition < 0 || fromPosition >= grid.Length || !grid[fromPosition])
        {
            return eDirection.None;
        }

        if (toPosition < 0 || toPosition >= grid.Length || !grid[toPosition])
        {
            return eDirection.None;
        }

        int fromX = fromPosition % level.Width;
        int fromY = fromPosition / level.Width;

        int toX = toPosition % level.Width;
        int toY = toPosition / level.Width;

        if (fromX == toX && fromY == toY)
        {
            return eDirection.None;
        }

        // y grows southward: North means a smaller y, matching the steps in PathInDirection.
        if (fromX == toX)
        {
            return fromY < toY ? eDirection.South : eDirection.North;
        }
        else if (fromY == toY)
        {
            return fromX < toX ? eDirection.East : eDirection.West;
        }

        return eDirection.None;
    }

    /// <summary>
    /// North maps to +x, East to -z, South to -x and West to +z; None gives a zero vector.
    /// </summary>
    public static Vector3 DirectionVector(eDirection direction)
    {
        switch (direction)
        {
            case eDirection.North: return new Vector3(1, 0, 0);
            case eDirection.East: return new Vector3(0, 0, -1);
            case eDirection.South: return new Vector3(-1, 0, 0);
            case eDirection.West: return new Vector3(0, 0, 1);
            default: return Vector3.zero;
        }
    }
    #endregion

    #region Public Accessors
    /// <summary>
    /// Walks from the start one cell at a time until it leaves the grid or meets an unwalkable
    /// cell; the result includes the start. With Width 4, start 5 (x1, y1), going East over
    /// walkable 6 and 7 gives [5, 6, 7], stopping at x = 4.
    /// </summary>
    public int[] PathInDirection(int fromPosition, eDirection direction)
    {
        if (level == null || grid == null)
        {
            return emptyPath;
        }

        if (fromPosition < 0 || fromPosition >= grid.Length || !grid[fromPosition])
        {
            return emptyPath;
        }

        // With None the loop would never move or stop, so the start alone is returned.
        if (direction == eDirection.None)
        {
            return new[] { fromPosition };
        }

        // Capacity for the longest possible straight line.
        List<int> path = new List<int>(Mathf.Max(level.Width, level.Height));
        path.Add(fromPosition);

        int x = fromPosition % level.Width;
        int y = fromPosition / level.Width;

        while(true)
        {
            switch (direction)
            {
                case eDirection.North:
                    y--;
                    break;
                case eDirection.East:
                    x++;
                    break;
                case eDirection.South:
                    y++;
                    break;
                case eDirection.West:
                    x--;
                    break;
            }

            if (x < 0 || x >= level.Width)
            {
                break;
            }

            if (y < 0 || y >= level.Height)
            {
                break;
            }

            int i = (y*level.Width + x);
            if (!grid[i])
            {
                break;
            }

            path.Add(i);
        }

        return path.ToArray();
    }

    /// <summary>
    /// Greedy best-first search: each reached cell records its parent, its step count and its
    /// squared distance to the target. The search stops as soon as the target has been reached from
    /// any cell, so the returned path need not be the shortest. The path runs from start to target,
    /// with both ends included.
    /// </summary>
    public int[] PathToPosition(int fromPosition, int toPosition)
    {
        if (level == null || grid == null)
        {
            return emptyPath;
        }

        if (fromPosition < 0 || fromPosition >= grid.Length || !grid[fromPosition])
        {
            return emptyPath;
        }

        if (toPosition < 0 || toPosition >= grid.Length || !grid[toPosition])
        {
            return emptyPath;
        }

        // A local copy, so reordering it below leaves the shared AllDirections untouched.
        eDirection[] directions = {eDirection.North, eDirection.East, eDirection.South, eDirection.West};

        Vector2 target = new Vector2(toPosition % level.Width, toPosition / level.Width);

        // One record per cell, null until the cell is first reached.
        PathfindingTile[] tiles = new PathfindingTile[grid.Length];

        List<int> open = new List<int>(level.TilesCount);

        // Skips cells that are off the grid or not walkable. A new cell is opened with its
        // distance. An open cell reached again takes the new parent only if it has fewer steps. A
        // closed cell is left as it is.
        Action<int, int, int, int> setAsOpen = (parent, step, x, y) =>
        {
            if (x < 0 || x >= level.Width)
            {
                return;
            }

            if (y < 0 || y >= level.Height)
            {
                return;
            }

            int i = (y*level.Width + x);

            if (!grid[i])
            {
                return;
            }

            PathfindingTile tile = tiles[i];
            if (tile == null)
            {
                // Squared distance orders cells the same way as true distance without needing a
                // square root.
                tiles[i] = new PathfindingTile
                {
                    state = PathfindingTile.eState.Open,
                    parent = parent,
                    position = i,
                    step = step,
                    distance = Vector2.SqrMagnitude(target - new Vector2(x, y)),
                };
                open.Add(i);
            }
            else if (tile.state == PathfindingTile.eState.Open)
            {
                if (step < tile.step)
                {
                    tile.parent = parent;
                    tile.step = step;
                }
            }
        };

        // The start gets parent emptyPosition and step 0.
        setAsOpen(emptyPosition, 0, fromPosition % level.Width, fromPosition / level.Width);

        while(open.Count > 0)
        {
            // Takes the last entry, which after the sort below is the one nearest the target.
            int index = open[open.Count - 1];
            open.RemoveAt(open.Count - 1);

            PathfindingTile tile = tiles[index];
            tile.state = PathfindingTile.eState.Closed;

            int nextStep = tile.step + 1;

            directions.Shuffle();

            int tileX = index % level.Width;
            int tileY = index / level.Width;

            for (int i = 0; i < directions.Length; i++)
            {
                switch (directions[i])
                {
                    case eDirection.North:
                        setAsOpen(index, nextStep, tileX, tileY - 1);
                        break;
                    case eDirection.East:
                        setAsOpen(index, nextStep, tileX + 1, tileY);
                        break;
                    case eDirection.South:
                        setAsOpen(index, nextStep, tileX, tileY + 1);
                        break;
                    case eDirection.West:
                        setAsOpen(index, nextStep, tileX - 1, tileY);
                        break;
                }
            }

            // Once the target has been opened its parent chain is complete, so the search ends
            // here.
            if (tiles[toPosition] != null)
            {
                break;
            }

            // Sorted by descending distance (b against a), so the nearest is last; distances 9, 1,
            // 4 become 9, 4, 1 and the cell at 1 is expanded next.
            open.Sort((a, b) => tiles[b].distance.CompareTo(tiles[a].distance));
        }

        // The open list ran out without reaching the target, so the two cells are not connected.
        if (tiles[toPosition] == null)
        {
            return emptyPath;
        }

        //Clear the list, and rebuild the path backwards
        open.Clear();
        // Reuses the open list as a buffer: parents are followed from the target back to the
        // start, and the list is then reversed.
        open.Add(toPosition);

        PathfindingTile currentStep = tiles[toPosition];
        while(currentStep.parent >= 0)
        {
            open.Add(currentStep.parent);
            currentStep = tiles[currentStep.parent];
        }

        //Reverse the list.
        open.Reverse();

        return open.ToArray();
    }

    /// <summary>
    /// Gives the neighbouring cell in a direction, or emptyPosition if it is off the grid or not
    /// walkable. Direction None returns fromPosition itself.
    /// </summary>
    public int PositionInDirection(int fromPosition, eDirection direction)
    {
        if (level == null || grid == null)
        {
            return emptyPosition;
        }

        if (fromPosition < 0 || fromPosition >= grid.Length || !grid[fromPosition])
        {
            return emptyPosition;
        }

        int fromX = fromPosition % level.Width;
        int fromY = fromPosition / level.Width;

        switch (direction)
        {
            case eDirection.North:
                fromY--;
                break;
            case eDirection.East:
                fromX++;
                break;
            case eDirection.South:
                fromY++;
                break;
            case eDirection.West:
                fromX--;
                break;
        }

        if (fromX < 0 || fromX >= level.Width || fromY < 0 || fromY >= level.Height)
        {
            return emptyPosition;
        }

        int position = (fromY * level.Width + fromX);
        if (!grid[position])
        {
            return emptyPosition;
        }

        return position;
    }

    /// <summary>
    /// Blocks the player's cell for one search and restores it afterward. With no controller, no
    /// player or a player position of -1, it falls back to the plain search. If the player stands
    /// on the start or the target, the result is emptyPath.
    /// </summary>
    public int[] PathToPositionAgainstPlayer(int fromPosition, int toPosition)
    {
        if (level == null || grid == null)
        {
            return emptyPath;
        }

        Player player = null;
        if (LevelController.Instance != null)
            player = LevelController.Instance.Player;
        if (player == null || player.LevelPosition == -1)
        {
            return PathToPosition(fromPosition, toPosition);
        }

        int position = player.LevelPosition;

        // Saves the cell's actual value, so a cell that was already unwalkable is not made
        // walkable on restore.
        bool playerState = grid[position];
        grid[position] = false;
        int[] path = PathToPosition(fromPosition, toPosition);
        grid[position] = playerState;

        return path;
    }

    public bool TileInDirectionExists(int position, eDirection direction)
    {
        return PositionInDirection(position, direction) != emptyPosition;
    }

    /// <summary>
    /// Results follow AllDirections order: North, East, South, West.
    /// </summary>
    public List<eDirection> GetAvailableDirections(int position)
    {
        List<eDirection> availableDirections = new List<eDirection>();
        foreach(eDirection direction in AllDirections)
        {
            if (TileInDirectionExists(position, direction))
            {
                availableDirections.Add(direction);
            }
        }

        return availableDirections;
    }
    #endregion

    #region Level Listeners
    private void OnLevelDespawning()
    {
        grid = null;
        level = null;
    }

    /// <summary>
    /// Rebuilds an all-false grid and marks each index listed in level.Tiles as walkable; with no
    /// controller or no level, it clears state as on despawn.
    /// </summary>
    private void OnLevelSpawning()
    {
        LevelController levelController = LevelController.Instance;

        if (levelController == null || levelController.CurrentLevel == null)
        {
            OnLevelDespawning();
            return;
        }

        level = levelController.CurrentLevel;

        int[] serializedGrid = level.Tiles;

        grid = new bool[level.Width*level.Height];
        for (int i = 0; i < serializedGrid.Length; i++)
        {
            grid[serializedGrid[i]] = true;
        }
    }

    #endregion

    #region Private Class

    /// <summary>
    /// The per-cell search record used by PathToPosition; position and step are the cell index and
    /// its move count from the start.
    /// </summary>
    private class PathfindingTile
    {
        public enum eState : int
        {
            None = 0,
            Open,
            Closed,
        }

        public eState state;
        public int parent;

        public int position;
        public int step;
        public float distance;
    }
    #endregion
}
