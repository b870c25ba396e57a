/*
 * Base for tutorial panels that have a camera render into a 256×256 texture, which is created in
 * Awake and released in OnDestroy. Enabling the object starts the subclass's ShowTutorial
 * coroutine. Disabling it stops every coroutine on the object and calls ResetTutorial, so each
 * enable replays the tutorial from the start.
 */
using System.Collections;
using UnityEngine;

public abstract class ITutorial : MonoBehaviour
{
    public string Message { get { return message; } }

    public Transform UI { get { return ui; } }

    public RenderTexture RenderTarget { get; private set; }

    [SerializeField]
    private string message;

    [SerializeField]
    private Transform ui;

    [SerializeField]
    private Camera camera;

    protected abstract IEnumerator ShowTutorial();
    
    protected abstract void ResetTutorial();

    protected virtual void Awake()
    {
        RenderTarget = new RenderTexture(256, 256, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
        camera.targetTexture = RenderTarget;
        camera.backgroundColor = new Color32(78, 78, 78, 255);
    }

    private void OnDestroy()
    {
        if (RenderTarget != null)
        {
            RenderTarget.Release();
            Destroy(RenderTarget);
            RenderTarget = null;
            // The camera is detached from the destroyed texture so it no longer draws into it.
            camera.targetTexture = null;
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        ResetTutorial();
    }
    
    private void OnEnable()
    {
        StartCoroutine(ShowTutorial());
    }
}
