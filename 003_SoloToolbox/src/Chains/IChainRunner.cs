/*
 * Runs an action over each chain step, either awaited or synchronously.
 */
namespace Solo.Toolbox.Chains;

public interface IChainRunner<out TStep>
    where TStep : IChainStep
{
    Task RunAllSteps(Func<TStep, Task> stepAction);
    void RunAllSteps(Action<TStep> stepAction);
}
