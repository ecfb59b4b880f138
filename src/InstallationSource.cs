/*
 * Where a mod is installed from: an archive or a folder.
 */
namespace Stalker_Mod_Manager {
  internal enum InstallationSource {
    Archive,
    Directory,
  }
}
