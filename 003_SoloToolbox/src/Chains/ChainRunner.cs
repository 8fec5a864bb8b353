/*
 * Orders steps into one fixed chain from their dependencies when constructed, then runs a
 * caller-supplied action over each step in that order.
 */
using Solo.Toolbox.Extensions;

namespace Solo.Toolbox.Chains;

public abstract class ChainRunner<TStep> : IChainRunner<TStep>
    where TStep : IChainStep
{
    private readonly List<TStep> _chain;

    /// <summary>
    /// Steps run one at a time, and an exception stops the rest.
    /// </summary>
    public async Task RunAllSteps(Func<TStep, Task> stepAction)
    {
        foreach (var step in _chain)
        {
            await stepAction(step);
        }
    }

    public void RunAllSteps(Action<TStep> stepAction)
    {
        foreach (var step in _chain)
        {
            stepAction(step);
        }
    }

    private List<TStep> BuildChain(IEnumerable<TStep> steps)
    {
        steps = steps.ToList();

        // A step's predecessor is the first listed step it depends on. Steps that depend on none
        // share the null key.
        var groupedByPredecessor =
            steps.GroupBy(x => steps
                .FirstOrDefault(s => x.IsDependentOn(s)))
                .ToList();

        var stepsByPredecessorMap =
            groupedByPredecessor
                .Where(x => x.Key is not null)
                .ToDictionary(x => x.Key!, x => x.ToList());

        // Exactly one step may have no predecessor; if there are none, or several, Single throws.
        return CreateChainDepthFirst(
                groupedByPredecessor
                    .Single(x => x.Key is null)
                    .Single(),
                stepsByPredecessorMap)
            .ToList();
    }

    private static IEnumerable<TStep> CreateChainDepthFirst(
        TStep rootStep,
        IReadOnlyDictionary<TStep, List<TStep>> stepsByPredecessorMap)
    {
        var stack = new Stack<TStep>();

        var visited = new HashSet<TStep>();

        stack.Push(rootStep);

        while (stack.Count > 0)
        {
            var next = stack.Pop();

            if (!visited.Add(next))
            {
                throw new ArgumentException($"Invalid {typeof(TStep).Name} chain");
            }

            if (stepsByPredecessorMap.TryGetValue(next, out var stepsByPredecessor))
            {
                // Children are pushed in descending Order, so the lowest pops first. With B (Order
                // 2) and C (Order 1) under A, the chain is A, C, B.
                stepsByPredecessor
                    .OrderByDescending(x => x.Order)
                    .ForEach(stack.Push);
            }
        }

        return visited;
    }

    protected ChainRunner(IEnumerable<TStep> steps)
    {
        _chain = BuildChain(steps);
    }
}
