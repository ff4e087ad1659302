/*
 * Every checkDistanceDelay seconds, activates each living DestructableObject within
 * activateDistance of the player and deactivates the rest. Objects report their destruction
 * through a listener, which takes them out of the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Managers
{
	public class ObjectsManager : MonoBehaviour
	{
		[SerializeField] private float activateDistance = 100f;
		[SerializeField] private float checkDistanceDelay = 2f;
	
		private Transform playerTransform;

		private float nextCheckTime;
		private List<DestructableObject> objects;

		private void Start()
		{
			playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
			// Collected once at Start, so objects created later are not managed.
			objects = FindObjectsOfType<DestructableObject>().ToList();
			foreach (var obj in objects)
			{
				obj.AddDestroyedListener(OnObjectDestroyed);
			}
		}

		private void Update()
		{
			if (nextCheckTime < Time.time)
			{
				nextCheckTime = Time.time + checkDistanceDelay;
				foreach (var obj in objects)
				{
					if (obj.IsDead) continue;
				
					// Compares squared distances, so the default 100 becomes 10000.
					obj.gameObject.SetActive(Vector3.SqrMagnitude(playerTransform.position - obj.transform.position) < activateDistance * activateDistance);
				}
			}
		}

		private void OnObjectDestroyed(DestructableObject obj)
		{
			objects.Remove(obj);
		}
	}
}
