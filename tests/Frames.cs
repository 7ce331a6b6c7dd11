using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts in an empty scene with nothing saved and no input but the mouse right of the centre, and steps frames of 0.02 s.
public abstract class Frames
{
    protected Frames()
    {
        SceneManager.LoadScene(0);
        PlayerPrefs.DeleteAll();
        Time.timeScale = 1;
        foreach (string button in new[] { "Fire1", "Reload", "Jump", "Pause" })
            Input.SetButton(button, false);
        Input.SetAxis("Horizontal", 0);
        Input.mousePosition = new Vector3(1460, 540, 0);
    }

    protected static void Press(string button)
    {
        Input.SetButton(button, false);
        Input.SetButton(button, true);
    }

    protected static void Run(float seconds, int realMilliseconds = 0)
    {
        for (float t = 0; t < seconds - 1e-4f; t += 0.02f)
        {
            Engine.Step(0.02f);
            System.Threading.Thread.Sleep(realMilliseconds);
        }
    }
}
