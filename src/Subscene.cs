/*
 * Builds an infinite-mode level as a chain of pieces. Each enabled Subscene spawns a random piece
 * at its endPoint and hands it a count one lower; at a count below 1 the end scene is placed
 * instead. The first piece takes its length from InfiniteLevelLength, and any piece whose count
 * appears in cameraProblemScenes switches on its cameraProblem object.
 */
using System.Threading.Tasks;
using UnityEngine;

public class Subscene : MonoBehaviour
{
    public GameObject endPoint;
    public int spawnCount = 4;

    public GameObject cameraProblem;
    public int[] cameraProblemScenes;

    public bool first = true;

    public async void OnEnable()
    {
        if(first)
        {
            spawnCount = PlayerPrefs.GetInt("InfiniteLevelLength", spawnCount);
        }
        
        // Instantiate runs OnEnable at once, so yielding lets the spawner assign spawnCount, first
        // and cameraProblemScenes on the new piece before they are read.
        await Task.Yield();

        foreach (int sceneIndex in cameraProblemScenes)
        {
            if (spawnCount == sceneIndex)
            {
                cameraProblem.SetActive(true);
            }
        }

        if (spawnCount < 1)
        {
            Instantiate(SubsceneList.endScene, endPoint.transform.position, Quaternion.identity);
            return;
        }

        Subscene s = Instantiate(SubsceneList.subscenes[Random.Range(0, SubsceneList.subscenes.Count)], endPoint.transform.position, Quaternion.identity).GetComponent<Subscene>();

        s.cameraProblemScenes = cameraProblemScenes;
        s.first = false;
        s.spawnCount = spawnCount - 1;
    }
}
