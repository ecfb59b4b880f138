/*
 * Names which of two mods the user picked in the priority dialog.
 */
namespace Stalker_Mod_Manager {
	public enum ModChoice {
		Mod1,
		Mod2,
	}
}
