// Stand-in for the game's TaleWorlds.CampaignSystem.GameMenus, not the game: menus, options and the
// open menu, drawn as console text.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public class GameMenu
    {
        public delegate void MenuInitializationDelegate(MenuCallbackArgs args);

        internal GameMenu(string stringId, string text, MenuInitializationDelegate init)
        {
            StringId = stringId;
            Text = text;
            Init = init;
        }

        public string StringId { get; }
        internal string Text { get; }
        internal MenuInitializationDelegate Init { get; }
        internal List<GameMenuOption> Options { get; } = new List<GameMenuOption>();
        public IEnumerable<GameMenuOption> MenuOptions => Options;
    }

    public class GameMenuOption
    {
        public delegate bool OnConditionDelegate(MenuCallbackArgs args);
        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

        public enum LeaveType
        {
            Default,
            Submenu,
            Trade,
            Bribe,
            Wait,
            Leave
        }

        internal GameMenuOption(string idString, string text, OnConditionDelegate condition, OnConsequenceDelegate consequence)
        {
            IdString = idString;
            Text = text;
            OnCondition = condition;
            OnConsequence = consequence;
        }

        public string IdString { get; }
        internal string Text { get; }
        public OnConditionDelegate OnCondition { get; set; }
        internal OnConsequenceDelegate OnConsequence { get; }
    }

    public class MenuCallbackArgs
    {
        internal MenuCallbackArgs(MenuContext menuContext)
        {
            MenuContext = menuContext;
        }

        public MenuContext MenuContext { get; }
        public GameMenuOption.LeaveType optionLeaveType;
        public bool IsEnabled = true;
        public TextObject Tooltip;
    }

    public class MenuContext
    {
        public GameMenu GameMenu { get; private set; }

        /// <summary>
        /// Opens the menu: the before-opened event, the menu's init, then the opened event.
        /// </summary>
        public void SwitchToMenu(string menuId)
        {
            GameMenu = Campaign.Current.GameMenus[menuId];
            var args = new MenuCallbackArgs(this);
            CampaignEvents.BeforeGameMenuOpenedEvent.Invoke(args);
            GameMenu.Init?.Invoke(args);
            CampaignEvents.GameMenuOpened.Invoke(args);
        }

        /// <summary>
        /// Draws the open menu: its id and text, the hero's gold, the party's stacks and each
        /// option whose condition holds, with the tooltip of a disabled one.
        /// </summary>
        public void Refresh()
        {
            Console.WriteLine("[" + GameMenu.StringId + "] " + GameMenu.Text);
            Console.WriteLine("Gold: " + Campaign.Current.MainParty.Leader.HeroObject.Gold);
            foreach (var stack in Campaign.Current.MainParty.ItemRoster)
            {
                Console.WriteLine("Item: " + stack.EquipmentElement.Item.StringId + " x" + stack.Amount);
            }
            foreach (var shown in ShownOptions())
            {
                Console.WriteLine("  " + shown.Key.IdString + ": " + shown.Key.Text + (shown.Value.IsEnabled ? "" : " (disabled: " + shown.Value.Tooltip + ")"));
            }
        }

        /// <summary>
        /// The options whose condition holds, each with the arguments its condition filled in.
        /// </summary>
        internal IEnumerable<KeyValuePair<GameMenuOption, MenuCallbackArgs>> ShownOptions()
        {
            foreach (var option in GameMenu.Options.ToList())
            {
                var args = new MenuCallbackArgs(this);
                if (option.OnCondition(args))
                {
                    yield return new KeyValuePair<GameMenuOption, MenuCallbackArgs>(option, args);
                }
            }
        }
    }
}
