using UnityEngine;

public class PlayerRagdoll : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // A missing key reads as 0, so ragdolls are removed after five seconds unless enabled in
        // the menu.
        if (PlayerPrefs.GetInt("InfiniteRagdolls", 0) == 0)
            Destroy(gameObject, 5);
    }
}
