// Stand-in for the game's TaleWorlds.MountAndBlade, not the game: the submodule base class whose
// lifecycle methods the launcher calls in the game's place.
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    public class Mission
    {
    }

    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }

        protected virtual void OnApplicationTick(float dt)
        {
        }

        public virtual void BeginGameStart(Game game)
        {
        }

        public virtual void OnCampaignStart(Game game, object starterObject)
        {
        }

        public virtual void OnGameLoaded(Game game, object initializerObject)
        {
        }

        public virtual void OnGameInitializationFinished(Game game)
        {
        }

        public virtual void OnMissionBehaviourInitialize(Mission mission)
        {
        }
    }
}
