namespace Stalker_Mod_Manager {

// The items of MainForm's view drop-down, in their order.
internal enum ViewModeSelection {
    /// <summary>
    /// Icon is 0 and Detailed is 1, matching the drop-down's item indices.
    /// </summary>
    Icon,
    Detailed,
}

}
