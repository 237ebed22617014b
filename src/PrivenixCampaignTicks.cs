using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Privenix
{
    /// <summary>
    /// Attaches a daily handler when a campaign game starts; the handler does nothing yet.
    /// </summary>
    public class PrivenixCampaignTicks : MBSubModuleBase
    {
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            // Campaign.Current is null in a game without a campaign, such as a custom battle, and
            // then no handler is attached.
            Campaign.Current?.DailyTickEvent.AddHandler(PrivenixDailyTickHandler);
        }

        private void PrivenixDailyTickHandler(MBCampaignEvent campaignEvent, object[] delegateParams)
        {
        }
    }
}
