/*
 * Plays random clips from audioClips on this object's AudioSource one after another, waiting each
 * clip's length before choosing the next, so the same clip can repeat.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RandomMusic : MonoBehaviour
{
    public AudioClip[] audioClips;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(NextClip());
    }

    IEnumerator NextClip()
    {
        GetComponent<AudioSource>().clip = audioClips[Random.Range(0, audioClips.Length)];

        GetComponent<AudioSource>().Play();

        yield return new WaitForSeconds(GetComponent<AudioSource>().clip.length);

        StartCoroutine(NextClip());
    }
}
