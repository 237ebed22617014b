// Stand-in for the game, not the game: a console launcher that loads the module from its
// SubModule.xml as the game does, starts a custom battle or starts or loads a campaign, and plays
// the game's part through commands typed one per line: menu ID, pick ID, type TEXT, wait N, save,
// quit.
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Launcher
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string moduleFolder = args[0], saveFile = args[1];
            var module = XDocument.Load(Path.Combine(moduleFolder, "SubModule.xml")).Root;
            var subModules = new List<MBSubModuleBase>();
            foreach (var subModule in module.Element("SubModules").Elements("SubModule"))
            {
                var assembly = Assembly.LoadFrom(Path.GetFullPath(Path.Combine(moduleFolder, "bin", "Win64_Shipping_Client", Value(subModule, "DLLName"))));
                subModules.Add((MBSubModuleBase)Activator.CreateInstance(assembly.GetType(Value(subModule, "SubModuleClassType"), true)));
                subModules.Last().OnSubModuleLoad();
            }

            if (saveFile == "--custom-battle")
            {
                // A custom battle is a game with no campaign: Campaign.Current stays null.
                var battle = new Game();
                subModules.ForEach(x => x.BeginGameStart(battle));
                subModules.ForEach(x => x.OnGameStart(battle, null));
                subModules.ForEach(x => x.OnGameInitializationFinished(battle));
                Console.WriteLine("Custom battle started");
                return;
            }

            var campaign = Campaign.Current = new Campaign();
            foreach (var xmlName in module.Element("Xmls").Elements("XmlNode").Select(x => x.Element("XmlName")).Where(x => (string)x.Attribute("id") == "Items"))
            {
                // Only each item's id is read here; the game reads every item's full definition
                // from these files.
                var items = XDocument.Load(Path.Combine(moduleFolder, "ModuleData", (string)xmlName.Attribute("path") + ".xml")).Root.Elements("Item");
                campaign.Items.AddRange(items.Select(x => new ItemObject { StringId = (string)x.Attribute("id") }));
            }
            var starter = new CampaignGameStarter();
            starter.AddGameMenu("town", "Town", null);
            starter.AddGameMenuOption("town", "trade", "Trade", x => { x.optionLeaveType = GameMenuOption.LeaveType.Trade; return true; }, x => Console.WriteLine("(the market opens)"), false, 0);

            var hero = campaign.MainParty.Leader.HeroObject;
            var game = new Game();
            bool loaded = File.Exists(saveFile);
            hero.Gold = 1000;
            if (loaded)
            {
                // Only time, gold and item stacks are read back, one "key value" line each; the
                // game's own save holds the whole campaign state.
                foreach (var words in File.ReadAllLines(saveFile).Select(x => x.Split(' ')))
                {
                    if (words[0] == "time") campaign.Hours = int.Parse(words[1]);
                    if (words[0] == "gold") hero.Gold = int.Parse(words[1]);
                    if (words[0] == "item") campaign.MainParty.ItemRoster.Add(new ItemRosterElement(campaign.Items.First(x => x.StringId == words[1]), int.Parse(words[2]), null));
                }
            }
            subModules.ForEach(x => x.BeginGameStart(game));
            subModules.ForEach(x => x.OnGameStart(game, starter));
            subModules.ForEach(x => { if (loaded) x.OnGameLoaded(game, starter); else x.OnCampaignStart(game, starter); });
            subModules.ForEach(x => x.OnGameInitializationFinished(game));
            Console.WriteLine(loaded ? "Campaign loaded from " + saveFile : "New campaign");

            var menu = campaign.CurrentMenuContext;
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                Console.WriteLine("> " + line);
                var command = line.Split(' ', 2);
                var text = command.Length > 1 ? command[1] : "";
                if (command[0] == "menu" && campaign.GameMenus.ContainsKey(text))
                {
                    menu.SwitchToMenu(text);
                }
                else if (command[0] == "pick" && menu.GameMenu != null)
                {
                    var shown = menu.ShownOptions().FirstOrDefault(x => x.Key.IdString == text && x.Value.IsEnabled);
                    if (shown.Key == null) Console.WriteLine("No enabled option " + text);
                    else shown.Key.OnConsequence(shown.Value);
                }
                else if (command[0] == "type" && InformationManager.OpenTextInquiry != null)
                {
                    var inquiry = InformationManager.OpenTextInquiry;
                    if (inquiry.TextCondition(text))
                    {
                        InformationManager.OpenTextInquiry = null;
                        inquiry.AffirmativeAction(text);
                    }
                    else Console.WriteLine("Input refused: " + text);
                }
                else if (command[0] == "wait")
                {
                    campaign.SetTimeSpeed(1);
                    for (int hour = 0; hour < int.Parse(text) && campaign.TimeSpeed > 0; hour++)
                    {
                        campaign.Hours++;
                        CampaignEvents.HourlyTickEvent.Invoke();
                        campaign.HourlyTickEvent.RunHandlers();
                        if (campaign.Hours % 24 == 0)
                        {
                            CampaignEvents.DailyTickEvent.Invoke();
                            campaign.DailyTickEvent.RunHandlers();
                        }
                    }
                    Console.WriteLine("Hour " + campaign.Hours + (campaign.TimeSpeed == 0 ? ", game paused" : ""));
                }
                else if (command[0] == "save")
                {
                    CampaignEvents.OnBeforeSaveEvent.Invoke();
                    var stacks = campaign.MainParty.ItemRoster.Select(x => "item " + x.EquipmentElement.Item.StringId + " " + x.Amount);
                    File.WriteAllLines(saveFile, new[] { "time " + campaign.Hours, "gold " + hero.Gold }.Concat(stacks));
                    Console.WriteLine("Saved to " + saveFile);
                }
                else
                {
                    Console.WriteLine("Cannot do: " + line);
                }
                if (menu.GameMenu != null)
                {
                    menu.Refresh();
                }
            }
        }

        private static string Value(XElement element, string name)
        {
            return (string)element.Element(name).Attribute("value");
        }
    }
}
