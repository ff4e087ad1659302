/*
 * Obsolete pull-style generator interfaces in which Next returns an object, or T in the generic
 * form, which hides the base method. The Obsolete attribute raises warnings, not errors.
 */
using System;

namespace Gamelogic.Extensions.Obsolete
{
	[Obsolete("Use the static functions in Gamelogic.Generators.Generator instead.")]
	[Gamelogic.Extensions.Internal.Version(1, 2, 0)]
	public interface IGenerator<out T>: IGenerator
	{
		new T Next();
	}

	[Obsolete("Use the static functions in Gamelogic.Generators.Generator instead.")]
	[Gamelogic.Extensions.Internal.Version(1, 2, 0)]
	public interface IGenerator
	{
		object Next();
	}
}
