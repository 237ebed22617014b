/*
 * Adds a game module that hooks into campaign events each time a saved game is loaded. Its
 * lifecycle overrides only pass control to the base class. OnGameLoaded registers handlers for
 * game menus opening, for the hourly campaign tick and for the moment before a save. All of those
 * handlers have empty bodies, so loading adds subscriptions but changes no game state.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace Privenix
{
    public class Privenix : MBSubModuleBase
    {
        /// <summary>
        /// Set only in OnGameLoaded, so it stays null until a game has been loaded.
        /// </summary>
        public CampaignGameStarter _gameStarter;

        public override void OnCampaignStart(Game game, object starterObject)
        {
            base.OnCampaignStart(game, starterObject);
        }

        public override void OnMissionBehaviourInitialize(Mission mission)
        {
            base.OnMissionBehaviourInitialize(mission);
        }

        public override void BeginGameStart(Game game)
        {
            base.BeginGameStart(game);
        }

        public override void OnGameInitializationFinished(Game game)
        {
            base.OnGameInitializationFinished(game);
        }

        public override void OnGameLoaded(Game game, object initializerObject)
        {
            base.OnGameLoaded(game, initializerObject);
            // Each listener is registered with this instance as its owner, and the registration
            // happens again every time a game is loaded.
            CampaignEvents.BeforeGameMenuOpenedEvent.AddNonSerializedListener(this, PrivenixBeforeGameMenuOpenedEvent);
            CampaignEvents.GameMenuOpened.AddNonSerializedListener(this, PrivenixGameMenuOpenedEvent);
            // This hourly hook takes a handler with the (MBCampaignEvent, object[]) shape, unlike
            // the parameterless listeners on CampaignEvents.
            Campaign.Current.HourlyTickEvent.AddHandler(PrivenixHourlyTickHandler);
            // _gameStarter is null when the initializer object is not a CampaignGameStarter.
            _gameStarter = initializerObject as CampaignGameStarter;
            CampaignEvents.OnBeforeSaveEvent.AddNonSerializedListener(this, BeforeSaveEvent);
        }

        private void BeforeSaveEvent()
        {
        }

        private void PrivenixGameMenuOpenedEvent(MenuCallbackArgs obj)
        {
        }

        private void PrivenixBeforeGameMenuOpenedEvent(MenuCallbackArgs obj)
        {
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
        }

        protected override void OnApplicationTick(float dt)
        {
            base.OnApplicationTick(dt);
        }

        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
        }

        /// <summary>
        /// Its signature has to match the delegate that HourlyTickEvent.AddHandler expects, even
        /// though the body does nothing.
        /// </summary>
        private void PrivenixHourlyTickHandler(MBCampaignEvent campaignEvent, object[] delegateParams)
        {
        }
    }
}
