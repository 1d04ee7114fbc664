/*
   * Ce script permet de d'effectuer une adaptation dynamique d'une grille
   * a n'importe quel type de résolution écran
 */

using UnityEngine;

public class GridAdjust : MonoBehaviour
{
    // APPELE UNE FOIS JUSTE QUAND LE GO EST INITIALISÉ
    void Start()
    {
        // One grid cell equals the full screen, so each child fills one page at any resolution.
        GetComponent<UIGrid>().cellWidth = Screen.width;
        GetComponent<UIGrid>().cellHeight = Screen.height;

        // The grid is asked to lay out its children again with the new cell size.
        GetComponent<UIGrid>().repositionNow = true;
    }

}
