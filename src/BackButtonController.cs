/*
 * Keeps a list of back-button handlers. When Escape is pressed, it offers the press to them newest
 * first until one returns true.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackButtonController : MonoBehaviour
{
    private static BackButtonController _instance;
    private readonly List<IBackButtonHandler> handlers =
        new List<IBackButtonHandler>();

    public static BackButtonController Instance
    {
        get
        {
            // Found lazily on first use and cached; the static Add and Remove calls go through it.
            return _instance != null ?
                _instance : (_instance = FindObjectOfType<BackButtonController>());
        }
    }

    public static void AddHandler(IBackButtonHandler handler)
    {
        if (Instance.handlers.Contains(handler))
            return;
        Instance.handlers.Add(handler);
    }

    public static void RemoveHandler(IBackButtonHandler handler)
    {
        Instance.handlers.Remove(handler);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            for (var i = handlers.Count; i-- > 0;)
                if (handlers[i].OnBackButton())
                    break;
    }
}
