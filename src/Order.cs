/*
 * Sort state of a column: none, ascending or descending.
 */
namespace Stalker_Mod_Manager {
  internal enum Order {
    None,
    Ascending,
    Descending,
  }
}
