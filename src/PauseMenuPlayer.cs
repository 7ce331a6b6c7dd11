/*
 * Toggles the pause menu on the Pause button and freezes game time while it is shown.
 */
using UnityEngine;

public class PauseMenuPlayer : MonoBehaviour
{
    public GameObject pauseMenu;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetButtonDown("Pause"))
        {
            print("Pause");

            pauseMenu.SetActive(!pauseMenu.activeSelf);

            Time.timeScale = pauseMenu.activeSelf ? 0 : 1;
        }
    }
}
