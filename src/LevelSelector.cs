/*
 * Unlocks level-select buttons from the saved "Level" progress value and loads a chosen scene by
 * build index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelSelector : MonoBehaviour
{
    public LevelButtonData[] buttons;

    private void Start()
    {
        // Defaulting to 1 keeps the button at index 0 unlocked on a first run.
        if (!PlayerPrefs.HasKey("Level"))
            PlayerPrefs.SetInt("Level", 1);

        for (int i = 0; i < buttons.Length; i++)
        {
            // A button unlocks when saved Level exceeds its index, or its indexOverride when that
            // is 0 or more: Level 3 unlocks buttons at indices 0, 1 and 2.
            buttons[i].button.interactable = PlayerPrefs.GetInt("Level") > (buttons[i].indexOverride < 0 ? i : buttons[i].indexOverride);
        }
    }

    public void GoToLevel(int level)
    {
        PlayerPrefs.Save();
        SceneManager.LoadScene(level);
    }

    [System.Serializable]
    public class LevelButtonData
    {
        public Button button;
        public int indexOverride = -1;
    }
}
