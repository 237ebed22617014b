// Stand-in for the game's TaleWorlds.CampaignSystem, not the game: the running campaign with its
// party, hero, items, menus and events. It holds state and calls the handlers it was handed; the
// launcher moves time and fires the events.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    public class Campaign
    {
        public static Campaign Current { get; internal set; }

        /// <summary>
        /// Campaign time in hours.
        /// </summary>
        public static float CurrentTime => Current.Hours;

        internal int Hours;
        internal int TimeSpeed;
        internal readonly CampaignEvents Events = new CampaignEvents();
        internal readonly Dictionary<string, GameMenu> GameMenus = new Dictionary<string, GameMenu>();

        public MobileParty MainParty { get; } = new MobileParty();
        public List<ItemObject> Items { get; } = new List<ItemObject>();
        public MenuContext CurrentMenuContext { get; } = new MenuContext();
        public MBCampaignEvent HourlyTickEvent { get; } = new MBCampaignEvent();
        public MBCampaignEvent DailyTickEvent { get; } = new MBCampaignEvent();

        public void SetTimeSpeed(int speed)
        {
            TimeSpeed = speed;
        }
    }

    /// <summary>
    /// The campaign's events; their listeners belong to the running campaign.
    /// </summary>
    public class CampaignEvents
    {
        private readonly MbEvent<MenuCallbackArgs> _beforeGameMenuOpened = new MbEvent<MenuCallbackArgs>();
        private readonly MbEvent<MenuCallbackArgs> _gameMenuOpened = new MbEvent<MenuCallbackArgs>();
        private readonly MbEvent _onBeforeSave = new MbEvent();
        private readonly MbEvent _hourlyTick = new MbEvent();
        private readonly MbEvent _dailyTick = new MbEvent();

        public static MbEvent<MenuCallbackArgs> BeforeGameMenuOpenedEvent => Campaign.Current.Events._beforeGameMenuOpened;
        public static MbEvent<MenuCallbackArgs> GameMenuOpened => Campaign.Current.Events._gameMenuOpened;
        public static MbEvent OnBeforeSaveEvent => Campaign.Current.Events._onBeforeSave;
        public static MbEvent HourlyTickEvent => Campaign.Current.Events._hourlyTick;
        public static MbEvent DailyTickEvent => Campaign.Current.Events._dailyTick;
    }

    public class MbEvent
    {
        private readonly List<System.Action> _listeners = new List<System.Action>();

        /// <summary>
        /// The owner is ignored in this stub; the game keeps it with each listener so that all
        /// listeners of one owner can be removed at once.
        /// </summary>
        public void AddNonSerializedListener(object owner, System.Action action)
        {
            _listeners.Add(action);
        }

        internal void Invoke()
        {
            _listeners.ForEach(listener => listener());
        }
    }

    public class MbEvent<T>
    {
        private readonly List<System.Action<T>> _listeners = new List<System.Action<T>>();

        public void AddNonSerializedListener(object owner, System.Action<T> action)
        {
            _listeners.Add(action);
        }

        internal void Invoke(T arg)
        {
            _listeners.ForEach(listener => listener(arg));
        }
    }

    public class MBCampaignEvent
    {
        public delegate void CampaignEventDelegate(MBCampaignEvent campaignEvent, object[] delegateParams);

        private readonly List<CampaignEventDelegate> _handlers = new List<CampaignEventDelegate>();

        public void AddHandler(CampaignEventDelegate handler)
        {
            _handlers.Add(handler);
        }

        internal void RunHandlers()
        {
            _handlers.ForEach(handler => handler(this, new object[0]));
        }
    }

    public class CampaignGameStarter : IGameStarter
    {
        public void AddGameMenu(string menuId, string menuText, GameMenu.MenuInitializationDelegate initDelegate)
        {
            Campaign.Current.GameMenus[menuId] = new GameMenu(menuId, menuText, initDelegate);
        }

        /// <summary>
        /// Puts the option at its index in the menu, or last when the menu has fewer options.
        /// </summary>
        public void AddGameMenuOption(string menuId, string optionId, string optionText, GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, bool isLeave, int index)
        {
            var options = Campaign.Current.GameMenus[menuId].Options;
            options.Insert(System.Math.Min(index, options.Count), new GameMenuOption(optionId, optionText, condition, consequence));
        }
    }

    public class MobileParty
    {
        public ItemRoster ItemRoster { get; } = new ItemRoster();
        public CharacterObject Leader { get; } = new CharacterObject();
    }

    public class CharacterObject
    {
        public Hero HeroObject { get; } = new Hero();
    }

    public class Hero
    {
        public int Gold { get; internal set; }

        public void ChangeHeroGold(int changeAmount)
        {
            Gold += changeAmount;
        }
    }

    /// <summary>
    /// The party's item stacks, one for each item.
    /// </summary>
    public class ItemRoster : IEnumerable<ItemRosterElement>
    {
        private readonly List<ItemRosterElement> _stacks = new List<ItemRosterElement>();

        public void Add(ItemRosterElement element)
        {
            var item = element.EquipmentElement.Item;
            var amount = element.Amount + _stacks.Where(x => x.EquipmentElement.Item == item).Sum(x => x.Amount);
            _stacks.RemoveAll(x => x.EquipmentElement.Item == item);
            if (amount != 0)
            {
                _stacks.Add(new ItemRosterElement(item, amount, null));
            }
        }

        public void Remove(ItemRosterElement element, bool wholeStack)
        {
            _stacks.RemoveAll(x => x.EquipmentElement.Item == element.EquipmentElement.Item);
        }

        public IEnumerator<ItemRosterElement> GetEnumerator()
        {
            return _stacks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    /// <summary>
    /// The module's using lines name this namespace; it calls none of its types.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
