/*
 * Publishes the Inspector list of subscenes and the end scene as static fields that Subscene
 * reads; any later copy destroys itself and keeps the first values.
 */
using System.Collections.Generic;
using UnityEngine;

public class SubsceneList : MonoBehaviour
{
    public List<Subscene> _subscenes;
    public static List<Subscene> subscenes;

    public GameObject _endScene;
    public static GameObject endScene;

    private static SubsceneList instance;

    // Start is called before the first frame update
    void Start()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        subscenes = _subscenes;
        endScene = _endScene;
    }
}
