using UnityEngine;

public class enemyWeapon : MonoBehaviour
{
    /// <summary>
    /// Shots per minute; 200 gives a cooldown of 60 / 200 = 0.3 seconds.
    /// </summary>
    public float fireRate = 200f;
    public float delay = 1;
    public float detectionDistance = 15;

    public GameObject tip;
    public GameObject bullet;
    public GameObject muzzleFlash;

    float cooldown;

    // Start is called before the first frame update
    void Start()
    {
        // The first shot waits for delay seconds instead of firing on the first visible frame.
        cooldown = delay;
    }

    // Update is called once per frame
    void Update()
    {
        if (cooldown > 0)
        {
            cooldown -= Time.deltaTime;
        }

        //Detection distance here because OnBecameVisible is broken
        if (Vector3.Distance(FindObjectOfType<PlayerMovement>().transform.position, transform.position) > detectionDistance)
            return;

        // Firing also needs some camera to be rendering this object, on top of the distance check
        // above.
        if (cooldown <= 0 && GetComponent<Renderer>().isVisible)
        {
            Fire();
        }
    }

    void Fire()
    {
        //play the smoke effect at the end of the barrel
        GameObject smoke = Instantiate(muzzleFlash, tip.transform.position, tip.transform.rotation);
        //spawn bullet
        GameObject thisBullet = Instantiate(bullet, tip.transform.position, tip.transform.rotation);
        if (thisBullet.GetComponent<Rigidbody2D>() != null)
        {
            // Bullets travel along the negative right axis, so the barrel is expected to face
            // local left.
            thisBullet.GetComponent<Rigidbody2D>().AddForce(transform.right * -60000);
        }
        //destroy muzzle flash
        Destroy(smoke, 0.05f);
        //fire rate
        cooldown = 60 / fireRate;
        // Bullets that hit nothing are removed after five seconds.
        Destroy(thisBullet, 5);
    }
}
