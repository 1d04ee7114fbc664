/*
 * Awake is empty, so adding this component changes nothing at start-up.
 */
using UnityEngine;

public class MaskFix : MonoBehaviour {

    void Awake()
    {
    }
}
