/*
 * A prop with health that takes hits, reacts physically and is replaced by a spawned debris
 * prefab. Hit lowers health, wakes the rigidbody and adds the impulse to its velocity. The hit
 * that ends it notifies listeners, removes the object, plays a sound and rewards the player if
 * they caused it. Touching a Player-tagged object deals 100 damage.
 */
using System;
using UnityEngine;
using Managers;

public class DestructableObject : MonoBehaviour, IHitable
{
    [SerializeField] private int healthMax = 50;
    private int health;
    [SerializeField] private GameObject destructionPrefab; 
    [SerializeField] private float destroyAfterDestructTime = 5f;
    [SerializeField] private string destructSound;
    private Rigidbody rigid;
        
    /// <summary>
    /// Health is 0 until Start runs, so hits before then are ignored.
    /// </summary>
    public bool IsDead => health <= 0;

    public void AddDestroyedListener(Action<DestructableObject> cb)
    {
        DestroyedEvent += cb;
    }
        
    private void Start()
    {
        rigid = GetComponent<Rigidbody>();
        health = healthMax;
    }

    public void Hit(int damage, Vector3 impulse,bool isPlayer)
    {
        if (IsDead)
            return;

        health -= damage;
        if (rigid != null)
        {
            rigid.isKinematic = false;
            rigid.velocity += impulse;
        }

        if (IsDead)
        {
            // Listeners run before Destroy, which Unity defers to the end of the frame, so they
            // still see a live object.
            DestroyedEvent?.Invoke(this);
            Destroy(gameObject);
            Destroy(Instantiate(destructionPrefab,transform.position,transform.rotation),destroyAfterDestructTime);
            AudioManager.PlaySound(destructSound, transform.position);
            if (isPlayer)
            {
                // The integer range excludes 6, so the money is 1 to 5.
                GameManager.Instance.AddMoney(UnityEngine.Random.Range(1,6));
                WantedLevelManager.instance.AddWantedPercents(10);
            }
        }
    }

    private event Action<DestructableObject> DestroyedEvent;

    private void OnCollisionEnter(Collision other)
    {
        if (other.transform.CompareTag("Player"))
        {
            // The impulse points from this object toward the player.
            Hit(100,other.transform.position-transform.position,true);
        }
    }
}
