/*
 * Drives the in-level pause menu, help panel and final victory screen. Start records whether the
 * active scene is Level5Scene, hides the panels and wires each assigned button to its handler, so
 * buttons left empty in the Inspector are skipped. Escape toggles the menu, which pauses through
 * Time.timeScale. Because timeScale is global and survives scene loads, every handler that leaves
 * the scene sets it back to 1. PlayerMovements calls ShowVictoryScreen once the last level is won.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    [Header("Menu Principal")]
    public GameObject menuPanel;
    public Button playButton;
    public Button replayButton;
    public Button quitButton;
    public Button helpButton;

    [Header("Panneau Aide")]
    public GameObject helpPanel;
    public Text instructionsText;
    public Button closeHelpButton;

    [Header("Écran de Victoire")]
    public GameObject victoryPanel;
    public Text victoryMessageText;
    public Button victoryRestartButton;
    public Button victoryQuitButton;

    /// <summary>
    /// Set once in Start; ShowVictoryScreen checks it so the victory panel can open only in
    /// Level5Scene.
    /// </summary>
    private bool isFinalLevel;

    void Start()
    {
        // Vérifie le niveau actuel
        isFinalLevel = SceneManager.GetActiveScene().name == "Level5Scene";

        // Initialisation des panneaux
        menuPanel.SetActive(false);
        helpPanel.SetActive(false);

        if (victoryPanel != null)
        {
            victoryPanel.SetActive(false);
        }

        // Ajoute des listeners aux boutons
        if (playButton != null)
        {
            playButton.onClick.AddListener(StartNewGame);
        }

        if (replayButton != null)
        {
            replayButton.onClick.AddListener(ReplayGame);
        }

        if (quitButton != null)
        {
            quitButton.onClick.AddListener(QuitGame);
        }

        if (helpButton != null)
        {
            helpButton.onClick.AddListener(ToggleHelp);
        }

        if (closeHelpButton != null)
        {
            closeHelpButton.onClick.AddListener(CloseHelp);
        }

        if (victoryRestartButton != null)
        {
            victoryRestartButton.onClick.AddListener(ReplayGame);
        }

        if (victoryQuitButton != null)
        {
            victoryQuitButton.onClick.AddListener(QuitGame);
        }
    }

    void Update()
    {
        // Affiche ou masque le menu principal avec Échap
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ToggleMenu();
        }
    }

    /// <summary>
    /// Opening the menu sets timeScale to 0, which also freezes anything driven by Time.deltaTime
    /// until the menu closes, or on past that while the victory screen is shown.
    /// </summary>
    private void ToggleMenu()
    {
        if (menuPanel.activeSelf)
        {
            menuPanel.SetActive(false);
            Time.timeScale = victoryPanel != null && victoryPanel.activeSelf ? 0f : 1f; // Reprend le jeu, sauf derrière l'écran de victoire
        }
        else
        {
            menuPanel.SetActive(true);
            Time.timeScale = 0f; // Met le jeu en pause
        }
    }

    /// <summary>
    /// Goes to SampleScene, the start of PlayerMovements' level chain, from any level; without the
    /// reset the loaded level would start frozen whenever the menu had paused the game.
    /// </summary>
    private void StartNewGame()
    {
        Time.timeScale = 1f; // Reprends le jeu
        SceneManager.LoadScene("SampleScene");
    }

    private void ReplayGame()
    {
        // Needed because this handler is reached from the paused menu or the victory screen, and
        // both leave timeScale at 0.
        Time.timeScale = 1f;
        // Recharge le niveau actuel
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    private void QuitGame()
    {
        // LoadScene completes on the next frame, so setting timeScale after the call still takes
        // effect before the menu scene starts.
        SceneManager.LoadScene("MainMenuScene");
        Time.timeScale = 1f; // Reprends le temps normal
        Debug.Log("Retour au menu principal");
    }

    /// <summary>
    /// Rewrites the instructions each time the panel opens, and closing leaves the text in place.
    /// Escape toggles the main menu separately, so both panels can be visible at once.
    /// </summary>
    private void ToggleHelp()
    {
        if (helpPanel.activeSelf)
        {
            helpPanel.SetActive(false);
        }
        else
        {
            helpPanel.SetActive(true);
            instructionsText.text = "Commandes du jeu :\n\n" +
                                    "- Touches fléchées ou 'A'/'D' pour vous déplacer.\n" +
                                    "- 'Espace' pour sauter.\n" +
                                    "- Collectez tous les items.\n" +
                                    "- Flèche du bas pour retomber.\n" +
                                    "- Touche F pour lancer des noisettes.\n" +
                                    "- Interagissez avec le PNJ pour gagner.\n\n" +
                                    "Appuyez sur 'Échap' pour revenir au menu.";
        }
    }

    private void CloseHelp()
    {
        helpPanel.SetActive(false);
    }

    public void ShowVictoryScreen()
    {
        // Outside the final level, or with no panel assigned, a call has no effect.
        if (!isFinalLevel || victoryPanel == null)
        {
            return;
        }

        victoryPanel.SetActive(true);
        if (victoryMessageText != null)
        {
            victoryMessageText.text = "Félicitations ! Vous avez terminé le dernier niveau et sauvé la forêt !";
        }
        // Only a handler that loads a scene sets timeScale back to 1 from here.
        Time.timeScale = 0f; // Met le jeu en pause
    }
}
