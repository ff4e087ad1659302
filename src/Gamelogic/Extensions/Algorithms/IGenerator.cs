/*
 * Declares a generator contract where MoveNext advances, Current reads the value and
 * CloneAndRestart returns another generator. The covariant generic form narrows both to TResult.
 */
using Gamelogic.Extensions.Internal;

namespace Gamelogic.Extensions.Algorithms
{
	/** @version 2.0.0 */
	[Version(2, 0, 0)]
	public interface IGenerator
	{
		object Current { get; }
		void MoveNext();
		IGenerator CloneAndRestart();
	}

	/** @version 2.0.0 */
	[Version(2, 0, 0)]
	public interface IGenerator<out TResult>: IGenerator
	{
		new TResult Current { get; }
		new IGenerator<TResult> CloneAndRestart();
	}
}
