using Xunit;

namespace Brasatro.Tests
{
    /// <summary>Tests that run the engine stand-in share its static state, so they run one at a time.</summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public sealed class EngineCollection { }
}
