/*
 * Aims and fires a player's weapon over Mirror networking. Every client draws each player's synced
 * aim, snapped to 11.25-degree steps, to rotate, flip and layer the weapon and player sprites. The
 * owning client turns the mouse position into an angle, sends it to the server at most once per
 * syncInterval, and asks the server to shoot through CmdShoot. The server checks dash, weapon and
 * its own cooldown again, clamps the muzzle point, adds spread, rolls damage and spawns the
 * projectile. RpcShoot then plays the shot on all clients. The drawing code relies on the
 * references that OnStartClient finds.
 */
using Mirror;
using System;
using UnityEngine;

[RequireComponent(typeof(Shooting))]
public class PlayerShooting : NetworkBehaviour
{
    /// <summary>
    /// Aim angle in degrees, 0 to 360. The owner writes it locally in RotateWeapon, the server
    /// writes it in CmdUpdateRotation, and as a SyncVar the server's value reaches the other
    /// clients.
    /// </summary>
    [SerializeField, SyncVar] float weaponRotation;
    Transform weaponParent;
    SpriteRenderer weaponRenderer;
    SpriteRenderer playerRenderer;
    [SerializeField] GameObject shotPrefab;
    [SerializeField] AudioSource weaponAudio;

    /// <summary>
    /// Seconds until the next shot. The owning client and the server each count down and check
    /// their own copy.
    /// </summary>
    float weaponCD;
    float snappedAngle;
    /// <summary>
    /// Set in OnStartClient so the drawing block in Update runs only after weaponParent and the
    /// renderers have been looked up.
    /// </summary>
    bool setup;
    [SerializeField] int layerBehind;
    [SerializeField] int layerInfront;

    [SerializeField] Animator weaponAnimator;

    PlayerMovement movement;
    PlayerCombat combat;
    PlayerStats stats;
    PlayerUIHandler ui;
    PlayerInventory inv;
    Shooting shooting;

    /// <summary>
    /// Created only in OnStartServer, and used only for the damage roll in CmdShoot.
    /// </summary>
    System.Random r;

    /// <summary>
    /// 360 / 11.25 gives 32 distinct aim directions.
    /// </summary>
    const float angleSnapping = 11.25f;

    float lastRotSync;
    /// <summary>
    /// Window of 0.2 seconds after an accepted click. While it is open, holding the button sends
    /// CmdShoot every frame, whatever the client cooldown; the server rejects any that arrive while
    /// its own cooldown runs.
    /// </summary>
    float extraShootTime;

