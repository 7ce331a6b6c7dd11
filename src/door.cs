/*
 * An exit door: when a layer-8 object enters a door that is not an entrance, the screen fades, the
 * next scene loads, or the current one reloads when resetLevel is set, and saved Level progress is
 * raised.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class door : MonoBehaviour
{
    public bool entrance = true;
    public bool resetLevel;

    private void Start()
    {
        if (!PlayerPrefs.HasKey("Level"))
            PlayerPrefs.SetInt("Level", 1);
    }

    IEnumerator OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer == 8 && !entrance)
        {

            other.transform.root.Find("Canvas").Find("Level Fader").GetComponent<Animation>().Play("Level Fade Out");

            // resetLevel keeps the current build index; otherwise build index 2 leads to 3.
            int sceneIndex = SceneManager.GetActiveScene().buildIndex + (resetLevel ? 0 : 1);

            yield return new WaitForSeconds(0.5f);

            SceneManager.LoadSceneAsync(sceneIndex);

            // Both branches compare the current build index, since the added 1 is taken off again;
            // Level is only ever raised, so finishing scene 2 unlocks level-select index 1.
            if (sceneIndex - (resetLevel ? 0 : 1) > PlayerPrefs.GetInt("Level"))
                PlayerPrefs.SetInt("Level", sceneIndex - (resetLevel ? 0 : 1));

            PlayerPrefs.Save();
        }
    }
}
