/*
 * Runs the title screen. It hides the credits panel, starts the background music and hooks every
 * assigned button through OnButtonClick, which plays a click sound and then runs that button's
 * action. Play loads the first level, Quit closes the application, and the two credit buttons open
 * and close a panel whose text is written each time it opens. Each Inspector reference is
 * null-checked, so an unassigned button, panel or clip just removes that feature.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuManager : MonoBehaviour
{
    [Header("Menu Principal")]
    public Button playButton;
    public Button quitButton;
    public Button creditsButton; // Bouton pour voir les crédits

    [Header("Panneau Crédits")]
    public GameObject creditsPanel; // Panneau contenant les crédits
    public Text creditsText; // Texte pour afficher les crédits
    public Button closeCreditsButton; // Bouton pour fermer les crédits

    [Header("Audio")]
    public AudioSource backgroundMusic; // Source audio pour la musique de fond
    public AudioClip buttonClickSound; // Son pour le clic des boutons

    void Start()
    {
        // Initialiser les panneaux
        if (creditsPanel != null)
        {
            // Starts hidden, so only the main buttons show until the credits button is pressed.
            creditsPanel.SetActive(false);
        }

        // Ajouter les événements aux boutons
        if (playButton != null)
        {
            // The lambda routes the click through OnButtonClick, so the click sound starts before
            // the scene load or panel change runs; the same wrapping is used for all four buttons.
            playButton.onClick.AddListener(() => OnButtonClick(PlayGame));
        }

        if (quitButton != null)
        {
            quitButton.onClick.AddListener(() => OnButtonClick(QuitGame));
        }

        if (creditsButton != null)
        {
            creditsButton.onClick.AddListener(() => OnButtonClick(ShowCredits));
        }

        if (closeCreditsButton != null)
        {
            closeCreditsButton.onClick.AddListener(() => OnButtonClick(CloseCredits));
        }

        // Démarrer la musique de fond
        if (backgroundMusic != null && !backgroundMusic.isPlaying)
        {
            // The isPlaying check matters because calling Play on an AudioSource that is already
            // playing restarts the clip from the beginning.
            backgroundMusic.Play();
        }
    }

    /// <summary>
    /// Méthode pour démarrer le jeu
    /// </summary>
    public void PlayGame()
    {
        Debug.Log("Lancement du jeu...");
        // SampleScene is the first level; PlayerMovements.ChargerNiveauSuivant continues the chain
        // from there.
        SceneManager.LoadScene("SampleScene"); // Charge la scène principale
    }

    /// <summary>
    /// Méthode pour quitter le jeu
    /// </summary>
    public void QuitGame()
    {
        Debug.Log("Quitter le jeu...");
        // Inside the editor this call is ignored, so there only the log line shows that the button
        // fired.
        Application.Quit(); // Ferme l'application
    }

    /// <summary>
    /// Méthode pour afficher les crédits
    /// </summary>
    public void ShowCredits()
    {
        if (creditsPanel != null)
        {
            // The panel is shown even without a text component; the credits are written only when
            // one is assigned.
            creditsPanel.SetActive(true);
            if (creditsText != null)
            {
                // Rebuilt on every open from one concatenated string, with sections separated by
                // blank lines through \n\n; the bracketed entries are plain text to the Text
                // component, not clickable links.
                creditsText.text = "Crédits du jeu :\n\n" +
                                   "Technologies utilisées :\n" +
                                   "- Unity 6\n" +
                                   "- Visual Studio Code\n\n" +
                                   
                                   "Backgrounds :\n" +
                                   "- [OpenAI](https://openai.com/index/chatgpt/)\n\n" +
                                   
                                   "Images joueurs, PNJ, assets visuels :\n" +
                                   "- [Flaticon](https://www.flaticon.com/fr/)\n\n" +
                                   
                                   "Musiques et bruitages :\n" +
                                   "- [Freesound](https://freesound.org/)\n\n" +

                                   "Platforms :\n" +
                                   "- [PNGTree](https://pngtree.com)\n" +
                                   "- [PNGWing](https://www.pngwing.com/)\n" +
                                   "- [PNGEgg](https://www.pngegg.com/)\n\n" +

                                   "Icônes des personnages :\n" +
                                   "- [Chinchilla](https://www.flaticon.com/fr/icones-gratuites/chinchilla) - Icônes créées par Freepik - Flaticon\n" +
                                   "- [Chat noir](https://www.flaticon.com/fr/icones-gratuites/chat-noir) - Icônes créées par Marc Lenoir - Flaticon\n" +
                                   "- [Lait](https://www.flaticon.com/fr/icones-gratuites/lait) - Icônes créées par Freepik - Flaticon\n" +
                                   "- [Grenouille](https://www.flaticon.com/fr/icones-gratuites/grenouille) - Icônes créées par Good Ware - Flaticon\n" +
                                   "- [Moustique](https://www.flaticon.com/fr/icones-gratuites/moustique) - Icônes créées par Freepik - Flaticon\n" +
                                   "- [Écureuil](https://www.flaticon.com/fr/icones-gratuites/ecureuil) - Icônes créées par Freepik - Flaticon\n" +
                                   "- [Noisette](https://www.flaticon.com/fr/icones-gratuites/noisette) - Icônes créées par KTRB - Flaticon\n" +
                                   "- [Chinchilla 2](https://www.flaticon.com/fr/icones-gratuites/chinchilla) - Icônes créées par pixelmoon - Flaticon\n" +
                                   "- [Fruit](https://www.flaticon.com/fr/icones-gratuites/fruit) - Icônes créées par Freepik - Flaticon\n" +
                                   "- [Prison](https://www.flaticon.com/fr/icones-gratuites/prison) - Icônes créées par Freepik - Flaticon\n" +
                                "- [Animaux + Prison](https://www.remove.bg/fr)\n" +
        
                                   "- [Hibou](https://www.flaticon.com/fr/icones-gratuites/hibou) - Icônes créées par Freepik - Flaticon\n" +
                                    "- [Hibou rieur](https://www.flaticon.com/fr/icones-gratuites/hibou) - Icônes créées par Freepik - Flaticon\n" +
                                    "- [Vent](https://www.flaticon.com/fr/icones-gratuites/vent) - Icônes créées par Those Icons - Flaticon\n\n"+
                                   "Merci à toutes et tous les créateurs et plateformes pour leurs contributions !";
            }
        }
    }

    /// <summary>
    /// Méthode pour fermer les crédits
    /// </summary>
    public void CloseCredits()
    {
        if (creditsPanel != null)
        {
            // Only hides the panel; the credit text stays as set until the next ShowCredits
            // overwrites it.
            creditsPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Gestionnaire générique pour les clics sur les boutons
    /// </summary>
    /// <param name="buttonAction">Action à exécuter</param>
    private void OnButtonClick(System.Action buttonAction)
    {
        // Jouer le son de clic
        if (buttonClickSound != null && backgroundMusic != null)
        {
            // PlayOneShot on the music source layers the click over the music without stopping it.
            // The clip and the source must both be assigned, or the action runs silently.
            backgroundMusic.PlayOneShot(buttonClickSound);
        }

        // Exécuter l'action associée
        buttonAction();
    }
}
