/*
 * Shows one tutorial's message, a next or close icon, and its render target texture. Click
 * forwards the press to whatever subscribed to OnClick.
 */
using System;
using UnityEngine;

public class TutorialPanel : MonoBehaviour {
    [SerializeField] tk2dTextMesh message;
    [SerializeField] MeshRenderer renderPlane;
    [SerializeField] tk2dSprite buttonIcon;

    public event Action OnClick;

    public void Click() {
        if(OnClick != null) {
            OnClick();
        }
    }

    public void SetTutorial(ITutorial tutorial, bool isLast) {
        message.text = tutorial.Message;
        buttonIcon.SetSprite(isLast ? "Close_Icon" : "NextMap_Icon");

        // A property block sets the texture on this renderer alone, without changing its shared
        // material.
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetTexture("_MainTex", tutorial.RenderTarget);
        renderPlane.SetPropertyBlock(block);
    }
}
