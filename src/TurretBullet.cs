/*
 * Flies along its local right axis and checks a 0.1-radius circle each frame. The first collider
 * found that is not on layer 9 ends its flight: it damages a layer-8 player, pushes any
 * Rigidbody2D it hits, schedules its own destruction and stops its child particle emission.
 */
using UnityEngine;

public class turretBullet : MonoBehaviour
{
	public float speed = 5;
	public int damage = 100;
	public bool immediateDestroy;
	private bool canMove = true;
	private bool dying;

	// Update is called once per frame
	void Update()
	{
		if (canMove)
			transform.Translate(Vector3.right * speed * Time.deltaTime);

		if (Physics2D.OverlapCircle(transform.position, 0.1f) && !dying && Physics2D.OverlapCircle(transform.position, 0.1f).gameObject.layer != 9)
		{
			// Set first, so a bullet that stays in contact is handled only once.
			dying = true;
			if (Physics2D.OverlapCircle(transform.position, 0.1f).gameObject.layer == 8)
				Physics2D.OverlapCircle(transform.position, 0.1f).gameObject.GetComponent<PlayerMovement>().Damage(damage);
			if (Physics2D.OverlapCircle(transform.position, 0.1f).GetComponent<Rigidbody2D>())
				Physics2D.OverlapCircle(transform.position, 0.1f).GetComponent<Rigidbody2D>().AddForce(transform.right * speed * 3, ForceMode2D.Impulse);
			canMove = false;
			Destroy(gameObject, immediateDestroy ? 0 : 5);
			if (transform.childCount < 1) return;
			if (!transform.GetChild(0).GetComponent<ParticleSystem>()) return;
			var em = transform.GetChild(0).GetComponentInChildren<ParticleSystem>().emission;
			em.enabled = false;
			damage = 0;
		}
	}
}
