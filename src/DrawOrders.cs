/// <summary>
/// The numbers should be ordered from "back" to "front".
/// i.e: Images at the back of the game will have a low number (1000).
///      Images towards the front of the game will have a high number (2000).
///      Images at the very very front like debug text will have a higher number.
/// </summary>
namespace BlackAndWhiteBalance
{
    /// <summary>
    /// Values are spaced 1000 apart so new layers can go in between without renumbering.
    /// </summary>
    public enum DrawOrders
    {
        #region Draw Order

        PlayArea = 1000,
        GUI = 2000,
        Debug = 3000,
        #endregion
    }
}
