/*
 * Moves the local player's Rigidbody2D from keyboard input and adds a right-click dash. Update
 * reads input and FixedUpdate applies it as velocity, but only while not dashing, because the dash
 * coroutine sets velocity itself on each physics step. The dash informs the server through CmdDash
 * and CmdEndDash, which set the dashing SyncVar, and RpcDashDir passes the facing flag to the
 * other clients. Space toggles an on-screen stopwatch.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class PlayerMovement : NetworkBehaviour
{
    [SyncVar]
    public float moveSpeed;

    [SyncVar]
    public bool dashing;
    public bool dashRight;

    Rigidbody2D rigid;
    NetworkAnimator anim;
    SpriteRenderer renderer;
    PlayerUIHandler uiHandler;
    Vector2 movementDirection;

    float leeway;
    const float leewayTime = 0.2f;
    bool useLeeway;
    public float dashDistanceModifier = 1f;
    public float dashFramesModifier = 5f;

    private float timer;
    private bool timerOn;

    public override void OnStartLocalPlayer()
    {
        FindObjectOfType<CameraFollow2D>().Setup(this.transform);
        anim = GetComponent<NetworkAnimator>();
        rigid = GetComponent<Rigidbody2D>();
        renderer = transform.Find("PlayerSprite").GetComponent<SpriteRenderer>();
        uiHandler = GetComponent<PlayerUIHandler>();
    }

    void Update()
    {
        if (isLocalPlayer)
        {
            HandleInput();

            // Stopwatch
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // The press that starts the stopwatch resets it to 0; the next press stops it and
                // leaves the reading on screen.
                if (timerOn)
                {
                    timerOn = false;
                }
                else
                {
                    timer = 0.0f;
                    timerOn = true;
                }
            }

            if (timerOn)
            {
                timer += Time.deltaTime;
            }
        }
    }

    // update movement using rigidbody velocity
    void FixedUpdate()
    {
        if (isLocalPlayer)
        {
            Move();
        }
    }

    

    void HandleInput()
    {
        // Leeway negates the issue of the player having to press buttons in perfect sync in order to dash
        if (useLeeway)
        {
            // The clamp makes leeway land exactly on leewayTime, which the Mathf.Approximately
            // check at the end uses to close the window, after about 12 frames at 60 frames per
            // second.
            leeway += Time.deltaTime;
            leeway = Mathf.Clamp(leeway, 0, leewayTime);
        }

        // Input
        if (uiHandler.editingText == false)
        {
            movementDirection = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical")).normalized * moveSpeed;

        }
        else
        {
            // A zero direction here also blocks both dash paths below, since each of them requires
            // movement.
            movementDirection = Vector2.zero;
        }

        // Animations
        if (movementDirection != Vector2.zero)
        {
            anim.animator.SetBool("Moving", true);
        }
        else
        {
            anim.animator.SetBool("Moving", false);
        }

        // Instant
        if (Input.GetMouseButtonDown(1) && uiHandler.overUI == false)
        {
            // Clicking while a direction is held dashes at once; clicking with none opens the
            // leeway window, so a direction pressed within 0.2 s still dashes.
            if (movementDirection != Vector2.zero)
            {
                Dash(new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical")).normalized);
            }
            else
            {
                leeway = 0;
                useLeeway = true;
            }
        }

        // If the dash came within the leeway window, and the player has input a direction
        // Dash in the input direction
        if (useLeeway && movementDirection != Vector2.zero && uiHandler.overUI == false)
        {
            Dash(new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical")).normalized);
            useLeeway = false;
            leeway = 0;
        }

        if (Mathf.Approximately(leeway, leewayTime))
        {
            leeway = 0;
            useLeeway = false;
        }
    }

    private void OnGUI()
    {
        if(isLocalPlayer)
        {
            GUI.Label(new Rect(0, 300, 200, 30), $"Time: {timer}");
        }
    }

    void Dash(Vector2 direction)
    {
        if (dashing) return;

        anim.SetTrigger("Dash");

        Extensions.StopCoroutineIfRunning(dashRoutine, this);
        StartCoroutine(DashRoutine(direction));
        dashing = true;
    }

    // Store original movement input
    // Apply velocity in input * (sin(i) * 0.5 + 0.5) to make dash smooth
    Coroutine dashRoutine;
    IEnumerator DashRoutine(Vector2 direction)
    {
        // dashRight is true for leftward input and false for rightward input, and it copies the
        // sprite's flipX when there is no horizontal input.
        bool right = true;
        if (direction.x == 0) right = renderer.flipX;
        else if (direction.x > 0) right = false;

        dashRight = right;
        CmdDash(right);

        Vector2 dash = direction * moveSpeed;

        // Over 35 physics steps t runs from 0 toward π, so the factor sin(t)*0.5+0.5 starts at
        // 0.5, peaks at 1 near step 17 and ends near 0.55. With moveSpeed 5, the speed goes from
        // 2.5 up to 5 and back.
        var dashFrames = 35;
        for (var i = 0; i < dashFrames; i++)
        {
            float dashRatio = (float)i / dashFrames;
            float dashT = dashRatio * Mathf.PI;
            yield return new WaitForFixedUpdate();
            var sin = Mathf.Sin(dashT) * 0.5f + 0.5f;
            rigid.velocity = dash * sin;
        }

        // Velocity is zeroed and held for one physics step before dashing clears and Move takes
        // over again.
        rigid.velocity = Vector2.zero;
        yield return new WaitForFixedUpdate();
        dashing = false;
        CmdEndDash();
    }

    [Command]
    private void CmdDash(bool right)
    {
        // Setting dashing on the server lets the SyncVar reach the other clients, and the RPC then
        // gives them the direction.
        dashing = true;
        RpcDashDir(right);
    }

    [ClientRpc]
    private void RpcDashDir(bool dashDir)
    {
        if (isLocalPlayer) return;
        dashRight = dashDir;
    }

    [Command]
    private void CmdEndDash()
    {
        dashing = false;
    }

    void Move()
    {
        if(dashing == false)
            rigid.velocity = movementDirection;
    }
}
