/*
 * Slides a UI panel in and out when its button is clicked, easing it with SmoothDamp inside a
 * coroutine. Each toggle flips open, calls the OnSlide hook and mirrors the arrow icon.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SlideAway : MonoBehaviour{
    [SerializeField]
    Button slideButton;
    RectTransform trans;
    Vector2 startPos;
    Coroutine slideRoutine;
    [SerializeField]
    Image arrowImage;
    public bool open = true;
    Vector2 slideVel;

    // Start is called before the first frame update
    void Start(){
        trans = GetComponent<RectTransform>();
        slideButton.onClick.AddListener(() => {
        Slide();
    });
    startPos = trans.anchoredPosition;
    }
    public void Slide()
    {
        // Stops a slide that is still running, so two coroutines never fight over
        // anchoredPosition.
        slideRoutine.StopCoroutineIfRunning(this);
        slideRoutine = StartCoroutine(ToggleSlide());
    }
    IEnumerator ToggleSlide(){
        Vector2 endPosition;
        if(open){
           // The panel moves left until only 10 units stay visible. For a width of 200, x becomes
           // -190.
           endPosition = new Vector2(-(trans.sizeDelta.x - 10),trans.anchoredPosition.y);
        }
        else{
            endPosition = startPos;
        }
        open = !open;
        OnSlide(open);
        arrowImage.transform.localScale = new Vector3(open ? -1 : 1, 1, 1);
        // slideVel carries over between slides, so an interrupted slide keeps its momentum.
        while(Vector2.Distance(trans.anchoredPosition,endPosition) > .01f){
            trans.anchoredPosition = Vector2.SmoothDamp(trans.anchoredPosition,endPosition, ref slideVel, .2f);
            yield return null;
        }
    }
    //decide if the object is show or hidden here
    public virtual void OnSlide(bool state){
        
    }
}
