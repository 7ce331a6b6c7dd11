/*
 * Fires a hitscan weapon while Fire1 is held and the cooldown has run out. Each shot spends one
 * clip round, shakes the camera briefly, plays a temporary positioned sound, shows a muzzle flash,
 * and raycasts along the barrel. Whatever it hits can take turret or enemy damage, a physics push
 * and a switch press. Recoil kicks the weapon angle, which eases back to rest every frame. Reload
 * empties the clip at once and refills it after reloadTime; both Reload and ShakeCamera are async
 * methods that change state after a real-time delay.
 */
using System.Threading.Tasks;
using Cinemachine;
using UnityEngine;
using UnityEngine.Audio;

public class PlayerWeapon : MonoBehaviour
{
    public Transform weapon;

    public Transform weaponTip;

    public float damage = 25f;
    public float recoil = 35f;
    /// <summary>
    /// The kick angle is recoil plus a random offset within half of this either way: 35 and 10 give
    /// 30 to 40 degrees.
    /// </summary>
    public float recoilRandomness = 10f;
    /// <summary>
    /// Rounds per minute; after each shot the cooldown is 60 / fireRate seconds, so 600 gives 0.1
    /// s.
    /// </summary>
    public float fireRate = 600f;
    public float reloadTime = 2f;
    public float hitForce = 1000f;

    public GameObject hitObject;
    public GameObject muzzleFlash;

    public AudioClip shootSound;
    public AudioMixerGroup shootMixerGroup;

    public int maxAmmo;

    public string reloadAnimation;

    /// <summary>
    /// Rounds left in the clip; firing needs at least 1.
    /// </summary>
    int clipAmmo;

    float cooldown;

    CinemachineVirtualCamera cam;

    /// <summary>
    /// Perlin noise amplitude used during each shot's shake.
    /// </summary>
    float camNoiseAmp;

    Animation reloadAnimationComponent;

    bool reloading;

    void Start()
    {
        reloading = false;
        // The first Animation found among the children plays reloadAnimation.
        reloadAnimationComponent = GetComponentInChildren<Animation>();

        clipAmmo = maxAmmo;

        // Finds the virtual camera anywhere under this object's root, so the player and camera
        // share a hierarchy.
        cam = transform.root.GetComponentInChildren<CinemachineVirtualCamera>();
        camNoiseAmp = 4;
        // Camera shake starts at 0 and is raised only while ShakeCamera runs after each shot.
        cam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain = 0;
    }

    void Update()
    {
        if (cooldown > 0)
        {
            cooldown -= Time.deltaTime;
        }

        // Reload is refused while one is running or when the clip is already full.
        if (Input.GetButton("Reload") && !reloading && clipAmmo != maxAmmo)
        {
            // Emptying the clip first blocks firing until Reload refills it, so remaining rounds
            // are discarded.
            clipAmmo = 0;
            Reload();
            reloadAnimationComponent.Play(reloadAnimation);
        }

        if (Input.GetButton("Fire1") && cooldown <= 0 && clipAmmo > 0)
        {
            ShakeCamera();

            clipAmmo--;

            // A new object per shot carries its own AudioSource at the muzzle, letting overlapping
            // shots play together.
            GameObject shootSoundSource = new GameObject("Shoot Sound");
            shootSoundSource.transform.position = weaponTip.position;
            shootSoundSource.AddComponent(typeof(AudioSource));
            shootSoundSource.GetComponent<AudioSource>().clip = shootSound;
            shootSoundSource.GetComponent<AudioSource>().volume = 0.6f;
            
            // In the last quarter of the clip the sound plays at pitch 3 as a low-ammo cue: with
            // maxAmmo 20, from 5 rounds left.
            if(clipAmmo <= maxAmmo / 4)
                shootSoundSource.GetComponent<AudioSource>().pitch = 3;

            shootSoundSource.GetComponent<AudioSource>().outputAudioMixerGroup = shootMixerGroup;
            shootSoundSource.GetComponent<AudioSource>().Play();
            // Removed once the clip length has passed.
            Destroy(shootSoundSource, shootSound.length);
            //play the smoke effect at the end of the barrel
            GameObject smoke = Instantiate(muzzleFlash, weaponTip.position, weapon.rotation);
            //destroy muzzle flash
            Destroy(smoke, 0.05f);
            //perform raycast relative to the barrel
            RaycastHit2D hit = Physics2D.Raycast(weaponTip.position, weapon.right, 100, 9);
            //if we hit something
            if (hit.transform != null)
            {
                //spawn a hit indicator where the bullet hit
                GameObject objIndicator = Instantiate(hitObject, hit.point, Quaternion.identity);
                //destroy hit indicator after small delay
                Destroy(objIndicator, 0.05f);
                // The checks are independent, so one hit can damage, push and press several
                // components on the same object.
                if (hit.transform.GetComponent<turret>())
                {
                    hit.transform.GetComponent<turret>().health -= damage;
                }
                if (hit.transform.GetComponent<Rigidbody2D>())
                {
                    hit.transform.GetComponent<Rigidbody2D>().AddForceAtPosition(hitForce * weapon.right, hit.point);
                }
                if (hit.transform.GetComponent<switchButton>())
                {
                    hit.transform.GetComponent<switchButton>().Push();
                }
                if (hit.transform.GetComponent<enemy>())
                {
                    hit.transform.GetComponent<enemy>().Damage(damage);
                }
            }

            //fire rate
            cooldown = 60 / fireRate;
            //apply recoil to sprite
            weapon.localRotation = Quaternion.Euler(0f, 0f, recoil + Random.Range(recoilRandomness / 2, -recoilRandomness / 2));
        }
        //recoils up relative to the sprites current rotation when fired, then gradually lerps back upwards to rest
        weapon.localRotation = Quaternion.Lerp(weapon.localRotation, Quaternion.identity, Time.deltaTime * 20);
    }

    /// <summary>
    /// Sets reloading so further reload presses are ignored until the clip refills after reloadTime
    /// seconds of real time, even while Time.timeScale is 0.
    /// </summary>
    async void Reload()
    {
        reloading = true;

        await Task.Delay(Mathf.RoundToInt(reloadTime * 1000));

        clipAmmo = maxAmmo;

        reloading = false;
    }

    /// <summary>
    /// Raises camera noise for about 33 ms of real time per shot, then sets it back to 0.
    /// </summary>
    async void ShakeCamera()
    {
        cam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain = camNoiseAmp;

        await Task.Delay(33);

        cam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain = 0;
    }
}
