namespace Stalker_Mod_Manager {

// What MainForm asks of the program: App serves it.
internal interface MainFormService {
    MainForm.ModInfo InstallMod(string modPath);
    void UninstallMod(string mod, bool isActive);
    MainForm.ModInfo EnableMod(string mod);
    MainForm.ModInfo DisableMod(string mod);
    MainForm.ModInfo[] GetModInfo();
}

}
