/*
 * A teleporter tile that sends a player who walks into it to its linked teleporter, with particles
 * at both ends and a material swap on each. On entry the source calls PrePlayerJump on its
 * partner, which marks the partner as awaiting the player, so the player landing there does not
 * bounce straight back. The partner's next player trigger entry only clears that mark. The link
 * must be set through the serialized field or LinkToTeleporter before use.
 */
using UnityEngine;

public class LevelTeleporter : LevelTile
{
    #region Variables
    [SerializeField]
    private LevelTeleporter _connected;
    [SerializeField]
    private Material _teleport0;
    [SerializeField]
    private Material _teleport1;

    [SerializeField] private ParticleSystem _enterParticles;
    [SerializeField] private ParticleSystem _exitParticles;

    /// <summary>
    /// Set by the partner just before it sends the player here; the next player entry clears it
    /// instead of teleporting again.
    /// </summary>
    private bool _awaitingPlayer;    
    private bool _usingMat0 = false;
    #endregion

    #region Properties
    public ParticleSystem EnterParticles { get { return _enterParticles; } }

    public ParticleSystem ExitParticles { get { return _exitParticles; } }
    /// <summary>
    /// Alternatively switches materials between teleport with player / without player
    /// </summary>
    public void SwitchMaterials()
    {
        // Flips on each call, so the source and the destination each switch once per jump.
        _usingMat0 = !_usingMat0;
        MeshRenderer meshRenderer = GetMeshRenderer();
        meshRenderer.material = _usingMat0 ? _teleport0 : _teleport1;
    }

    public void SetMaterials(Material teleportOnMat, Material teleportOffMat)
    {
        _teleport0 = teleportOnMat;
        _teleport1 = teleportOffMat;
        MeshRenderer meshRenderer = GetMeshRenderer();

        if (meshRenderer != null)
        {
            // Keeps the currently selected slot, so new materials change the look without flipping
            // the state.
            meshRenderer.material = _usingMat0 ? _teleport0 : _teleport1;
        }
    }

    #endregion

    #region Monobehaviour
    private void OnTriggerEnter(Collider collider)
    {
        if (_connected == null)
        {
            Debug.LogError("Level Teleporter must be linked to another teleporter before it can be used.");
            return;
        }

        Player player = collider.GetComponent<Player>();
        if (player != null)
        {
            if (!_awaitingPlayer)
            {
                InstantiateParticles(_enterParticles);

                // Runs before the player is moved, so the partner is already awaiting the player
                // when they arrive.
                _connected.PrePlayerJump();
                SwitchMaterials();
                player.OnTeleportJumpBegin(_connected.LevelPosition);
            }
            else
            {
                _awaitingPlayer = false;
            }
        }
    }
    #endregion

    #region Public Methods
    public GameObject InstantiateParticles(ParticleSystem particles)
    {
        Vector3 position = transform.position;
        // Particles spawn at a fixed world height of 0.4, whatever the tile's own y.
        position.y = 0.4f;
        return Instantiate(particles, position, Quaternion.identity).gameObject;
    }


    public void LinkToTeleporter(LevelTeleporter teleporter)
    {
        _connected = teleporter;
    }

    public void PrePlayerJump()
    {
        InstantiateParticles(_exitParticles);

        _awaitingPlayer = true;
        SwitchMaterials();
    }
    #endregion

    #region Private Methods    

    #endregion
}
