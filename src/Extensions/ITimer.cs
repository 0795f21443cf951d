/*
 * Contract for a job that exposes one parameterless Execute entry point.
 */
namespace QuasaRio.Utility.Extensions
{
    public interface ITimer
    {
        void Execute();
    }
}
