/*
 * Takes damage with an impulse and a player-source flag, and reports whether it is dead.
 */
using UnityEngine;

public interface IHitable
{
	void Hit(int damage, Vector3 impulse, bool isPlayerDamager);

    bool IsDead { get; }
}
