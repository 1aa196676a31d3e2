// Stand-in for the Spine runtime: DominoManagerUI imports its namespaces and calls nothing.
namespace Spine
{
    class Namespace
    {
    }
}

namespace Spine.Unity
{
    class Namespace
    {
    }
}
