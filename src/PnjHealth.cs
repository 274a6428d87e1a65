using UnityEngine;

/// <summary>
/// Health of the enemy PNJ: each hit lowers it, and at zero or below the PNJ is removed, which also
/// stops its PnjAttack.
/// </summary>
public class PnjHealth : MonoBehaviour
{
    public float health = 100f; // Vie du PNJ

    public void TakeDamage(float damage)
    {
        health -= damage;

        if (health <= 0)
        {
            Debug.Log("Le PNJ ennemi est vaincu !");
            Destroy(gameObject); // Retire le PNJ et arrête son attaque
        }
    }
}
