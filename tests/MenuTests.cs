/*
 * Tests the menu behaviours: the title video, settings menu, quitting, level selection, pause,
 * kill trigger and music. Controls are wired in code as their scenes wire them. The checks look at
 * PlayerPrefs, the audio mixer, the active scene index, Time.timeScale and the prefs file. Menu
 * and Selector build the settings menu and the level buttons; Control connects each control's
 * value change to the menu.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class MenuTests : Frames
{
    // The settings menu as its scene wires it: each control's onValueChanged calls the menu.
    static MasterMenu Menu()
    {
        var menu = new GameObject("Menu").AddComponent<MasterMenu>();
        menu.masterMixer = new AudioMixer();
        menu.musicVolumeSlider = Control<Slider>("Music", () => menu.ChangeVolume(false));
        menu.sfxVolumeSlider = Control<Slider>("Sfx", () => menu.ChangeVolume(true));
        menu.infiniteLevelSlider = Control<Slider>("Length", menu.ChangeInfiniteLevelLength);
        menu.infiniteRagdollsToggle = Control<Toggle>("Ragdolls", menu.ChangeInfiniteRagdolls);
        return menu;
    }

    static T Control<T>(string name, UnityAction changed) where T : Behaviour
    {
        var control = new GameObject(name).AddComponent<T>();
        // The AudioSource on each control is where the tests read the preview sound and its
        // volume.
        control.gameObject.AddComponent<AudioSource>();
        (control as Slider)?.onValueChanged.AddListener(_ => changed());
        (control as Toggle)?.onValueChanged.AddListener(_ => changed());
        return control;
    }

    [Fact]
    public void TitleLoadsTheNextSceneWhenTheVideoEnds()
    {
        SceneManager.LoadScene(3);
        // Fullscreen is set on so the test can see the title turn it off.
        Screen.fullScreen = true;
        new GameObject("Title").AddComponent<Title>().GetComponent<VideoPlayer>().length = 1;
        Run(0.9f);
        Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        Assert.False(Screen.fullScreen);
        Run(0.2f);
        // With a video length of 1, the scene is still 3 at 0.9 s and 4 by 1.1 s.
        Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void SettingsMenuShowsSavedSettingsAndSavesChanges()
    {
        PlayerPrefs.SetFloat("MusicVolume", 0.25f);
        PlayerPrefs.SetFloat("SfxVolume", 0.5f);
        PlayerPrefs.SetInt("InfiniteLevelLength", 3);
        PlayerPrefs.SetInt("InfiniteRagdolls", 1);
        MasterMenu menu = Menu();
        Run(0.02f);
        float Db(string name) => menu.masterMixer.GetFloat(name, out float db) ? db : float.NaN;
        Assert.Equal((0.25f, 0.5f, 3f, true), (menu.musicVolumeSlider.value, menu.sfxVolumeSlider.value, menu.infiniteLevelSlider.value, menu.infiniteRagdollsToggle.isOn));
        // Loading shows the saved values without changing them and without playing a preview.
        Assert.Equal((0.25f, 0.5f, 3, false), (PlayerPrefs.GetFloat("MusicVolume"), PlayerPrefs.GetFloat("SfxVolume"), PlayerPrefs.GetInt("InfiniteLevelLength"), menu.sfxVolumeSlider.GetComponent<AudioSource>().isPlaying));
        // The expected dB values fit 80 × (value − 1): 0.5 gives -40, 0.25 gives -60, and 0.75
        // below gives -20.
        Assert.Equal((-40f, -60f), (Db("SFXVolume"), Db("MusicVolume")));

        // Setting the value fires onValueChanged, which runs ChangeVolume(true). That saves the
        // value and plays the preview at that volume, and leaves the music level alone.
        menu.sfxVolumeSlider.value = 0.75f;
        AudioSource preview = menu.sfxVolumeSlider.GetComponent<AudioSource>();
        Assert.Equal((0.75f, 0.75f, true, -20f, -60f), (PlayerPrefs.GetFloat("SfxVolume"), preview.volume, preview.isPlaying, Db("SFXVolume"), Db("MusicVolume")));
        menu.musicVolumeSlider.value = 0.5f;
        Assert.Equal((0.5f, 0.5f, -40f), (PlayerPrefs.GetFloat("MusicVolume"), menu.musicVolumeSlider.GetComponent<AudioSource>().volume, Db("MusicVolume")));
        menu.infiniteLevelSlider.value = 8;
        menu.infiniteRagdollsToggle.isOn = false;
        Assert.Equal((8, 0), (PlayerPrefs.GetInt("InfiniteLevelLength"), PlayerPrefs.GetInt("InfiniteRagdolls")));
    }

    [Fact]
    public void SettingsMenuFillsTheDefaultsWhenNothingIsSaved()
    {
        MasterMenu menu = Menu();
        Run(0.02f);
        // The defaults are music 1, sfx 1, length 5 and ragdolls off. The first three get saved,
        // but InfiniteRagdolls stays unsaved.
        Assert.Equal((1f, 1f, 5f, false), (menu.musicVolumeSlider.value, menu.sfxVolumeSlider.value, menu.infiniteLevelSlider.value, menu.infiniteRagdollsToggle.isOn));
        Assert.Equal((1f, 1f, 5, false), (PlayerPrefs.GetFloat("MusicVolume"), PlayerPrefs.GetFloat("SfxVolume"), PlayerPrefs.GetInt("InfiniteLevelLength"), PlayerPrefs.HasKey("InfiniteRagdolls")));
    }

    [Fact]
    public void QuitSavesTheSettings()
    {
        MasterMenu menu = Menu();
        Run(0.02f);
        // The file is deleted so the check sees only what Quit writes. The expected text is
        // tab-separated: key, type letter, value.
        File.Delete("PlayerPrefs.txt");
        menu.Quit();
        Assert.Contains("SfxVolume\tf\t1", File.ReadAllText("PlayerPrefs.txt"));

        // The pause menu's Quit saves through the OnApplicationQuit that quitting sends.
        menu.sfxVolumeSlider.value = 0.5f;
        new GameObject("Pause Menu").AddComponent<PauseMenu>().Quit();
        Assert.Contains("SfxVolume\tf\t0.5", File.ReadAllText("PlayerPrefs.txt"));
    }

    static LevelSelector Selector(params int[] indexOverrides)
    {
        var selector = new GameObject("Level Selector").AddComponent<LevelSelector>();
        // An indexOverride of -1 leaves a button its own level number.
        selector.buttons = new LevelSelector.LevelButtonData[indexOverrides.Length];
        for (int i = 0; i < indexOverrides.Length; i++)
            selector.buttons[i] = new LevelSelector.LevelButtonData { button = new GameObject("Level " + i).AddComponent<Button>(), indexOverride = indexOverrides[i] };
        Run(0.02f);
        return selector;
    }

    [Fact]
    public void LevelSelectUnlocksUpToTheSavedLevelOrOnlyTheFirstAndLoadsTheChosenOne()
    {
        LevelSelector selector = Selector(-1, -1);
        // With nothing saved, only the first button is unlocked and Level is saved as 1.
        Assert.Equal((true, false, 1), (selector.buttons[0].button.interactable, selector.buttons[1].button.interactable, PlayerPrefs.GetInt("Level")));
        PlayerPrefs.SetInt("Level", 3);
        selector = Selector(-1, -1, -1, -1, 0, 5);
        // With saved Level 3, buttons 1 to 3 are unlocked. An override of 0 unlocks its button,
        // and an override of 5 locks it.
        Assert.Equal(new[] { true, true, true, false, true, false }, System.Array.ConvertAll(selector.buttons, b => b.button.interactable));
        File.Delete("PlayerPrefs.txt");
        selector.GoToLevel(2);
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        // GoToLevel(2) loads index 2 and writes the prefs file with Level still 3.
        Assert.Contains("Level\ti\t3", File.ReadAllText("PlayerPrefs.txt"));
    }

    [Fact]
    public void PauseStopsTimeUntilPressedAgainAndTheMenuLoadsAScene()
    {
        var menu = new GameObject("Pause Menu");
        menu.SetActive(false);
        new GameObject("Player").AddComponent<PauseMenuPlayer>().pauseMenu = menu;
        Rigidbody2D body = new GameObject("Crate").AddComponent<Rigidbody2D>();
        Input.SetButton("Pause", true);
        Run(0.02f);
        float y = body.transform.position.y;
        Run(0.5f);
        // While paused, time scale is 0 and the crate does not fall.
        Assert.Equal((true, 0f, y), (menu.activeSelf, Time.timeScale, body.transform.position.y));

        // Press releases the button first, so this counts as a new press and closes the menu.
        Press("Pause");
        Run(0.1f);
        Assert.Equal((false, 1f), (menu.activeSelf, Time.timeScale));
        Assert.True(body.transform.position.y < y);

        Press("Pause");
        Run(0.02f);
        menu.AddComponent<PauseMenu>().ChangeScene(2);
        // ChangeScene loads index 2 and restores a time scale of 1, so the new crate falls.
        Assert.Equal((2, 1f), (SceneManager.GetActiveScene().buildIndex, Time.timeScale));
        body = new GameObject("Crate").AddComponent<Rigidbody2D>();
        Run(0.1f);
        Assert.True(body.transform.position.y < 0);
    }

    [Fact]
    public void KillTriggerRunsItsEventOnceEnoughObjectsAreDestroyed()
    {
        var runs = 0;
        var trigger = new GameObject("Kill Trigger").AddComponent<KillTrigger>();
        trigger.objects = new[] { new GameObject("Enemy 1"), new GameObject("Enemy 2"), new GameObject("Enemy 3") };
        trigger.killedObjectsRequirement = 2;
        trigger._event.AddListener(() => runs++);
        // With a requirement of 2, one destroyed object out of 3 must not run the event.
        Object.Destroy(trigger.objects[0]);
        Run(0.1f);
        Assert.Equal(0, runs);
        Object.Destroy(trigger.objects[2]);
        Run(0.04f);
        // The second destruction meets the requirement. The test only asks for at least one run.
        Assert.True(runs >= 1);
    }

    [Fact]
    public void MusicPlaysTheNextClipWhenOneEnds()
    {
        var music = new GameObject("Music");
        AudioSource source = music.AddComponent<AudioSource>();
        // A single clip of length 0.5.
        music.AddComponent<RandomMusic>().audioClips = new[] { new AudioClip(0.5f) };
        Run(0.02f);
        Assert.True(source.isPlaying);
        Assert.NotNull(source.clip);
        source.clip = null;
        Run(0.4f);
        Assert.Null(source.clip);
        Run(0.2f);
        // The clip is cleared at 0.02 s, still empty at 0.42 s and replaced by 0.62 s. The next
        // clip follows the first one's length, not the cleared field.
        Assert.Equal(0.5f, source.clip.length);
    }
}
