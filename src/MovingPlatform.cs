/*
 * Moves a platform back and forth between its start position and start plus movementDistance,
 * pausing delay seconds at each end. Any Player-layer object touching it is shifted by the
 * platform's own displacement every frame so it rides along. With startOnCollision set, the
 * platform stays still until the first Player contact.
 */
using System.Threading.Tasks;
using UnityEngine;

public class MovingPlatform : MonoBehaviour
{
    public bool startOnCollision;

    public float movementSpeed = 1.5f;

    public float delay = 0.5f;

    public Vector2 movementDistance;
    Vector2 end;
    Vector2 start;

    float progress;

    /// <summary>
    /// False runs the leg from start to end; true runs it from end back to start.
    /// </summary>
    bool returning;

    Vector2 previousPosition;

    GameObject collidingObject;

    bool stopped;

    bool notStarted;

    // Start is called before the first frame update
    void Start()
    {
        notStarted = startOnCollision;

        start = transform.position;
        end = start + movementDistance;

        previousPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (notStarted)
            return;

        if(!stopped)
        {
            // Progress grows by the fraction of the path covered this frame, so a leg lasts
            // distance divided by movementSpeed: 3 units at 1.5 takes 2 seconds.
            progress += movementSpeed * Time.deltaTime / Vector2.Distance(start, end);

            // Lerp clamps progress at 1, so the platform lands exactly on an endpoint and the
            // equality checks below can match.
            if (returning)
                transform.position = Vector2.Lerp(end, start, progress);
            else
                transform.position = Vector2.Lerp(start, end, progress);
        }

        // Measured after moving, so the rider receives exactly this frame's platform movement.
        Vector2 deltaPosition = (Vector2)transform.position - previousPosition;

        if (collidingObject != null)
        {
            collidingObject.transform.position += (Vector3)deltaPosition;
        }

        if (transform.position == (Vector3)end)
        {
            progress = 0;
            StartReturning(true);
        }
        else if (transform.position == (Vector3)start)
        {
            progress = 0;
            StartReturning(false);
        }

        previousPosition = transform.position;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Only Player-layer objects start the platform or ride it.
        if (collision.gameObject.layer != LayerMask.NameToLayer("Player"))
            return;
        
        notStarted = false;
        collidingObject = collision.gameObject;
    }
    private void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.gameObject.layer != LayerMask.NameToLayer("Player"))
            return;

        collidingObject = null;
    }

    /// <summary>
    /// Halts movement for delay seconds, then sets the direction for the next leg; true sends it
    /// from end back to start.
    /// </summary>
    async void StartReturning(bool returnValue)
    {
        stopped = true;

        // Task.Delay counts real time, so the pause ignores Time.timeScale.
        await Task.Delay(Mathf.RoundToInt(delay * 1000));

        stopped = false;

        returning = returnValue;
    }
}
