/*
 * Four vertex states, stored as a byte, numbered 0 to 3.
 */
namespace JobObjectModel
{
    public enum VertexInternalState : byte
    {
        NotReady,
        Ready,
        Scheduled,
        Completed
    }
}
