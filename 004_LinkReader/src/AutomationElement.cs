// System

namespace LinkReader
{
    /// <summary>
    /// Has no fields or behavior; constructing one does no work.
    /// </summary>
    class AutomationElement
    {
        public AutomationElement()
        {
        }
    }
}
