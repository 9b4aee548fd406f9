/*
 * Shows an API-server light that appears while the server is live and flashes on each API request.
 * Server-live events show or hide activeParent. Request events set the light to activeColor and
 * fade it to inactiveColor over tweenTime. Both paths share colorTween, so a running fade can be
 * stopped first.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using DG.Tweening;


public class APIStatusIndicator : MonoBehaviour, IEventResponder {
    [SerializeField] GameObject activeParent;

    [SerializeField] Image lightImage;
    [SerializeField] Color activeColor = Color.black;
    [SerializeField] Color inactiveColor = Color.black;
    [SerializeField] float tweenTime;

    Tween colorTween;

    public void Start() {
        EventsManager.Instance.RegisterResponder(this);
        activeParent.SetActive(false);
    }

    public void OnDestroy() {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void HandleEvent(BaseEvent baseEvent) {
        if (baseEvent is UIEvent_APIServerLiveChanged serverLiveChange) {
            if (serverLiveChange.apiServerLive) {
                activeParent.SetActive(true);
                lightImage.color = inactiveColor;
                if (colorTween != null) {
                    colorTween.Kill();
                    colorTween = null;
                }
            }
            else {
                activeParent.SetActive(false);

            }
        }
        else if (baseEvent is UIEvent_APIRequestRecieved apiRequest) {
            // Killing the old fade first lets a rapid request restart from full activeColor rather
            // than leave two tweens driving one colour.
            if (colorTween != null) {
                colorTween.Kill();
                colorTween = null;
            }
            lightImage.color = activeColor;
            colorTween = lightImage.DOColor(inactiveColor, tweenTime).SetEase(Ease.OutQuad);
        }

    }


}
