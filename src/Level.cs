/*
 * Holds the data of one grid level as a Unity asset: size, floor cells, spawn cells, enemies,
 * objectives, teleporter pairs, triggers and allowed powerups. Cells are flat indices computed as
 * y * width + x. Array properties return clones, so replacing elements of a returned array leaves
 * the asset's arrays unchanged. Coins and ChangeObjectiveData are the members that write to the
 * asset's data, and Time can be replaced by a remote setting.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "level#.asset", menuName = "8BitBomb/Level")]
public class Level : ScriptableObject
{
    /// <summary>
    /// Links two flat cell positions; IsTeleporter matches a cell at either end.
    /// </summary>
    [Serializable]
	public struct TeleporterData
	{
		public int positionA;
		public int positionB;
    }

    /// <summary>
    /// A trigger cell plus the cells that IsMovableTile reports as movable.
    /// </summary>
    [Serializable]
	public struct TriggerData
	{
		public int triggerPosition;
        public int[] positions;
    }

    [SerializeField]
    private int coins;

	[SerializeField]
	private int letters;

	[SerializeField]
	private bool requiresCharacter;

	[SerializeField]
	private string characterID;

	[SerializeField]
	private int width = 7;

	[SerializeField]
	private int height = 7;

	/// <summary>
	/// Lists the indices of floor cells rather than one value per cell; IsFloor searches it, so any
	/// cell not listed is not floor. In a 7 by 7 level, cell (2,3) is index 3*7+2 = 23.
	/// </summary>
	[SerializeField]
	private int[] tiles = new int[0];

	[SerializeField]
	private int[] playerSpawns = new int[0];

	[SerializeField]
	private int[] bitSpawns = new int[0];

	[SerializeField]
	private int[] enemySpawns = new int[0];

	[SerializeField]
	private float time = 30f;
	
	[SerializeField]
	private Enemy[] enemies = new Enemy[0];

	/// <summary>
	/// Defaults to three objective slots.
	/// </summary>
	[SerializeField]
	private ObjectiveData[] levelObjectives = new ObjectiveData[3];

	[SerializeField]
	private TeleporterData[] teleporters = new TeleporterData[0];

    [SerializeField]
    private TriggerData[] triggers = new TriggerData[0];


    [SerializeField]
	private Powerup.ePowerupType[] availablePowerups = new Powerup.ePowerupType[]{
		Powerup.ePowerupType.Score,
		Powerup.ePowerupType.Timer,
		Powerup.ePowerupType.Rage,
		Powerup.ePowerupType.Shield,
		Powerup.ePowerupType.Speed,		
	};

	#region properties
	public int Width { get { return width; } }
	public int Height { get { return height; } }
	public int TilesCount { get { return tiles.Length; } }
	/// <summary>
	/// Clone returns object, so the result is cast back with as.
	/// </summary>
	public int[] Tiles { get { return tiles.Clone() as int[]; } }
	public int[] PlayerSpawns { get { return playerSpawns.Clone() as int[]; } }
	public int[] BitSpawns { get { return bitSpawns.Clone() as int[]; } }
	public TeleporterData[] Teleporters { get { return teleporters.Clone() as TeleporterData[]; } }
    public TriggerData[] Triggers { get { return triggers.Clone() as TriggerData[]; } }
    public Powerup.ePowerupType[] AvailablePowerups { get { return availablePowerups.Clone() as Powerup.ePowerupType[]; } }
	public bool HasTeleporters { get { return teleporters.Length > 0; } }
    public bool HasTriggers { get { return triggers.Length > 0; } }
    public int[] EnemySpawns { get { return enemySpawns.Clone() as int[]; } }
	public Enemy[] Enemies { get { return enemies.Clone() as Enemy[]; } }
	public ObjectiveData[] Objectives { get { return levelObjectives.Clone() as ObjectiveData[]; } }
	public float Time 
	{ 
		get 
		{ 
			// A positive remote value replaces the asset time except in arcade mode; the default 0
			// or a negative value falls back. With a remote value of 45 the time is 45, but in
			// arcade mode it is the asset's own value (30 by default).
			float time = RemoteSettings.GetFloat("LevelTimeOverride", 0);
			if (time > 0 && !UserDetails.ARCADEMODE)
				return time;
			return this.time; 
		}
	}
	public int Letters { get { return letters; } }
    public int Coins { get { return coins; } set { coins = value; } }

    public bool RequiresCharacter { get { return requiresCharacter; } }
	/// <summary>
	/// Gives null when no character is required, even if an ID is stored.
	/// </summary>
	public string CharacterID { get { return requiresCharacter ? characterID : null; } }
	#endregion
	
	#region public
	public ObjectiveData GetObjectiveData(int index)
	{
		// No bounds check; an index outside the array throws IndexOutOfRangeException.
		return levelObjectives[index];
	}

	public bool HasObjective(Objective objectiveType)
	{
		return Array.Exists(levelObjectives, (objective) => {
			return objective.ObjectiveType == objectiveType;
		});
	}

	public void ChangeObjectiveData(Objective objType, float data)
	{
		// Updates every objective of that type, not only the first, and writes into the asset's
		// own array.
		for(int i = 0; i < levelObjectives.Length; i++)
		{
			if(levelObjectives[i].ObjectiveType == objType)
			{
				levelObjectives[i].Data = data;
			}
		}
	}

	public float GetTimeObjectiveValue()
	{
		// Comes from remote settings, with 5 when unset, and does not depend on the level.
		return RemoteSettings.GetFloat("ObjectiveTimeRemaining", 5);
	}


	public bool IsFloor(int position)
	{
		return Array.IndexOf(tiles, position) >= 0;
	}

	public bool IsFloor(int x, int y)
	{
		// x and y are not range checked: with width 7, (7,0) gives index 7, the same as (0,1).
		return IsFloor(y * width + x);
	}

    public bool IsTeleporter(int position)
    {
        return Array.Exists(teleporters, (pair) => {
            return pair.positionA == position || pair.positionB == position;
        });
    }

    public bool IsMovableTile(int position)
    {
        return Array.Exists(triggers, (data) => {
            // True when the cell appears in the positions list of any trigger.
            return Array.Exists(data.positions, (pos) => { return pos == position; });
        });
    }

    public bool IsTrigger(int position)
    {
        return Array.Exists(triggers, (data) => {
            return data.triggerPosition == position;
        });
    }
	#endregion
}
