/*
 * Makes its text drift upward in a left-right sway while its colour fades to one third opacity
 * over 15 seconds, after which the object destroys itself. It also kills its tweens and removes
 * itself as soon as the MenuManager leaves the main menu state.
 */
using UnityEngine;

public class ZFloating : MonoBehaviour {

    private MenuManager Manager;

    // Use this for initialization
    void Start () {
        // Requires an object named MenuManager with that component; without one, this line throws.
        Manager = GameObject.Find("MenuManager").GetComponent<MenuManager>();
        Go.to(transform, 1.75f, new GoTweenConfig().localPosition(new Vector3(3, transform.localPosition.y + 1, transform.localPosition.z), false).setEaseType(GoEaseType.QuadInOut).onComplete(MoveLeft));
        Go.to(transform.GetComponent<tk2dTextMesh>(), 15.0f, new GoTweenConfig().colorProp("color", new Color(1, 1, 1, 0.33f),false).setEaseType(GoEaseType.QuadInOut).onComplete(Destroy));
    }

    public void MoveLeft(AbstractGoTween tween)
    {
        // Each leg also climbs one local unit, so after the first leg to x = 3, x alternates
        // between -1 and 1 while the text keeps rising.
        Go.to(transform, 2f, new GoTweenConfig().localPosition(new Vector3(-1, transform.localPosition.y + 1, transform.localPosition.z), false).setEaseType(GoEaseType.QuadInOut).onComplete(MoveRight));
    }

    public void MoveRight(AbstractGoTween tween)
    {
        Go.to(transform, 2f, new GoTweenConfig().localPosition(new Vector3(1, transform.localPosition.y + 1, transform.localPosition.z), false).setEaseType(GoEaseType.QuadInOut).onComplete(MoveLeft));
    }

    public void Destroy(AbstractGoTween tween)
    {
        Go.killAllTweensWithTarget(transform);
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update () {
	    if(Manager.MenuState != MenuManager.State.Menu_Main)
        {
            Go.killAllTweensWithTarget(transform);
            Go.killAllTweensWithTarget(transform.GetComponent<tk2dTextMesh>());
            Destroy(gameObject);
        }
	}
}
