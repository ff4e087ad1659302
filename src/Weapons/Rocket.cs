/*
 * Projectile that stays kinematic until Launch, then steers its velocity toward forward speed on
 * each physics step. It destroys itself after a time limit, or explodes on the first trigger it
 * enters after launch.
 */
namespace Weapons
{
    public class Rocket: UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField] private float speed = 10f;
        [UnityEngine.SerializeField] private float damage = 100;
        [UnityEngine.SerializeField] private float impulse = 15;
        [UnityEngine.SerializeField] private UnityEngine.GameObject afterburnerEffect;
        [UnityEngine.SerializeField] private UnityEngine.GameObject explodePrefab;
        [UnityEngine.SerializeField] private float damageRadius;
        private UnityEngine.Rigidbody rigid;
        private bool launched;
        private float destroyTime;

        private void Start()
        {
            rigid = GetComponent<UnityEngine.Rigidbody>();
            // Kinematic keeps physics from moving it before launch. Launch uses rigid, so it must
            // run after Start.
            rigid.isKinematic = true;
        }

        public void Launch()
        {
            afterburnerEffect.SetActive(true);
            rigid.isKinematic = false;
            launched = true;
            // Lifetime is the time needed to cover 150 units at full speed, so a speed of 10 gives
            // 15 s.
            destroyTime = (150/speed) + UnityEngine.Time.time;
        }

        private void FixedUpdate()
        {
            if(!launched) return;

            // Using fixedDeltaTime as the Lerp factor closes only a fraction of the gap each step
            // (2% at 0.02 s), so the rocket speeds up gradually.
            rigid.velocity = UnityEngine.Vector3.Lerp(rigid.velocity, transform.forward*speed, UnityEngine.Time.fixedDeltaTime);

            if (destroyTime < UnityEngine.Time.time)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
        }

        private void OnTriggerEnter(UnityEngine.Collider other)
        {
            if (!launched) return;

            // Explodes once, even when several triggers are entered in the same step.
            launched = false;
            UnityEngine.Object.Destroy(gameObject);
            // Destroy takes effect at the end of the frame, so transform.position is still valid
            // for the explosion.
            Explosion.Explode(explodePrefab, transform.position, damageRadius, damage, impulse,
                ~UnityEngine.LayerMask.GetMask("Triggers", "Ignore Raycast", "PlayerCarTrigger"));
        }
    }
}
