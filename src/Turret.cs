/*
 * Turns to face the player each frame and counts a cooldown down. It plays the charge clip once
 * when under half a second remains and fires a bullet from the tip when the cooldown reaches zero.
 * It destroys itself once health is zero or less.
 */
using UnityEngine;

public class turret : MonoBehaviour
{
	public float health = 100;
	public float fireRate = 200;
	public GameObject tip;
	public GameObject bullet;
	public float delay = 1;
	public bool freezeRotation;
	public AudioClip shootClip;
	public AudioClip chargeClip;
	private float cooldown;
	private bool charged;

	// Start is called before the first frame update
	void Start()
	{
		cooldown = delay;
	}

	// Update is called once per frame
	void Update()
	{
		if (cooldown > 0)
			cooldown -= Time.deltaTime;
		Vector2 playerPos = FindObjectOfType<PlayerMovement>().transform.position;
		if (!freezeRotation)
			transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(playerPos.y - transform.position.y, playerPos.x - transform.position.x) * Mathf.Rad2Deg);

		if (cooldown < 0.5f && !charged)
		{
			if (chargeClip)
				GetComponent<AudioSource>().PlayOneShot(chargeClip);
			charged = true;
		}

		if (cooldown <= 0)
		{
			var newBullet = Instantiate(bullet, tip.transform.position, transform.rotation);
			// fireRate is shots per minute: 200 gives 60/200 = 0.3 s, which is already under 0.5,
			// so the charge clip plays on the next frame.
			cooldown = 60 / fireRate;
			if (shootClip)
				GetComponent<AudioSource>().PlayOneShot(shootClip);
			Destroy(newBullet, 5);
			charged = false;
		}

		if (health <= 0)
			Destroy(gameObject);
	}
}
