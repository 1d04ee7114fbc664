/*
 * Serializable bundle of inspector references for a question panel: question prefab and parent,
 * answer labels and images, chrono, and star objects.
 */
using UnityEngine;

[System.Serializable]
public class DevicesPanels
{
    public GameObject prefabQuestions;
    public GameObject parentQuestions;
    public UILabel[] choix;
    public UITexture[] choixSprites;
    public ChronoScript chrono;
    public Transform goodTransform;
    public Transform wrongTransform;
    public UILabel chronoLabelStrong;
    public UILabel chronoLabel;
    public GameObject[] etoiles_on;
	
}
