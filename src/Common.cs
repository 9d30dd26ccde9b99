/*
 * Option values: how input is delivered and which element point the cursor targets.
 */
namespace UIRPACore
{
    public class Common
    {
        public enum SimulateModel { Simulate, UIA, Message }
        public enum MouseCursorPosition { Center, TopLeft, TopRight, BottomLeft, BottomRight }
    }
}
