/*
 * Runs a loan bank inside town menus: the player borrows and repays gold, and interest is charged
 * once per in-game day. The debt (_saldo) and the count of charged days since a real repayment
 * (_daysSinceLastPayment) live in static fields. Before a save they are written into the main
 * party's item roster as the amounts of two special items. On load they are read back and those
 * items are removed. SetBankFlags turns these two values into flags that gate the borrow option
 * and the town trade option. GameMenuOpened adds the bank menu and its options the first time each
 * menu opens, and it swaps the trade condition in and out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Localization;
using static TaleWorlds.CampaignSystem.GameMenus.GameMenuOption;

namespace Privenix
{
    internal class PrivenixCityBank : MBSubModuleBase
    {
        /// <summary>
        /// These are the ids of the game's own town and trade menus, matched by string. _bankMenuId
        /// is the id of the menu that this class adds.
        /// </summary>
        public static string _townMenuId = "town";
        public static string _tradeMenuId = "trade";
        public static string _bankMenuId = "Bank";
        public static string _bankMenuText = "Visit Bronislaw's Bank...";
        public static string _bankName = "Bronislaw's National Bank of Krenn";
        /// <summary>
        /// BankInit draws one of these names at random each time the bank menu initializes.
        /// </summary>
        public static List<string> _bankersName = new List<string> { "Bronislaw", "Snah", "Vorde", "Skin", "Njord" };
        public CampaignGameStarter _gameStarter;

        /// <summary>
        /// The index values give the position of each option within its menu when AddGameMenuOption
        /// is called.
        /// </summary>
        public static int _optionBankIndex = 0;

        public static string _optionBorrowId = "bank_borrow";
        public static string _optionBorrowText = "Take a loan";
        public static int _optionBorrowIndex = 1;

        public static string _optionRepayId = "bank_repay";
        public static string _optionRepayText = "Repay a loan";
        public static int _optionRepayIndex = 2;

        /// <summary>
        /// This is the cap on a single loan, enforced in BorrowConditions.
        /// </summary>
        public static int _maxLoanAmount = 1000;
        /// <summary>
        /// Borrowing stops once the debt reaches this value. SetBankFlags checks it only while
        /// there are fewer than 5 unpaid days.
        /// </summary>
        public static int _maxTotalLoanAmount = 20000;

        public static string _optionSaldoId = "bank_saldo";
        public static string _optionSaldoText = "Saldo";
        public static int _optionSaldoIndex = 3;

        public static string _optionLeaveId = "leave_bank";
        public static string _optionLeaveText = "Back to city";
        public static int _optionLeaveIndex = 4;

        /// <summary>
        /// This is the daily interest rate as a fraction. A debt of 1500 is charged 15 per day.
        /// </summary>
        public static double _rent = 0.01;
        /// <summary>
        /// The amount the player owes. Because it is static, every instance shares one value, and
        /// OnGameLoaded overwrites it from the save.
        /// </summary>
        public static int _saldo = 0;
        /// <summary>
        /// Counts daily charges since the last repayment of at least 10% of the debt. Interest paid
        /// from the purse does not reset it.
        /// </summary>
        public static int _daysSinceLastPayment = 0;
        public static bool _canDoLoan = true;
        public static bool _canAccessMarket = true;
        public static string _clerkName; 

        /// <summary>
        /// Holds the game's own trade condition while NewTradeCondition replaces it. When it is
        /// null, no replacement is active.
        /// </summary>
        public GameMenuOption.OnConditionDelegate TradeOnCondition = null;

        public override void OnGameLoaded(Game game, object initializerObject)
        {
            base.OnGameLoaded(game, initializerObject);
            _gameStarter = initializerObject as CampaignGameStarter;

            CampaignEvents.GameMenuOpened.AddNonSerializedListener(this, GameMenuOpened);
            CampaignEvents.OnBeforeSaveEvent.AddNonSerializedListener(this, BeforeSaveEvent);
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, CalculateRentEvent);

            // If no roster element matches, FirstOrDefault returns the default element, and
            // IsEmpty tests for that case.
            var bank_account_saldo_item = Campaign.Current.MainParty.ItemRoster.FirstOrDefault(x => x.EquipmentElement.Item.StringId == "bank_account_saldo");
            if (bank_account_saldo_item.IsEmpty)
            {
                _saldo = 0;
            }
            else
            {
                _saldo = bank_account_saldo_item.Amount;
                // The carrier item is removed so it never sits in the inventory during play.
                // BeforeSaveEvent puts it back with the current value.
                Campaign.Current.MainParty.ItemRoster.Remove(bank_account_saldo_item, true);
            }

            var bank_account_DaysSinceLastPayment_item = Campaign.Current.MainParty.ItemRoster.FirstOrDefault(x => x.EquipmentElement.Item.StringId == "bank_account_DaysSinceLastPayment");
            if (bank_account_DaysSinceLastPayment_item.IsEmpty)
            {
                _daysSinceLastPayment = 0;
            }
            else
            {
                _daysSinceLastPayment = bank_account_DaysSinceLastPayment_item.Amount;
                Campaign.Current.MainParty.ItemRoster.Remove(bank_account_DaysSinceLastPayment_item, true);
            }
            // The flags are rebuilt from the restored values, so a loaded game starts with the
            // correct limits.
            SetBankFlags();
        }

        /// <summary>
        /// Sets both flags anew from the unpaid days and the debt, so they open again once these
        /// fall.
        /// </summary>
        private void SetBankFlags()
        {
            _canDoLoan = true;
            _canAccessMarket = true;
            // With 7 unpaid days, loans are blocked but the market stays open. With 12, both are
            // blocked. With 3 days and a debt of 20000, only loans are blocked.
            if (_daysSinceLastPayment >= 5)
            {
                _canDoLoan = false;
                if (_daysSinceLastPayment >= 10)
                {
                    _canAccessMarket = false;
                }
            }
            else
            {
                if (_saldo >= _maxTotalLoanAmount)
                {
                    _canDoLoan = false;
                }
            }
        }

        /// <summary>
        /// Each value is stored as the amount of a dedicated item, so the game's own save of the
        /// roster carries it.
        /// </summary>
        private void BeforeSaveEvent()
        {
            var bank_account_saldo_item = Campaign.Current.MainParty.ItemRoster.FirstOrDefault(x => x.EquipmentElement.Item.StringId == "bank_account_saldo");
            if (bank_account_saldo_item.IsEmpty)
            {
                var item = Campaign.Current.Items.FirstOrDefault(x => x.StringId == "bank_account_saldo");
                Campaign.Current.MainParty.ItemRoster.Add(new ItemRosterElement(item, _saldo, null));
            }
            else
            {
                // The old element is removed and a new one is added, so the stored amount equals
                // the current value rather than a sum of the two.
                Campaign.Current.MainParty.ItemRoster.Remove(bank_account_saldo_item, true);
                Campaign.Current.MainParty.ItemRoster.Add(new ItemRosterElement(bank_account_saldo_item.EquipmentElement.Item, _saldo, null));
            }

            var bank_account_DaysSinceLastPayment_item = Campaign.Current.MainParty.ItemRoster.FirstOrDefault(x => x.EquipmentElement.Item.StringId == "bank_account_DaysSinceLastPayment");
            if (bank_account_DaysSinceLastPayment_item.IsEmpty)
            {
                var item = Campaign.Current.Items.FirstOrDefault(x => x.StringId == "bank_account_DaysSinceLastPayment");
                Campaign.Current.MainParty.ItemRoster.Add(new ItemRosterElement(item, _daysSinceLastPayment, null));
            }
            else
            {
                Campaign.Current.MainParty.ItemRoster.Remove(bank_account_DaysSinceLastPayment_item, true);
                Campaign.Current.MainParty.ItemRoster.Add(new ItemRosterElement(bank_account_DaysSinceLastPayment_item.EquipmentElement.Item, _daysSinceLastPayment, null));
            }
        }

        private void CalculateRentEvent()
        {
            // Campaign.CurrentTime is treated as hours. For example, 48.x gives 0 and triggers a
            // charge, while 49.x gives 1 and skips. Nothing is charged while there is no debt.
            if ((int)Campaign.CurrentTime % 24 == 0 && _saldo > 0)
            {
                // The day is counted before the flags are set. The fifth charge therefore blocks
                // loans at once, and the tenth blocks the market.
                _daysSinceLastPayment++;
                SetBankFlags();

                // A debt of 150 gives 1.5, which rounds to even 2. A debt of 250 gives 2.5, which
                // rounds to 2. A debt of 30 gives 0.3, which rounds to 0 and is then raised to the
                // minimum of 1.
                var moneyToCharge = Convert.ToInt32(Math.Round(_saldo * _rent, MidpointRounding.ToEven));
                if (moneyToCharge < 1)
                {
                    moneyToCharge = 1;
                }
                var playerGold = Campaign.Current.MainParty.Leader.HeroObject.Gold;

                // The comparison is strictly greater, so gold exactly equal to the charge goes to
                // the unpaid branch.
                if (playerGold > moneyToCharge)
                {
                    InformationManager.ShowInquiry(new InquiryData("Message from your bank", "A letter is handed to you by a hooded man in black cloths. You open it and reads:\n " + string.Format("\n\"Dear sir, we have removed interest of {0} denaris from your purse.", moneyToCharge) + "\n \nSincerely " + _bankName + "\"", true, false, "Back", "", null, null, ""), false);
                    Campaign.Current.MainParty.Leader.HeroObject.ChangeHeroGold(moneyToCharge * -1);
                }
                else
                {
                    // Unpaid interest is added to the debt, so the next day's interest is computed
                    // on it as well.
                    _saldo += moneyToCharge;
                    InformationManager.ShowInquiry(new InquiryData("Message from your bank", "Hooded man in black cloths visits you when you are alone at night. He doesn't look happy as he speaks to you:\n " + string.Format("\n\"\"You lack coins to cover the interest of {0} denaris on your loan. Make sure you have more money tomorrow.", moneyToCharge) + string.Format("\nWe will add this amount to your debt and it is now {0} denaris", _saldo) + "\nAnd, hey, remember, we know where you live.\"", true, false, "Back", "", null, null, ""), false);
                }
                // Time speed 0 halts the campaign clock so the player sees the letter before time
                // moves on.
                Campaign.Current.SetTimeSpeed(0);
            }
        }
        
        private void GameMenuOpened(MenuCallbackArgs obj)
        {
            if (obj.MenuContext.GameMenu.StringId == _townMenuId)
            {
                if (!_canAccessMarket)
                {
                    var tradeOption = obj.MenuContext.GameMenu.MenuOptions.FirstOrDefault(x => x.IdString == _tradeMenuId);
                    if (TradeOnCondition == null)
                    {
                        // The original condition is saved only the first time. Later openings
                        // would otherwise store NewTradeCondition itself and lose the game's own
                        // condition.
                        TradeOnCondition = tradeOption.OnCondition;
                    }
                    tradeOption.OnCondition = NewTradeCondition;
                    // Refreshing the menu makes it evaluate the option again with the swapped
                    // condition.
                    Campaign.Current.CurrentMenuContext.Refresh();
                }
                else
                {
                    if (TradeOnCondition != null)
                    {
                        // Restoring runs once the flags allow market access again.
                        // TradeOnCondition is cleared afterwards, so the next block saves the
                        // original again.
                        var tradeOption = Campaign.Current.CurrentMenuContext.GameMenu.MenuOptions.FirstOrDefault(x => x.IdString == _tradeMenuId);
                        if (tradeOption != null)
                        {
                            tradeOption.OnCondition = TradeOnCondition;
                            TradeOnCondition = null;
                            Campaign.Current.CurrentMenuContext.Refresh();
                        }
                    }
                }

                // The bank option and the bank menu are registered together, only once, and only
                // when a CampaignGameStarter was obtained on load.
                if (!obj.MenuContext.GameMenu.MenuOptions.Any(x => x.IdString == _bankMenuId))
                {
                    if (_gameStarter != null)
                    {
                        _gameStarter.AddGameMenuOption(_townMenuId, _bankMenuId, _bankMenuText, OnConditionDelegateBank, OnConsequenceDelegateBank, false, _optionBankIndex);
                        _gameStarter.AddGameMenu(_bankMenuId, _bankName, BankInit);
                    }
                }
            }

            // Each bank option is added separately the first time it is found missing from the
            // open bank menu.
            if (obj.MenuContext.GameMenu.StringId == _bankMenuId)
            {
                if (!obj.MenuContext.GameMenu.MenuOptions.Any(x => x.IdString == _optionBorrowId))
                {
                    if (_gameStarter != null)
                    {
                        _gameStarter.AddGameMenuOption(_bankMenuId, _optionBorrowId, _optionBorrowText, OnConditionDelegateBorrow, OnConsequenceDelegateBorrow, false, _optionBorrowIndex);
                    }
                }

                if (!obj.MenuContext.GameMenu.MenuOptions.Any(x => x.IdString == _optionRepayId))
                {
                    if (_gameStarter != null)
                    {
                        _gameStarter.AddGameMenuOption(_bankMenuId, _optionRepayId, _optionRepayText, OnConditionDelegateRepay, OnConsequenceDelegateRepay, false, _optionRepayIndex);
                    }
                }

                if (!obj.MenuContext.GameMenu.MenuOptions.Any(x => x.IdString == _optionSaldoId))
                {
                    if (_gameStarter != null)
                    {
                        _gameStarter.AddGameMenuOption(_bankMenuId, _optionSaldoId, _optionSaldoText, OnConditionDelegateSaldo, OnConsequenceDelegateSaldo, false, _optionSaldoIndex);
                    }
                }

                if (!obj.MenuContext.GameMenu.MenuOptions.Any(x => x.IdString == _optionLeaveId))
                {
                    if (_gameStarter != null)
                    {
                        // The true argument marks this as the menu's leave option.
                        _gameStarter.AddGameMenuOption(_bankMenuId, _optionLeaveId, _optionLeaveText, OnConditionDelegateLeave, OnConsequenceDelegateLeave, true, _optionLeaveIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Returning true keeps the trade option visible, but it is disabled and shows the tooltip.
        /// The 10% in the tooltip matches the threshold in DoPayback.
        /// </summary>
        private bool NewTradeCondition(MenuCallbackArgs args)
        {
            args.IsEnabled = false;
            args.Tooltip = new TextObject("Pay back at least 10% of loan to get access to market again");
            return true;
        }

        /// <summary>
        /// A new clerk is chosen each time the bank menu initializes, so the name can change
        /// between visits.
        /// </summary>
        private void BankInit(MenuCallbackArgs args)
        {
            Random r = new Random();
            _clerkName = _bankersName[r.Next(0, _bankersName.Count)];
        }

        private void OnConsequenceDelegateBank(MenuCallbackArgs args)
        {
            args.MenuContext.SwitchToMenu(_bankMenuId);
        }
        
        private bool OnConditionDelegateBank(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
            return true;
        }

        private bool OnConditionDelegateBorrow(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Trade;
            // A loan is offered only while _canDoLoan is true.
            return _canDoLoan;
        }

        private void OnConsequenceDelegateBorrow(MenuCallbackArgs args)
        {
            // BorrowConditions decides whether the Borrow button accepts the typed text. DoBorrow
            // runs when the player confirms, and DoCancel runs on Back.
            InformationManager.ShowTextInquiry(new TextInquiryData("Speaking to " + _clerkName, _clerkName + " is sitting on his chair with big book in front of him. He looks up at you and asks:\n \n\"How much do do you want to borrow?\"", true, true, "Borrow", "Back", DoBorrow, DoCancel, false, BorrowConditions), false);
        }

        /// <summary>
        /// "500" passes. "0", "1001" and "abc" are rejected.
        /// </summary>
        private bool BorrowConditions(string input)
        {
            if (int.TryParse(input, out var amount))
            {
                if (amount > 0 && amount <= _maxLoanAmount)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The text has already passed BorrowConditions, so it parses to a value from 1 to 1000. A
        /// single loan can push the debt past the total cap: 19500 plus 1000 gives 20500. The cap
        /// only stops later loans.
        /// </summary>
        private void DoBorrow(string amount)
        {
            var borrow = int.Parse(amount);
            _saldo += borrow;
            // The flags are updated and the menu refreshed before the gold is paid out, so the
            // borrow option reflects the new debt.
            SetBankFlags();
            Campaign.Current.CurrentMenuContext.Refresh();
            Campaign.Current.MainParty.Leader.HeroObject.ChangeHeroGold(borrow);
        }

        private bool OnConditionDelegateRepay(MenuCallbackArgs args)
        {
            args.optionLeaveType = LeaveType.Bribe;
            // The repay option is offered only while there is a debt.
            return _saldo > 0;
        }

        private void OnConsequenceDelegateRepay(MenuCallbackArgs args)
        {
            InformationManager.ShowTextInquiry(new TextInquiryData("Inside vault", string.Format("Well armed guard is watching every step you take.\n\n\n\"So how much, of your {0} coins, do you want to pay back?\" asks {1}", _saldo, _clerkName), true, true, "Pay back", "Back", DoPayback, DoCancel, false, PayBackConditions), false);
        }

        /// <summary>
        /// The amount must be positive and no more than either the debt or the gold carried. With a
        /// debt of 800 and 500 gold, an entry of 600 is rejected.
        /// </summary>
        private bool PayBackConditions(string input)
        {
            var playerGold = Campaign.Current.MainParty.Leader.HeroObject.Gold;
            if (int.TryParse(input, out var amount))
            {
                if (amount > 0 && (amount <= _saldo) && (amount <= playerGold))
                {
                    return true;
                }
            }
            return false;
        }

        private void DoPayback(string amount)
        {
            int payback = int.Parse(amount);
            Campaign.Current.MainParty.Leader.HeroObject.ChangeHeroGold(payback * -1);
            // The ratio uses the debt before subtraction, and validation guarantees that the debt
            // is above zero. With a debt of 1000, paying 100 resets the day count, while paying 99
            // does not.
            if (((double)payback / _saldo) >= 0.1)
            {
                _daysSinceLastPayment = 0;
            }
            _saldo -= payback;
            SetBankFlags();
            Campaign.Current.CurrentMenuContext.Refresh();
        }

        private void OnConsequenceDelegateSaldo(MenuCallbackArgs args)
        {
            // A debt of 0 or below is reported as debt free.
            var txt = (_saldo > 0) ? string.Format("\"Your saldo is {0} denaris\"", _saldo) : "\"You are debt free\"";
            InformationManager.ShowInquiry(new InquiryData("Saldo", txt + " says " + _clerkName, true, false, "Back", "", null, null, ""), false);
        }

        private bool OnConditionDelegateSaldo(MenuCallbackArgs args)
        {
            args.optionLeaveType = LeaveType.Wait;
            // The balance option is always shown, also while loans are blocked.
            return true;
        }

        private void OnConsequenceDelegateLeave(MenuCallbackArgs args)
        {
            // Leaving returns to the town menu, where GameMenuOpened applies the trade rules
            // again.
            args.MenuContext.SwitchToMenu(_townMenuId);
        }

        private bool OnConditionDelegateLeave(MenuCallbackArgs args)
        {
            args.optionLeaveType = LeaveType.Leave;
            return true;
        }

        /// <summary>
        /// Closing the dialog with Back leaves the debt and the gold unchanged.
        /// </summary>
        private void DoCancel()
        {
        }
    }
}
