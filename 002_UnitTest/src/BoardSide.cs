using UnityEngine;

/// <summary>
/// ボードの位置。左側か右側か。
/// </summary>
public enum BoardSide {
    /// <summary>
    /// Default 0 is Left; Invalid must be assigned explicitly.
    /// </summary>
    Invalid = -1,
	Left = 0,
	Right,
};
