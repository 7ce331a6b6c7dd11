using UnityEngine;
using UnityEngine.Events;

public class KillTrigger : MonoBehaviour
{
    public GameObject[] objects;
    public int killedObjectsRequirement;
    public UnityEvent _event = new UnityEvent();

    void Update()
    {
        // A destroyed object compares equal to null in Unity, so each destroyed entry counts as a
        // kill.
        int killCount = 0;

        foreach (GameObject theGameObject in objects)
        {
            if (theGameObject == null)
                killCount++;
        }

        // Once the requirement is met the event is invoked, and only once.
        if (killCount >= killedObjectsRequirement)
        {
            _event.Invoke();
            enabled = false;
        }
    }
}
