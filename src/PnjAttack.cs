using UnityEngine;

/// <summary>
/// Spawns a wind prefab every ventCooldown seconds of scaled time, starting on the first frame
/// because nextVentTime begins at zero.
/// </summary>
public class PnjAttack : MonoBehaviour
{
    public GameObject ventPrefab; // Prefab du vent
    public Transform ventSpawnPoint; // Point où le vent se forme
    public float ventCooldown = 2f; // Temps entre deux attaques du vent
    private float nextVentTime; // Moment où le prochain vent pourra être lancé

    void Update()
    {
        // When paused, Time.time stops too, so no attacks spawn.
        if (Time.time >= nextVentTime)
        {
            LaunchVentAttack();
            nextVentTime = Time.time + ventCooldown;
        }
    }

    void LaunchVentAttack()
    {
        Instantiate(ventPrefab, ventSpawnPoint.position, Quaternion.identity);
    }
}
