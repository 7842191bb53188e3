/*
 * Named job manager events, some of which update a job.
 */
namespace JobObjectModel
{
    public interface IJmEvent
    {
        string EventName { get; }
    }

    public interface IParseAction : IJmEvent
    {
        void Update(IJob job);
    }
}
