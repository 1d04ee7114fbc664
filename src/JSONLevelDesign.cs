/*
 * Exposes the text of a static text asset and a static JsonData field to any other code.
 */
using UnityEngine;
using LitJson;

public class JSONLevelDesign : MonoBehaviour
{
    private static TextAsset txt;

    public static JsonData json;

    public static string text
    {
        get
        {
            return txt.text;
        }
    }

    void Awake()
    {

    }
}
