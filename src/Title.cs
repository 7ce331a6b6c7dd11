using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

/// <summary>
/// Requires a VideoPlayer because Start subscribes to its loopPointReached event.
/// </summary>
[RequireComponent(typeof(VideoPlayer))]
public class Title : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
	{
		Screen.fullScreen = false;
		GetComponent<VideoPlayer>().loopPointReached += End;
	}

	private void End(VideoPlayer source)
	{
		// Loads the scene after this one in build order, so the next level must follow this scene.
		SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
	}
}
