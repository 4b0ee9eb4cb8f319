/*
 * Tutorial condition that receives the ITutorialsManager through Setup.
 */
using PolymindGames;

namespace Dalmelix.Tutorials
{
    public interface ITutorialCondition
    {
        void Setup(ITutorialsManager tutorialsManager);
    }
}
