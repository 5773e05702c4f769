using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class PlayerInteraction : NetworkBehaviour
{
    private Vector2 mousePosition;

    float lastMouseTime;
    private GameObject toInteract; 

    private void Update()
    {
        if (isLocalPlayer)
        {
            // Sends the mouse position at most once per syncInterval, not once per frame.
            if (Time.time - lastMouseTime >= syncInterval)
            {
                CmdUpdateMouse(Camera.main.ScreenToWorldPoint(Input.mousePosition));
                lastMouseTime = Time.time;
            }

            CheckInteraction();

            //If we are above a colliders that we can Interact withh, press "E" to interact with it
            if(toInteract && Input.GetKeyDown(KeyCode.E))
            {
                CmdInteract(toInteract);
            }
        }
    }

    [Command]
    private void CmdUpdateMouse(Vector2 pos)
    {
        mousePosition = pos;
    }

    /// <summary>
    /// Called everyframe. Updates the IInteract component of the Gameobject that the player is looking at
    /// </summary>
    private void CheckInteraction()
    {
        Vector2 mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // Beyond 3 units from the player nothing can be hovered, so any current target is
        // unhovered and cleared.
        if(Vector2.Distance(mouseWorldPosition, transform.position) > 3)
        {
            if(toInteract != null)
            {
                toInteract.GetComponent<IInteractable>().UnHover(this);
            }
            toInteract = null;
            return;
        }

        //All colliders that the mouse is ontop of that are within a 1.5f x 1.5f box
        Collider2D[] colliders = Physics2D.OverlapBoxAll(mouseWorldPosition, new Vector2(1.5f, 1.5f), 0);
        List<GameObject> interactables = new List<GameObject>();

        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].gameObject.TryGetComponent<IInteractable>(out var interact))
            {
                interactables.Add(colliders[i].gameObject);
            }
        }

        GameObject closest = ClosestToPosition(mouseWorldPosition, interactables);


        if (closest)
        {
            // UnHover fires only when the target changes. Hover below runs every frame while the
            // same object stays closest.
            if(toInteract != null && closest != toInteract)
            {
                //new hover
                toInteract.GetComponent<IInteractable>().UnHover(this);
            }

            toInteract = closest;
            toInteract.GetComponent<IInteractable>().Hover(this);
            return;
        }
        else
        {
            if (toInteract != null)
            {
                
                toInteract.GetComponent<IInteractable>().UnHover(this);
            }
            toInteract = null;
        }

    }

    /// <summary>
    /// Returns te closest gameobject given a Vector2 position and a list of GameObjects
    /// </summary>
    /// <param name="position"></param>
    /// <param name="toCheck"></param>
    /// <returns></returns>
    private GameObject ClosestToPosition(Vector2 position, List<GameObject> toCheck)
    {
        float dist = float.MaxValue;
        GameObject closest = null;

        foreach(GameObject go in toCheck)
        {
            float curr = Vector2.Distance(position, go.transform.position);

            // Strict less-than means that on a tie the first object in collider order wins.
            if(curr < dist)
            {
                dist = curr;
                closest = go;
            }
        }

        return closest;
    }

    /// <summary>
    /// Called by the Client when he presses "E" on a gameObject. Calls Interact on the server and the Interact function defined in IInteract should always check if 
    /// the player can interact with such an interactable (if the player has enough stamina, health, items etc)
    /// </summary>
    /// <param name="toInteract"></param>
    [Command]
    private void CmdInteract(GameObject toInteract)
    {
        // Mirror resolves the GameObject argument through its network identity, so it can arrive
        // as null on the server.
        if (toInteract == null)
        {
            return;
        }

        // Only the component's presence is checked here. Whether the player may interact is left
        // to Interact.
        if (toInteract.TryGetComponent<IInteractable>(out var interactable))
        {
            interactable.Interact(this);
        }
    }

    


}
