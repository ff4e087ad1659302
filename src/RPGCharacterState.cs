/// <summary>
/// Five character states numbered zero to four, so DEFAULT is the enum's default value.
/// </summary>
public enum RPGCharacterState
{
	DEFAULT,
	BLOCKING,
	STRAFING,
	CLIMBING,
	SWIMMING,
}
