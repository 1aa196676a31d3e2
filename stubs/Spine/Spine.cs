// Stand-in for the Spine runtime: DominoManagerUI imports its namespaces and calls nothing.
namespace Spine.Unity
{
    class Namespace
    {
    }
}
