/*
 * Controls the player in each level scene and also runs that level's scoring, power exchange, win
 * and health display. Update calls its steps in a fixed order every frame: move, jump with gravity
 * tweaks, quick fall, nut throw, power exchange, camera follow, then health bar. Trigger contacts
 * count collectibles. Once every item tagged at start is taken, the PNJ appears and each E press
 * grants a power into the static PlayerStats, which outlives scene loads. Touching the freed PNJ
 * wins and loads the next level two seconds later.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerMovements : MonoBehaviour
{
    public float speed = 5f;
    public float jumpForce = 10f;
    public float cameraFollowSpeed = 5f;
    public float quickFallSpeed = 15f;
    /// <summary>
    /// Both are used in GérerSaut, which adds (multiplier - 1) times gravity on top of normal
    /// physics.
    /// </summary>
    public float fallMultiplier = 2.5f;
    public float lowJumpMultiplier = 2f;

    private Rigidbody2D rb;
    /// <summary>
    /// Set only by a landing contact in OnCollisionEnter2D, and cleared by a ground jump or by
    /// leaving a ground-layer collider.
    /// </summary>
    private bool isGrounded;
    private bool hasDoubleJumped;
    private SpriteRenderer spriteRenderer;

    public Text scoreText;
    private int score = 0;

    public Text winText;
    private int totalCollectibles;
    private int collectedItems = 0;

    public Text exchangeOfferText;
    public GameObject[] backgrounds;
    public Camera mainCamera;
    public GameObject pnj;
    /// <summary>
    /// Becomes true in LibérerPNJ and is never reset in this class, so E exchanges and the winning
    /// PNJ touch stay open for the rest of the scene.
    /// </summary>
    private bool pnjFreed = false;
    private SpriteRenderer pnjSpriteRenderer;
    public AudioClip jumpSound;
    public AudioClip collectSound;
    public AudioClip winSound;
    public AudioClip landSound;
    public AudioClip throwNutsSound;
    public AudioClip healingSound;
    private AudioSource audioSource;
    public Sprite pnjNewSprite;
    public LayerMask groundLayer;
    public GameObject nutPrefab;
    public Transform nutSpawnPoint;

    private bool isQuickFalling; // Pour gérer le son d'atterrissage
    /// <summary>
    /// Counts successful throws in this scene; it serves both the maxNuts limit and the rule that
    /// lets touching the caged PNJ deal damage.
    /// </summary>
    private int nutsThrown = 0;


        public Slider healthSlider;
    private float maxHealth = 100f;
    /// <summary>
    /// Kept separately from PlayerStats.currentHealth, which this class never reads, so health
    /// restarts at maxHealth in each scene.
    /// </summary>
    private float currentHealth;
    private Color fullHealthColor = Color.green;
    private Color mediumHealthColor = Color.yellow;
    private Color lowHealthColor = Color.red;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        audioSource = GetComponent<AudioSource>();
        if (pnj != null)
        {
            pnjSpriteRenderer = pnj.GetComponent<SpriteRenderer>();
        }
        // Any missing reference ends Start here, before the texts are hidden, the collectibles
        // counted and the health set.
        if (scoreText == null || winText == null || mainCamera == null || backgrounds.Length == 0 || pnj == null || exchangeOfferText == null || nutPrefab == null || nutSpawnPoint == null)
        {
            Debug.LogError("Assignez tous les composants nécessaires dans l'Inspector !");
            return;
        }

        winText.gameObject.SetActive(false);
        exchangeOfferText.gameObject.SetActive(false);
        pnj.SetActive(false);

        // Counts only the active objects tagged Collectible at scene start; items spawned later
        // are not part of the total.
        totalCollectibles = GameObject.FindGameObjectsWithTag("Collectible").Length;

        UpdateScoreText();

        // Initialisation de la santé
        currentHealth = maxHealth;
        if (healthSlider != null)
        {
            healthSlider.maxValue = maxHealth;
            healthSlider.value = currentHealth;
        }
    }

    void Update()
    {
        DeplacementJoueur();
        GérerSaut();
        GérerDescenteRapide();
        GérerLancerNoisette();
        GérerAcquisitionPouvoirs();
        SuivreJoueurCamera();
        MettreAJourBarreDeSante();
    }

    void DeplacementJoueur()
    {
        float moveInput = Input.GetAxis("Horizontal");
        // Moves the transform directly rather than through the Rigidbody2D; scaled by deltaTime,
        // full input gives speed units per second.
        Vector3 movement = new Vector3(moveInput, 0, 0) * speed * Time.deltaTime;
        transform.position += movement;

        // Faces left only while input is negative. At rest the sprite faces right again, which
        // also sets the direction of the next nut.
        spriteRenderer.flipX = moveInput < 0;
    }

    /// <summary>
    /// hasDoubleJumped is set once the extra jump is spent; it is cleared only on landing.
    /// </summary>
    void GérerSaut()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // The ground jump takes priority; the double jump branch runs only in the air, once
            // per airtime.
            if (isGrounded)
            {
                Sauter();
            }
            else if (PlayerStats.hasDoubleJump && !isGrounded && !hasDoubleJumped)
            {
                EffectuerDoubleSaut();
                hasDoubleJumped = true;
            }
        }

        if (rb.linearVelocity.y < 0)
        {
            // Worked example: with gravity -9.81 and fallMultiplier 2.5, this adds about -14.7 per
            // second, so a falling body at gravity scale 1 drops at 2.5 times gravity.
            rb.linearVelocity += Vector2.up * Physics2D.gravity.y * (fallMultiplier - 1) * Time.deltaTime;
        }
        else if (rb.linearVelocity.y > 0 && !Input.GetKey(KeyCode.Space))
        {
            // When rising with Space released, lowJumpMultiplier 2 adds one more unit of gravity,
            // so a tap gives a shorter jump than a held press.
            rb.linearVelocity += Vector2.up * Physics2D.gravity.y * (lowJumpMultiplier - 1) * Time.deltaTime;
        }
    }

    void Sauter()
    {
        // The impulse changes velocity by jumpForce divided by mass, added to the current
        // velocity; EffectuerDoubleSaut instead sets vertical speed to jumpForce outright, which
        // also cancels any fall.
        rb.AddForce(Vector2.up * jumpForce, ForceMode2D.Impulse);
        isGrounded = false;
        audioSource.PlayOneShot(jumpSound);
    }

    void GérerDescenteRapide()
    {
        if (PlayerStats.hasQuickFallPower && !isGrounded)
        {
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                EffectuerDescenteRapide();
            }
        }
    }

    void EffectuerDoubleSaut()
    {
        rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);
        audioSource.PlayOneShot(jumpSound);
    }

    void EffectuerDescenteRapide()
    {
        isQuickFalling = true;
        // Overwrites vertical speed, so with 15 the player descends at 15 units per second
        // whatever the earlier fall speed; holding the key reapplies it every airborne frame.
        rb.linearVelocity = new Vector2(rb.linearVelocity.x, -quickFallSpeed);
        // Casts 0.5 units down from the player's position against groundLayer; a hit stops all
        // motion, horizontal included.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 0.5f, groundLayer);
        if (hit.collider != null)
        {
            rb.linearVelocity = Vector2.zero;
        }
    }

    /// <summary>
    /// At most PlayerStats.maxNuts (five) nuts per level, since nutsThrown starts at zero on every load.
    /// </summary>
    void GérerLancerNoisette()
    {
        if (PlayerStats.hasWeapon && Input.GetKeyDown(KeyCode.F) && nutsThrown < PlayerStats.maxNuts)
        {
            LancerNoisette();
        }
    }

    void LancerNoisette()
    {
        // The nut spawns 1.5 units toward the side the sprite faces; nutSpawnPoint is checked in
        // Start but not used for the position.
        Vector3 spawnPosition = transform.position + (spriteRenderer.flipX ? Vector3.left : Vector3.right) * 1.5f;
        GameObject nut = Instantiate(nutPrefab, spawnPosition, Quaternion.identity);
        Rigidbody2D nutRb = nut.GetComponent<Rigidbody2D>();

        if (nutRb != null)
        {
            float direction = spriteRenderer.flipX ? -1f : 1f;
            nutRb.linearVelocity = new Vector2(direction * 10f, 5f);
            audioSource.PlayOneShot(throwNutsSound);
            // Counted only when the prefab has a Rigidbody2D, so a nut without one still spawns
            // but does not use up the quota.
            nutsThrown++;
        }
        else
        {
            Debug.LogError("Le prefab de la noisette ne possède pas de Rigidbody2D !");
        }
    }

    void GérerAcquisitionPouvoirs()
    {
        // Each E press grants at most the first matching power. Example: on Level3Scene with
        // nothing owned, the first press grants quick fall (double jump needs Level2Scene), the
        // second grants nut throwing, and a third grants nothing and leaves the text unchanged.
        if (pnjFreed && Input.GetKeyDown(KeyCode.E))
        {
            if (EstNiveauDeux() && !PlayerStats.hasDoubleJump)
            {
                PlayerStats.hasDoubleJump = true;
                exchangeOfferText.text = "Double saut acquis !";
            }
            else if (!PlayerStats.hasQuickFallPower)
            {
                PlayerStats.hasQuickFallPower = true;
                exchangeOfferText.text = "Descente rapide acquise !";
            }
            else if (!PlayerStats.hasWeapon && EstNiveauTroisOuPlus())
            {
                PlayerStats.hasWeapon = true;
                exchangeOfferText.text = "Lancer de noisettes acquis !";
            }
            else if (!PlayerStats.hasHealingPower && EstNiveauQuatresOuPlus())
            {
                PlayerStats.hasHealingPower = true;
                exchangeOfferText.text = "Pouvoir de guérison acquis !";
            }

            // Shown on every E press after release, even when no branch granted anything.
            exchangeOfferText.gameObject.SetActive(true);
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Checks only the first contact; a normal whose y exceeds 0.5 lies within 60 degrees of
        // straight up, so steep sides do not count as landing. Any layer qualifies here.
        if (collision.contacts[0].normal.y > 0.5f)
        {
            isGrounded = true;
            hasDoubleJumped = false;
            // The landing sound plays only after a quick fall and only from Level3Scene on; the
            // flag is cleared on every landing either way.
            if (isQuickFalling && EstNiveauTroisOuPlus() && landSound != null)
            {
                audioSource.PlayOneShot(landSound);
            }
            isQuickFalling = false;
        }
    }

    /// <summary>
    /// Leaving the ground, as when walking off a platform edge, ends the ground jump until the next
    /// landing; leaving a wall off the ground layer does not.
    /// </summary>
    void OnCollisionExit2D(Collision2D collision)
    {
        // Bit test of the collider's layer against the mask: layer 8 gives 1 << 8 = 256, which
        // passes only if bit 8 is set in groundLayer.
        if ((groundLayer & (1 << collision.gameObject.layer)) != 0)
        {
            isGrounded = false;
        }
    }
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Collectible"))
        {
            // Each item is worth 10, so six items give a score of 60.
            score += 10;
            collectedItems++;
            UpdateScoreText();
            Destroy(other.gameObject);
            audioSource.PlayOneShot(collectSound);

            // Exact equality fires once, on the pickup that brings the count up to the starting
            // total.
            if (collectedItems == totalCollectibles)
            {
                LibérerPNJ();
            }
        }
        else if (other.gameObject.CompareTag("healingItem") && PlayerStats.hasHealingPower && EstNiveauQuatresOuPlus())
        {
            // Healing items are not destroyed, so each new entry into the trigger heals again.
            Healing(20);
        }
        else if (other.gameObject.CompareTag("PNJ") && pnjFreed)
        {
            GagnerJeu();
        }
        else if (other.gameObject.CompareTag("PNJ"))
        {
            // Before release, touching the PNJ deals 20 damage through its PnjHealth, but only
            // after at least one nut has been thrown in this scene.
            if (nutsThrown > 0)
            {
                PnjHealth pnjHealth = other.gameObject.GetComponent<PnjHealth>();
                if (pnjHealth != null)
                {
                    pnjHealth.TakeDamage(20);
                }
            }
        }
        else if (other.gameObject.CompareTag("Nut"))
        {
            PnjHealth pnjHealth = other.gameObject.GetComponent<PnjHealth>();
            if (pnjHealth != null)
            {
                pnjHealth.TakeDamage(20);
                Destroy(other.gameObject);
            }
        }
    }


    void UpdateScoreText()
    {
        scoreText.text = "Score : " + score;
    }

    void LibérerPNJ()
    {
        pnj.SetActive(true);
        pnjFreed = true;

        // Affiche un message pour inviter à l'échange
        exchangeOfferText.gameObject.SetActive(true);
        // Replaced by the power message on the first E press.
        exchangeOfferText.text = "Appuyez sur 'E' pour échanger vos objets collectés contre un pouvoir !";
    }

    public void GagnerJeu()
    {
        winText.text = "Bravo, Vous avez gagné !";
        winText.gameObject.SetActive(true);

        audioSource.PlayOneShot(winSound);

        if (pnjSpriteRenderer != null && pnjNewSprite != null)
        {
            pnjSpriteRenderer.sprite = pnjNewSprite;
        }

        // Invoke runs on scaled time, so the two-second wait is held while the pause menu keeps
        // timeScale at 0.
        Invoke("ChargerNiveauSuivant", 2f); // Attends 2 secondes avant de charger le niveau suivant
    }

    /// <summary>
    /// Maps each level name to the next; on Level5Scene the scene's MainMenu shows the victory screen.
    /// </summary>
    void ChargerNiveauSuivant()
    {
        string currentScene = SceneManager.GetActiveScene().name;

        // Example: winning in Level3Scene loads Level4Scene. A scene not named in this chain
        // matches no branch and nothing loads.
        if (currentScene == "SampleScene") // Nom du Niveau 1
        {
            SceneManager.LoadScene("Level2Scene"); // Nom du Niveau 2
        }
        else if (currentScene == "Level2Scene")
        {
            SceneManager.LoadScene("Level3Scene"); // Nom du Niveau 3
        }
        else if (currentScene == "Level3Scene")
        {
            SceneManager.LoadScene("Level4Scene"); // Nom du Niveau 4
        }
        else if (currentScene == "Level4Scene")
        {
            SceneManager.LoadScene("Level5Scene"); // Nom du Niveau 5
        }
        else if (EstNiveauCinq())
        {
            FindFirstObjectByType<MainMenu>().ShowVictoryScreen(); // Dernier niveau : écran de victoire
        }
    }
    void SuivreJoueurCamera()
    {
        Vector3 newCameraPosition = new Vector3(transform.position.x, mainCamera.transform.position.y, mainCamera.transform.position.z);
        // The lerp factor is cameraFollowSpeed * deltaTime, about 0.083 at speed 5 and 60 frames
        // per second, so the camera closes about 8% of the horizontal gap each frame; y and z stay
        // fixed.
        mainCamera.transform.position = Vector3.Lerp(mainCamera.transform.position, newCameraPosition, cameraFollowSpeed * Time.deltaTime);
    }

    bool EstNiveauDeux()
    {
        string currentScene = SceneManager.GetActiveScene().name;
        return currentScene == "Level2Scene";  // Nom de la scène du niveau 2
    }

    bool EstNiveauTroisOuPlus()
    {
        string currentScene = SceneManager.GetActiveScene().name;
        return currentScene == "Level3Scene" || currentScene == "Level4Scene" || currentScene == "Level5Scene";
    }

    bool EstNiveauQuatresOuPlus()
    {
        string currentScene = SceneManager.GetActiveScene().name;
        return currentScene == "Level4Scene" || currentScene == "Level5Scene";
    }

    bool EstNiveauCinq()
    {
        string currentScene = SceneManager.GetActiveScene().name;
        return currentScene == "Level5Scene";
    }

    void MettreAJourBarreDeSante()
    {
        if (healthSlider != null)
        {
            // Runs every frame from Update, and also after each heal or hit.
            healthSlider.value = currentHealth;
    
            // Changer la couleur de la barre
            if (currentHealth == maxHealth)
            {
                // Green only at exactly maxHealth, yellow above half, red at half or less: 60 is
                // yellow and 50 is red.
                healthSlider.fillRect.GetComponent<Image>().color = fullHealthColor;
            }
            else if (currentHealth > maxHealth / 2)
            {
                healthSlider.fillRect.GetComponent<Image>().color = mediumHealthColor;
            }
            else
            {
                healthSlider.fillRect.GetComponent<Image>().color = lowHealthColor;
            }
        }
    }

    void Healing(int healAmount)
    {
        currentHealth += healAmount;
        // Example: 90 plus 20 is 110, stored as 100.
        currentHealth = Mathf.Min(currentHealth, maxHealth); // Limiter à la santé maximale
        MettreAJourBarreDeSante();
        audioSource.PlayOneShot(healingSound);
    }

    public void TakeDamage(float damage)
    {
        currentHealth -= damage;
        // Example: 20 health minus 30 damage stores 0, which triggers GameOver.
        currentHealth = Mathf.Max(currentHealth, 0); // Limiter à zéro
        MettreAJourBarreDeSante();

        if (currentHealth <= 0)
        {
            GameOver();
        }
    }

    void GameOver()
    {
        // Reuses winText for the loss message. Nothing here stops play or loads a scene, and each
        // later hit at zero calls this again.
        winText.text = "Vous avez perdu !";
        winText.gameObject.SetActive(true);
    }
}
