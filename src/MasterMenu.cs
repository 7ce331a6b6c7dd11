/*
 * Drives the options menu. It loads saved volumes and infinite-mode settings into UI controls,
 * writes later control changes back to PlayerPrefs, and maps the saved volumes onto AudioMixer
 * parameters. Start seeds missing defaults, fills the controls, pushes volumes to the mixer, and
 * only then sets canEdit so the change handlers start saving.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MasterMenu : MonoBehaviour
{
    public AudioMixer masterMixer;

    public Slider musicVolumeSlider;
    public Slider sfxVolumeSlider;
    public Slider infiniteLevelSlider;

    public Dropdown windowModeDropdown;

    public Toggle infiniteRagdollsToggle;

    /// <summary>
    /// Stays false while Start assigns slider and toggle values, so any change callbacks fired by
    /// those assignments return without rewriting prefs or playing preview sounds.
    /// </summary>
    bool canEdit;


    private void Start()
    {
        Screen.fullScreen = false;

        if (!PlayerPrefs.HasKey("SfxVolume"))
            PlayerPrefs.SetFloat("SfxVolume", 1);

        if (!PlayerPrefs.HasKey("MusicVolume"))
            PlayerPrefs.SetFloat("MusicVolume", 1);

        if (!PlayerPrefs.HasKey("InfiniteLevelLength"))
            PlayerPrefs.SetInt("InfiniteLevelLength", 5);

        musicVolumeSlider.value = PlayerPrefs.GetFloat("MusicVolume");
        sfxVolumeSlider.value = PlayerPrefs.GetFloat("SfxVolume");
        infiniteLevelSlider.value = PlayerPrefs.GetInt("InfiniteLevelLength");
        // InfiniteRagdolls gets no default here; GetInt returns 0 for a missing key, so the toggle
        // starts off.
        infiniteRagdollsToggle.isOn = PlayerPrefs.GetInt("InfiniteRagdolls") == 1;
        SetMixerVolumes();

        canEdit = true;
    }

    public void ChangeVolume(bool sfx)
    {
        if (!canEdit)
            return;

        if (sfx)
        {
            PlayerPrefs.SetFloat("SfxVolume", sfxVolumeSlider.value);
            // The slider's own AudioSource plays at the new volume as an audible preview.
            sfxVolumeSlider.GetComponent<AudioSource>().volume = sfxVolumeSlider.value;

            sfxVolumeSlider.GetComponent<AudioSource>().Play();
        }
        else
        {
            PlayerPrefs.SetFloat("MusicVolume", musicVolumeSlider.value);
            musicVolumeSlider.GetComponent<AudioSource>().volume = musicVolumeSlider.value;

            musicVolumeSlider.GetComponent<AudioSource>().Play();
        }

        SetMixerVolumes();
    }

    void SetMixerVolumes()
    {
        // Maps a 0..1 saved volume to the -80..0 dB mixer range: 1 gives 0, 0.5 gives -40, 0 gives
        // -80.
        masterMixer.SetFloat("SFXVolume", PlayerPrefs.GetFloat("SfxVolume") * 80 - 80);
        masterMixer.SetFloat("MusicVolume", PlayerPrefs.GetFloat("MusicVolume") * 80 - 80);
    }

    public void ChangeInfiniteLevelLength()
    {
        if (!canEdit)
            return;

        // The slider value is truncated to a whole number of subscenes for infinite mode.
        PlayerPrefs.SetInt("InfiniteLevelLength", (int)infiniteLevelSlider.value);
    }

    public void ChangeInfiniteRagdolls()
    {
        if (!canEdit)
            return;

        PlayerPrefs.SetInt("InfiniteRagdolls", infiniteRagdollsToggle.isOn ? 1 : 0);
    }

    public void Quit()
    {
        PlayerPrefs.Save();
        Application.Quit();
    }

    private void OnApplicationQuit()
    {
        // Saves prefs on any application exit, not only through the Quit button.
        PlayerPrefs.Save();
    }
}
