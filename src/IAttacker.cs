/// <summary>
/// Lets an implementer apply damage and an impulse vector to an IHitable target.
/// </summary>
public interface IAttacker
{
    void Attack(IHitable target, int damage, UnityEngine.Vector3 impulse);
}
