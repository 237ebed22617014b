/*
 * Writes a trace line to the debug output on every hourly and every daily campaign tick, but only
 * while a debugger is attached. Each line pairs the campaign time with the wall-clock time, which
 * allows comparing how fast in-game hours pass in real time. The listeners are registered every
 * time a game is loaded.
 */
using System;
using System.Diagnostics;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Privenix
{
    public class PrivenixGameTimeDebug : MBSubModuleBase
    {
        public override void OnGameLoaded(Game game, object initializerObject)
        {
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, HourlyTickEvent);
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, DailyTickEvent);
        }

        private void DailyTickEvent()
        {
            if (Debugger.IsAttached)
            {
                DateTime dt = DateTime.Now;
                // The wall-clock part is minute:second.millisecond from dt. The tick count comes
                // from a second DateTime.Now call, so it can differ slightly from dt.
                Debug.WriteLine(string.Format("DailyTickEvent: CampaignTime: {0}, {1}:{2}.{3}, RealTicks: {4}", Campaign.CurrentTime, dt.Minute, dt.Second, dt.Millisecond, DateTime.Now.Ticks));
            }
        }

        private void HourlyTickEvent()
        {
            if (Debugger.IsAttached)
            {
                DateTime dt = DateTime.Now;
                Debug.WriteLine(string.Format("HourlyTickEvent: CampaignTime: {0}, {1}:{2}.{3}, RealTicks: {4}", Campaign.CurrentTime, dt.Minute, dt.Second, dt.Millisecond, DateTime.Now.Ticks));
            }
        }
    }
}
