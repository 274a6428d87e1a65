using UnityEngine;

/// <summary>
/// Static fields last across scene loads, so powers earned in one level remain in later ones until
/// the application restarts.
/// </summary>
public static class PlayerStats
{
    public static bool hasQuickFallPower = false; // Pouvoir de chute rapide
    public static bool hasDoubleJump = false;      // Pouvoir de double saut
    public static bool hasWeapon = false;           // Pouvoir pour lancer des noisettes
    public static bool hasHealingPower = false; // Pouvoir de guérison
    public static int currentNuts = 0;             // Nombre de noisettes actuelles
    public static int maxNuts = 5;                  // Nombre maximum de noisettes
    /// <summary>
    /// These health values are separate from the health field in PlayerMovements.
    /// </summary>
    public static float currentHealth = 100f;               // Vie actuelle du joueur
    public static float maxHealth = 100f;
}
