/*
 * A step reports its dependencies and its Order among siblings, which is zero by default.
 */
namespace Solo.Toolbox.Chains;

public interface IChainStep
{
    bool IsDependentOn(IChainStep step);
    int Order => 0;
}
