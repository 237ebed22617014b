using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Privenix
{
    /// <summary>
    /// Attaches a daily handler when a game starts; the handler does nothing yet.
    /// </summary>
    public class PrivenixCampaignTicks : MBSubModuleBase
    {
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            // Campaign.Current is used here, so this needs a campaign game to be running at start.
            Campaign.Current.DailyTickEvent.AddHandler(PrivenixDailyTickHandler);
        }

        private void PrivenixDailyTickHandler(MBCampaignEvent campaignEvent, object[] delegateParams)
        {
        }
    }
}
