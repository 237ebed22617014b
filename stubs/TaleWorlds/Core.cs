// Stand-in for the game's TaleWorlds.Core, not the game: the types and members that the module
// calls, holding plain state; inquiries are printed to the console.
using System;

namespace TaleWorlds.Core
{
    public class Game
    {
    }

    public interface IGameStarter
    {
    }

    public class ItemObject
    {
        public string StringId { get; internal set; }
    }

    public class ItemModifier
    {
    }

    public struct EquipmentElement
    {
        public EquipmentElement(ItemObject item)
        {
            Item = item;
        }

        public ItemObject Item { get; }
    }

    public struct ItemRosterElement
    {
        public ItemRosterElement(ItemObject item, int amount, ItemModifier modifier)
        {
            EquipmentElement = new EquipmentElement(item);
            Amount = amount;
        }

        public EquipmentElement EquipmentElement { get; }
        public int Amount { get; }
        public bool IsEmpty => Amount == 0;
    }

    public class InquiryData
    {
        /// <summary>
        /// This stub keeps only the title and text and drops the buttons, their texts, actions and
        /// sound, which the game's InquiryData keeps.
        /// </summary>
        public InquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown, string affirmativeText, string negativeText, Action affirmativeAction, Action negativeAction, string soundEventPath)
        {
            TitleText = titleText;
            Text = text;
        }

        internal string TitleText { get; }
        internal string Text { get; }
    }

    public class TextInquiryData : InquiryData
    {
        public TextInquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown, string affirmativeText, string negativeText, Action<string> affirmativeAction, Action negativeAction, bool shouldInputBeObfuscated, Func<string, bool> textCondition)
            : base(titleText, text, isAffirmativeOptionShown, isNegativeOptionShown, affirmativeText, negativeText, null, negativeAction, "")
        {
            AffirmativeAction = affirmativeAction;
            TextCondition = textCondition;
        }

        internal Action<string> AffirmativeAction { get; }
        internal Func<string, bool> TextCondition { get; }
    }

    public static class InformationManager
    {
        /// <summary>
        /// The text inquiry on screen, kept until the launcher answers it.
        /// </summary>
        internal static TextInquiryData OpenTextInquiry;

        /// <summary>
        /// Prints the title and text and ignores pauseGameActiveState, where the game shows the
        /// inquiry as a popup.
        /// </summary>
        public static void ShowInquiry(InquiryData data, bool pauseGameActiveState)
        {
            Console.WriteLine("[" + data.TitleText + "] " + data.Text);
        }

        public static void ShowTextInquiry(TextInquiryData data, bool pauseGameActiveState)
        {
            ShowInquiry(data, pauseGameActiveState);
            OpenTextInquiry = data;
        }
    }
}
