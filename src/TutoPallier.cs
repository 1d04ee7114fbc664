/*
 * Pops the tutorial panel and closes it after 1.7 + 4 = 5.7 seconds, unless this object is
 * disabled first.
 */
using UnityEngine;
using System.Collections;

public class TutoPallier : MonoBehaviour {

	public MicroPopupHandler popup;
	public GameObject panel;

	public void OpenTutoPallier(){
		popup.PopChoosenPopup(panel, false, 0f);
		StartCoroutine(WaitForClose());
	}

    IEnumerator WaitForClose()
    {
        yield return new WaitForSeconds(1.7f);
        yield return new WaitForSeconds(4f);
        popup.ClosePopup();
    }
}
