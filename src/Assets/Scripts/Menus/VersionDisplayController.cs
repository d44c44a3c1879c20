/*
 * Writes the application version into this object's TextMeshPro text on start.
 */
using TMPro;
using UnityEngine;

public class VersionDisplayController : MonoBehaviour
{
    void Start()
    {
        GetComponent<TextMeshProUGUI>().text = Application.version;
    }
}
