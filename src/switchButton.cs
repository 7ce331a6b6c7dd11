/*
 * Shows spriteOnPush and invokes eventOnPush on any collision or when shot through Push; every
 * push invokes the event again.
 */
using UnityEngine;
using UnityEngine.Events;

public class switchButton : MonoBehaviour
{
    public Sprite spriteOnPush;
    public UnityEvent eventOnPush = new UnityEvent();

    private void OnCollisionEnter2D(Collision2D collision)
    {
        Push();
    }

    public void Push()
    {
        GetComponent<SpriteRenderer>().sprite = spriteOnPush;
        eventOnPush.Invoke();
    }
}
