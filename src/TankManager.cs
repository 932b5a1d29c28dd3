/*
 * Holds per-tank settings from the inspector plus component references filled in at spawn.
 * GameManager assigns instance and then calls Setup. Setup picks the player or enemy components
 * and paints every child mesh renderer with tankColor. EnableControl and DisableControl toggle
 * those components and do nothing for tanks already destroyed.
 */
using System;
using UnityEngine;

[Serializable]
public class TankManager
{
    public bool isPlayer;
    public GameObject sight;
    public Camera turretCamera;
    public Color tankColor;
    public Transform spawnPoint;
    public float defaultLunchForce;
    [HideInInspector] public GameObject instance;
    [HideInInspector] public TankMovement tankMovement;
    [HideInInspector] public EnemyMovement enemyMovement;
    [HideInInspector] public TankShooting tankShooting;

    /// <summary>
    /// instance must be set before Setup is called. Only a player gets its launch force here;
    /// GameManager.EnhanceEnemy sets the enemy's.
    /// </summary>
    public void Setup()
    {
        var meshRenderers = instance.GetComponentsInChildren<MeshRenderer>();

        if (isPlayer)
        {
            tankMovement = instance.GetComponent<TankMovement>();
            tankShooting = instance.GetComponent<TankShooting>();

            tankMovement.sight = sight;
            tankMovement.turretCamera = turretCamera;
            tankShooting.lunchForce = defaultLunchForce;
        }
        else
        {
            enemyMovement = instance.GetComponent<EnemyMovement>();
        }

        for (var i = 0; i < meshRenderers.Length; i++)
        {
            // Renderer.material gives each renderer its own material instance, so recoloring does
            // not affect other tanks.
            meshRenderers[i].material.color = tankColor;
        }
    }

    public void DisableControl()
    {
        // A tank destroyed during play compares equal to null, so it is skipped.
        if (instance == null)
        {
            return;
        }

        if (isPlayer)
        {
            tankMovement.enabled = false;
            tankShooting.enabled = false;
            sight.SetActive(false);
        }
        else
        {
            enemyMovement.enabled = false;
        }
    }

    public void EnableControl()
    {
        if (instance == null)
        {
            return;
        }

        if (isPlayer)
        {
            tankMovement.enabled = true;
            tankShooting.enabled = true;
            sight.SetActive(true);
        }
        else
        {
            enemyMovement.enabled = true;
        }
    }
}
