using UnityEngine;

/// <summary>
/// Scrolls the content upward and, once it reaches the top, jumps back so the bottom of the content
/// lines up with the viewport; it only moves when the content is taller than the viewport.
/// </summary>
public class AutoScroll : MonoBehaviour
{
    public RectTransform content; // Associez le conteneur du texte
    public float scrollSpeed = 20f; // Vitesse du scroll
    private float contentHeight; // Hauteur totale du texte
    private float viewportHeight; // Hauteur visible

    /// <summary>
    /// Sizes are read once here; if content is unassigned both stay zero and Update never scrolls.
    /// </summary>
    void Start()
    {
        if (content != null)
        {
            contentHeight = content.rect.height;
            viewportHeight = GetComponent<RectTransform>().rect.height;
        }
    }

    void Update()
    {
        if (contentHeight > viewportHeight)
        {
            // Déplacer le texte vers le haut
            content.anchoredPosition += new Vector2(0, scrollSpeed * Time.deltaTime);

            // Recycler le texte quand il dépasse
            if (content.anchoredPosition.y >= 0)
            {
                // Example: content 800 high in a 300 viewport restarts at y = -500, so the scroll
                // covers exactly the hidden 500 units.
                content.anchoredPosition = new Vector2(0, -contentHeight + viewportHeight);
            }
        }
    }
}
