/*
 * Holds a networked mob's health and level. The server starts current health at the maximum, and
 * each synced health change rescales the bar on the first child.
 */
using Mirror;
using UnityEngine;

public class MobStats : NetworkBehaviour
{
    [SyncVar] public int maxHp;
    [SyncVar(hook = nameof(UpdateHpBar))] public int currentHp;

    private Transform hpBarParent;

    public bool IsDead => currentHp <= 0;

    public override void OnStartServer()
    {
        currentHp = maxHp;
    }

    public override void OnStartClient()
    {
        hpBarParent = transform.GetChild(0);
    }

    void UpdateHpBar(int oldHp, int newHp)
    {
        if (hpBarParent != null)
        {
            float percent = (float)newHp / maxHp;
            // Rounds up to a step of 0.0625. For 7 of 20 hp: 0.35/0.0625 = 5.6, ceil gives 6, so
            // the scale is 0.375.
            percent = Mathf.Ceil(percent / 0.0625f) * 0.0625f;
            hpBarParent.localScale = new Vector3(percent, 1f, 1f);
        }
    }

    #region Level

    [SyncVar]
    public int level = 1;

    #endregion
}
