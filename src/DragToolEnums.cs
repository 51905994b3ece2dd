namespace UtilitiesPP {
    /// <summary>
    /// Which conversion the drag tool applies.
    /// </summary>
    public enum BuildingDragMode {
        /// <summary>
        /// Default value of the enum.
        /// </summary>
        Upgrade,
        Downgrade,
    }

    /// <summary>
    /// Current phase of the drag tool.
    /// </summary>
    public enum ToolPhase {
        /// <summary>
        /// Default value, so a zeroed field means the tool is off.
        /// </summary>
        Inactive,
        DragSelecting,
        ClickDestination,
    }

}
