/*
 * Forces every warrior's Animator to 25% through its current state at start, where warriors are
 * the grandchildren of WarriorsParent, grouped by cluster.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorCardAnimForcePose : MonoBehaviour
{
    public Transform WarriorsParent;

    // Start is called before the first frame update
    void Start()
    {
        foreach (Transform cluster in WarriorsParent)
        {
            foreach (Transform warrior in cluster)
            {
                warrior.gameObject.GetComponent<Animator>().ForceStateNormalizedTime(0.25f);
            }
        }
    }
}
