using UnityEngine;

/**
* Script handling the game loading at the beginning
**/
public class LoadingQuestionHandler : MonoBehaviour
{

    /// <summary>
    /// Never read in this class.
    /// </summary>
    public GameObject[] toActive;

    public void ActiveMenu()
    {
        Destroy(this.gameObject);
    }
}
