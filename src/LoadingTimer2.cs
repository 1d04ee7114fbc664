using UnityEngine;

/**
* Script handling the game loading at the beginning
**/
public class LoadingTimer2 : MonoBehaviour {
    // Use this for initialization
    void Awake() {
    }
}