    /// <summary>
    /// Finds children by the exact names "WeaponParent" and "PlayerSprite". The next lines fail if
    /// either child is missing.
    /// </summary>
    public override void OnStartClient()
    {
        weaponParent = transform.Find("WeaponParent");
        playerRenderer = transform.Find("PlayerSprite").GetComponent<SpriteRenderer>();
        weaponAnimator = weaponParent.GetComponentInChildren<Animator>();
        weaponRenderer = weaponParent.GetComponentInChildren<SpriteRenderer>();
        inv = GetComponent<PlayerInventory>();
        setup = true;
    }
    /// <summary>
    /// combat and ui are only fetched for the local player, and Update reads them only past its
    /// isLocalPlayer check.
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        combat = GetComponent<PlayerCombat>();
        ui = GetComponent<PlayerUIHandler>();
    }
    public override void OnStartServer()
    {
        r = new System.Random();
        weaponParent = transform.Find("WeaponParent");
        shooting = GetComponent<Shooting>();
        combat = GetComponent<PlayerCombat>();
        inv = GetComponent<PlayerInventory>();
    }
    private void Awake()
    {
        movement = GetComponent<PlayerMovement>();
        stats = GetComponent<PlayerStats>();
    }
    private void Update()
    {
        // Every client draws each player's synced aim; only the local player reads the mouse, syncs
        // the aim and fires.
        if (!isClient)
            return;

        if (stats.HasWeaponEquipped)
        {
            ShowWeapon();
        }
        else
        {
            HideWeapon();
        }

        if (isLocalPlayer)
            RotateWeapon();

        if (isClient && setup)
        {
            var angle = weaponRotation;

            // roundToX rounds up, so 100 becomes ceil(8.89) * 11.25 = 101.25.
            angle = roundToX(angle, angleSnapping);

            weaponParent.localRotation = Quaternion.Euler(0f, 0f, angle);

            snappedAngle = angle;

            // While dashing, the player faces the dash direction and the weapon is hidden. The
            // return also skips rotation sync and firing for the rest of the frame.
            if (movement.dashing)
            {
                playerRenderer.flipX = movement.dashRight;
                if (stats.HasWeaponEquipped)
                    weaponRenderer.enabled = false;
                return;
            }
            else
            {
                if (stats.HasWeaponEquipped)
                    weaponRenderer.enabled = true;

                // Angles strictly between 90 and 270 aim into the left half, so both sprites are
                // mirrored. 90, 270, 0 and 360 count as the right half.
                if (snappedAngle > 90 && snappedAngle < 270)
                {
                    weaponRenderer.flipY = true;
                    playerRenderer.flipX = true;
                }
                else
                {
                    weaponRenderer.flipY = false;
                    playerRenderer.flipX = false;
                }

                // Angles strictly between 180 and 360 aim downward on screen, so the weapon sorts
                // in front of the player; upward aims sort behind.
                if (snappedAngle > 180 && snappedAngle < 360)
                {
                    weaponRenderer.sortingOrder = layerInfront;
                }
                else
                {
                    weaponRenderer.sortingOrder = layerBehind;
                }
            }
        }

        if (!isLocalPlayer)
            return;

        // Throttles the command to the NetworkBehaviour's syncInterval instead of sending every
        // frame.
        if (Time.time - lastRotSync >= syncInterval)
        {
            CmdUpdateRotation(weaponRotation);
            lastRotSync = Time.time;
        }

        // A new shot needs the button held, the cooldown expired, no dash and no item drag. Over
        // UI it is allowed only if the attack started earlier and is still held.
        if (Input.GetMouseButton(0) && weaponCD <= 0 && !movement.dashing && (!ui.overUI || ui.holdingDownAttack) && !ui.draggingItem && combat.HasWeaponEquipped)
        {
            Vector2 direction = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition) - (Vector2)transform.position;
            // A zero vector is skipped because normalizing it on the server would give no
            // direction.
            if (direction != Vector2.zero)
            {
                CmdShoot(CalculateEndOfWeapon(), direction);
                extraShootTime = 0.2f;
                // AttackSpeed is used directly as the cooldown in seconds, since FixedUpdate
                // subtracts time from it.
                weaponCD = stats.AttackSpeed;
                ui.holdingDownAttack = true;
            }
        }

        if (Input.GetMouseButton(0) && extraShootTime > 0)
        {
            Vector2 direction = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition) - (Vector2)transform.position;
            if (direction != Vector2.zero)
            {
                CmdShoot(CalculateEndOfWeapon(), direction);
            }
        }
        
        // Releasing the button ends the held attack, so clicks over UI stop firing again.
        if (Input.GetMouseButtonUp(0))
        {
            ui.holdingDownAttack = false;
        }
    }

    internal void HideWeapon()
    {
        weaponRenderer.enabled = false;
    }

    internal void ShowWeapon()
    {
        weaponRenderer.enabled = true;
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime returns the fixed timestep. Both timers stop at 0 instead
    /// of going negative.
    /// </summary>
    private void FixedUpdate()
    {
        if (isLocalPlayer)
        {
            if (extraShootTime > 0)
                extraShootTime = extraShootTime - Time.deltaTime;
            else
                extraShootTime = 0;
        }

        if (weaponCD > 0)
            weaponCD = weaponCD - Time.deltaTime;
        else
            weaponCD = 0;
    }

    /// <summary>
    /// Muzzle point 1.5 units from weaponParent along the snapped angle. For example, 90 degrees
    /// gives weaponParent.position + (0, 1.5).
    /// </summary>
    public Vector2 CalculateEndOfWeapon()
    {
        var angle = snappedAngle;
        var rotation = Quaternion.Euler(0f, 0f, angle);
        var offset = (Vector2)(rotation * new Vector2(1.5f, 0f));
        return offset + (Vector2)weaponParent.position;
    }

    float roundToX(float current, float x)
    {
        return Mathf.Ceil(current / x) * x;
    }

    #region rotations
    [Command]
    void CmdUpdateRotation(float rot)
    {
        weaponRotation = rot;
    }


    /// <summary>
    /// The server repeats the dash, weapon and cooldown checks because only its own state decides
    /// whether a shot happens.
    /// </summary>
    [Command]
    void CmdShoot(Vector2 position, Vector2 direction)
    {
        if (movement.dashing || !combat.HasWeaponEquipped)
            return;

        if (weaponCD > 0)
            return;
        
        var weaponOrigin = (Vector2)weaponParent.position;
        // Pulls the client-sent point to at most 1.5 units from the weapon, the same radius
        // CalculateEndOfWeapon uses. A point 3 units out moves back to 1.5 along the same line.
        position = weaponOrigin + Vector2.ClampMagnitude(position - weaponOrigin, 1.5f);

        var directionNormalized = direction.normalized;
        // Adds up to 5 degrees of spread either way, using Unity's shared random source rather
        // than r.
        directionNormalized = (Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-5f, 5f)) * directionNormalized);
        
        int damage = inv.GetEquippedItem(Item.SlotEquipable.Mainhand, out _).stats.attackStat;
        // Rolls an integer from 1 to attackStat. With accuracy 2 the exponent is 0.5, so a uniform
        // draw of 0.25 becomes 0.5; for attackStat 10 that gives 1 + 10 * 0.5 = 6. Higher accuracy
        // pushes rolls toward the maximum.
        damage = r.WeightedRandomNumber(1f, damage, 1f / stats.accuracy);

        // Speed 10, hitting enemies only, tagged with the shooter's connection.
        shooting.ShootProjectile(position, directionNormalized, 10f, 0, damage, Projectile.HitFlags.Enemies, connectionToClient);

        // Restarts the server's cooldown before RpcShoot triggers the animation and sound on every
        // client.
        weaponCD = stats.AttackSpeed;
        RpcShoot(weaponCD);
    }

    [ClientRpc]
    void RpcShoot(float cd)
    {
        weaponAnimator.SetTrigger("Shoot");
        weaponAudio.Play();
    }

    /// <summary>
    /// Negating both components and adding 180 maps Atan2 into 0 to 360. The mouse straight above
    /// gives Atan2(-y, 0) = -90, so the result is 90.
    /// </summary>
    void RotateWeapon()
    {
        Vector2 mouseOnScreen = Input.mousePosition;
        Vector2 positionOnScreen = Camera.main.WorldToScreenPoint(transform.position);

        mouseOnScreen.x = mouseOnScreen.x - positionOnScreen.x;
        mouseOnScreen.y = mouseOnScreen.y - positionOnScreen.y;

        float angle = Mathf.Atan2(-mouseOnScreen.y, -mouseOnScreen.x) * Mathf.Rad2Deg;
        angle += 180f;

        weaponRotation = angle;
    }
    #endregion
}
