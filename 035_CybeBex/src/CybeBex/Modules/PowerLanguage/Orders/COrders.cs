/*
 * Two-state switch; Disabled is 0, so default(IOGMode) is Disabled.
 */
namespace PowerLanguage
{
	public enum IOGMode {
		Disabled = 0,
		Enabled  = 1,
	}
}
