/*
 * Tests the bank module end to end through the console launcher. Run finds the module folder,
 * starts the launcher with a save file or the custom-battle flag, feeds it commands and returns
 * all it printed, failing on a nonzero exit. Save writes a save file whose two item stacks carry
 * the debt and the unpaid days, and Last cuts the output down to the final menu drawing. Each test
 * then checks menu lines, refused inputs, messages or the rewritten save file.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace Privenix.Tests
{
    /// <summary>
    /// Each test runs the launcher as its own process, since the bank's state is static, types
    /// commands and reads what it prints.
    /// </summary>
    public class BankTests
    {
        /// <summary>
        /// Climbs from the test output folder through its parents until one holds SubModule.xml;
        /// past the root GetDirectoryName gives null and Path.Combine throws.
        /// </summary>
        private static string Run(string saveFile, params string[] commands)
        {
            var moduleFolder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(moduleFolder, "SubModule.xml")))
            {
                moduleFolder = Path.GetDirectoryName(moduleFolder);
            }
            // Uses the host named by DOTNET_HOST_PATH when it is set, otherwise "dotnet" found on
            // the PATH.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // ArgumentList passes paths containing spaces as single arguments; Launcher.dll comes
            // from the test output folder.
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "Launcher.dll"), moduleFolder, saveFile })
            {
                start.ArgumentList.Add(argument);
            }
            using var launcher = Process.Start(start);
            // Commands are joined without a trailing newline; closing stdin next makes the
            // launcher's ReadLine return null, which ends its loop without a quit command.
            launcher.StandardInput.Write(string.Join("\n", commands));
            launcher.StandardInput.Close();
            // Reading to the end before WaitForExit keeps a full output pipe from blocking the
            // launcher.
            var output = launcher.StandardOutput.ReadToEnd();
            launcher.WaitForExit();
            Assert.Equal(0, launcher.ExitCode);
            return output;
        }

        /// <summary>
        /// A save file with this gold, debt and unpaid days: the bank sets up when a campaign is
        /// loaded.
        /// </summary>
        private static string Save(int gold, int saldo = 0, int days = 0)
        {
            // GetTempFileName creates the file, so the launcher finds it and takes the load path,
            // not a new campaign.
            var file = Path.GetTempFileName();
            // Both item ids must be in the module's item list, or the launcher's lookup throws; a
            // zero amount leaves no stack, since ItemRoster.Add drops it.
            File.WriteAllText(file, $"time 0\ngold {gold}\nitem bank_account_saldo {saldo}\nitem bank_account_DaysSinceLastPayment {days}\n");
            return file;
        }

        /// <summary>
        /// The last drawing of the open menu, from the gold line on.
        /// </summary>
        private static string Last(string output)
        {
            // Refresh prints the gold line right after the menu title; with no drawing at all,
            // LastIndexOf gives -1 and Substring throws.
            return output.Substring(output.LastIndexOf("Gold: "));
        }

        [Fact]
        public void TownShowsTheBankWhoseMenuLeadsBackToTown()
        {
            var output = Run(Save(1000), "menu town", "pick Bank", "pick leave_bank");
            Assert.Contains("  Bank: Visit Bronislaw's Bank...\n  trade: Trade\n", output);
            Assert.Contains("[Bank] Bronislaw's National Bank of Krenn\nGold: 1000\n  bank_borrow: Take a loan\n  bank_saldo: Saldo\n  leave_bank: Back to city\n", output);
            // 18 is the length of the echoed "> pick leave_bank" plus its newline, so the town
            // title must be the very next output.
            Assert.StartsWith("[town] Town", output.Substring(output.IndexOf("> pick leave_bank") + 18));
        }

        [Fact]
        public void LoanRaisesGoldAndDebtWithinItsLimits()
        {
            // The inquiry stays open after a refused input, so 0, 1001 and lots are each refused
            // and 1000 is taken by the same inquiry: gold 1000 + 1000 = 2000.
            var output = Run(Save(1000), "menu town", "pick Bank", "pick bank_borrow", "type 0", "type 1001", "type lots", "type 1000", "pick bank_saldo");
            Assert.Equal(3, Regex.Matches(output, "Input refused: (0|1001|lots)\n").Count);
            Assert.Contains("\"Your saldo is 1000 denaris\"", output);
            Assert.StartsWith("Gold: 2000\n", Last(output));

            // A debt of 20000 blocks further loans and still shows the balance.
            var blocked = Last(Run(Save(1000, 20000), "menu town", "pick Bank"));
            Assert.DoesNotContain("bank_borrow", blocked);
            Assert.Contains("bank_saldo: Saldo", blocked);
        }

        [Fact]
        public void RepaymentOfTenPercentResetsOverdueDaysAndReopensTheMarket()
        {
            // Debt 200, ten unpaid days. 201 exceeds the debt; two payments of 19 give gold 1000 -
            // 38 = 962 and debt 200 - 38 = 162.
            var save = Save(1000, 200, 10);
            var output = Run(save, "menu town", "pick Bank", "pick bank_repay", "type 201", "type 19", "menu town", "pick Bank", "pick bank_repay", "type 19", "menu town", "save");
            Assert.Contains("Input refused: 201\n", output);
            // Looks only at the town drawing after the first payment of 19, where the market is
            // still closed.
            Assert.Contains("  trade: Trade (disabled:", output.Substring(output.IndexOf("> menu town", output.IndexOf("type 19"))));
            // Loans, blocked by the overdue days, are offered again as soon as the menu is redrawn.
            Assert.Contains("> type 19\n[Bank] Bronislaw's National Bank of Krenn\nGold: 962\n  bank_borrow: Take a loan\n", output);
            // The unpaid-days line is gone: the days were reset, and a zero stack is not saved.
            Assert.Equal(new[] { "time 0", "gold 962", "item bank_account_saldo 162" }, File.ReadAllLines(save));
            Assert.Contains("  trade: Trade\n", Last(output));

            // No more than the gold on hand.
            Assert.Contains("Input refused: 51\n", Run(Save(50, 1000), "menu town", "pick Bank", "pick bank_repay", "type 51"));
        }

        [Fact]
        public void CustomBattleStartsWithoutACampaign()
        {
            // The flag takes the launcher's battle branch, where Campaign.Current is null.
            Assert.Contains("Custom battle started", Run("--custom-battle"));
        }

        [Fact]
        public void SaldoTellsTheDebtFree()
        {
            Assert.Contains("[Saldo] \"You are debt free\" says ", Run(Save(1000), "menu town", "pick Bank", "pick bank_saldo"));
        }

        [Fact]
        public void DailyInterestIsTakenFromGoldOrAddedToTheDebt()
        {
            // 1% of 1500 is 15, so gold 1000 - 15 = 985; the bank pauses time after the first day,
            // so the 48-hour wait stops at hour 24 and interest is charged once.
            var output = Run(Save(1000, 1500), "menu town", "wait 48");
            Assert.Single(Regex.Matches(output, "removed interest of 15 denaris"));
            Assert.Contains("Hour 24, game paused", output);
            Assert.StartsWith("Gold: 985\n", Last(output));

            // Gold equal to the charge is not enough; 1% of 50 is raised to 1; no debt, no charge.
            var unpaid = Run(Save(15, 1500), "wait 24");
            Assert.Contains("interest of 15 denaris on your loan", unpaid);
            Assert.Contains("it is now 1515 denaris", unpaid);
            Assert.Contains("removed interest of 1 denaris", Run(Save(1000, 50), "wait 24"));
            Assert.DoesNotContain("Message from your bank", Run(Save(1000), "wait 24"));
        }

        [Fact]
        public void OverdueDaysBlockLoansThenTheMarket()
        {
            // Four unpaid days plus one waited day make five: loans are offered before the wait
            // and hidden after it.
            var fifth = Run(Save(1000, 100, 4), "menu town", "pick Bank", "wait 24", "menu town", "pick Bank");
            Assert.Contains("bank_borrow", fifth.Substring(0, fifth.IndexOf("> wait")));
            Assert.DoesNotContain("bank_borrow", Last(fifth));
            Assert.Contains("bank_saldo: Saldo", Last(fifth));

            // Nine days plus one make ten, which disables the market with this tooltip.
            var tenth = Run(Save(1000, 100, 9), "menu town", "wait 24", "menu town");
            Assert.Contains("  trade: Trade\n", tenth.Substring(0, tenth.IndexOf("> wait")));
            Assert.Contains("  trade: Trade (disabled: Pay back at least 10% of loan to get access to market again)\n", Last(tenth));
        }

        [Fact]
        public void SaveThenLoadKeepsDebtAndOverdueDays()
        {
            var save = Save(1000);
            var saved = new[] { "time 24", "gold 1495", "item bank_account_saldo 500", "item bank_account_DaysSinceLastPayment 1" };
            // Borrowing 500 lifts gold to 1500; a day's 1% interest of 5 is paid from it, leaving
            // 1495 and one unpaid day.
            Run(save, "menu town", "pick Bank", "pick bank_borrow", "type 500", "wait 24", "save");
            Assert.Equal(saved, File.ReadAllLines(save));

            var loaded = Run(save, "menu town", "save");
            // The stacks read from the file are out of the party's roster once the game runs, yet
            // saving writes the same lines back.
            Assert.DoesNotContain("Item:", loaded.Substring(0, loaded.IndexOf("> save")));
            Assert.Equal(saved, File.ReadAllLines(save));
        }
    }
}
