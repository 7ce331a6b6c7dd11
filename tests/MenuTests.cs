using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

public class MenuTests : Frames
{
    [Fact]
    public void TitleLoadsTheNextSceneWhenTheVideoEnds()
    {
        SceneManager.LoadScene(3);
        Screen.fullScreen = true;
        new GameObject("Title").AddComponent<Title>().GetComponent<VideoPlayer>().length = 1;
        Run(0.9f);
        Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        Assert.False(Screen.fullScreen);
        Run(0.2f);
        Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);
    }
}
