/*
 * Moves the Cinemachine follow target toward the mouse, and on entering a layer-7 trigger applies
 * one camera disruption, chosen at random or forced by the trigger, then hides that trigger. Each
 * new disruption first undoes rotation, viewport, clear flags and overlays, so only one is active
 * at a time.
 */
using Cinemachine;
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
    public Transform followTarget;
    public float followTargetConstraint = 50;

    public CinemachineVirtualCamera cam;

    public GameObject[] cameraProblemOverlays;

    // Update is called once per frame
    void Update()
    {
        Vector2 mousePos = Input.mousePosition;

        // Offset is the mouse distance from screen centre divided by followTargetConstraint: 500
        // pixels right of centre at 50 gives 10 units.
        followTarget.localPosition = new Vector3((mousePos.x - Screen.width / 2) / followTargetConstraint, (mousePos.y - Screen.height / 2) / followTargetConstraint, transform.position.z);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer == 7)
        {
            // A CustomData on the trigger forces that case; without one, -1 means pick randomly.
            ActivateCameraProblem(other.GetComponent<CustomData>() ? other.GetComponent<CustomData>().customInt : -1);

            other.gameObject.SetActive(false);
        }
    }

    void ActivateCameraProblem(int forcedCameraProblem = -1)
    {
        int cameraProblemCount = 3;

        //Reset changed values
        cam.transform.rotation = Quaternion.identity;
        Camera.main.rect = new Rect(0, 0, 1, 1);
        Camera.main.clearFlags = CameraClearFlags.SolidColor;

        foreach (GameObject overlay in cameraProblemOverlays)
        {
            overlay.SetActive(false);
        }

        // The range spans the three built-in cases plus one slot per overlay: with 2 overlays the
        // index is 0 to 4, and 3 or 4 shows an overlay.
        int caseIndex = forcedCameraProblem >= 0 ? forcedCameraProblem : Random.Range(0, cameraProblemCount + cameraProblemOverlays.Length);

        if (caseIndex == 0)
        {
            cam.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 180));
        }
        if (caseIndex == 1)
        {
            // Random.Range accepts its bounds in either order, giving an offset x and y in
            // -0.5..0.5 and a size in 0.5..1.
            Camera.main.rect = new Rect(Random.Range(0.5f, -0.5f), Random.Range(0.5f, -0.5f), Random.Range(1f, 0.5f), Random.Range(1f, 0.5f));
        }
        if (caseIndex == 2)
        {
            // With no clear, pixels from earlier frames stay wherever nothing new is drawn.
            Camera.main.clearFlags = CameraClearFlags.Nothing;
        }
        // Any index past the built-in cases shows one random overlay; a forced 3 does the same.
        if (caseIndex > cameraProblemCount - 1 || forcedCameraProblem == 3)
        {
            cameraProblemOverlays[Random.Range(0, cameraProblemOverlays.Length)].SetActive(true);
        }
    }
}
