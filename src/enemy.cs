/*
 * Keeps the enemy's AimConstraint pointed at the object named Player, and once Damage has taken
 * health to zero or below, replaces the enemy with a ragdoll copy thrown upward.
 */
using UnityEngine;
using UnityEngine.Animations;

public class enemy : MonoBehaviour
{
    public float maxHealth = 100f;

    public AimConstraint constraint;

    public Rigidbody2D ragdoll;

    float currentHealth;

    void Start()
    {
        currentHealth = maxHealth;
    }

    void Update()
    {
        ConstraintSource source = new ConstraintSource();
        source.weight = 1;
        source.sourceTransform = GameObject.Find("Player").transform;

        // A source is added only when the list is empty, so index 0 exists for SetSource, which
        // refreshes it every frame.
        if (constraint.sourceCount == 0)
            constraint.AddSource(source);

        constraint.SetSource(0, source);

        if (currentHealth <= 0)
        {
            GameObject deadEnemy = Instantiate(ragdoll.gameObject, transform.position, transform.rotation);

            // The copied scale keeps the ragdoll facing the same way as the enemy.
            deadEnemy.transform.localScale = transform.localScale;

            deadEnemy.GetComponent<Rigidbody2D>().AddForce(transform.up * 3000);

            Destroy(gameObject);
        }
    }

    public void Damage(float amount)
    {
        currentHealth -= amount;
    }
}
