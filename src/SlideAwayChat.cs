/*
 * Overrides the slide hook with no action, so the panel only moves.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlideAwayChat : SlideAway{
    public override void OnSlide(bool state){
    }
}
