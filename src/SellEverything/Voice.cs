/*
 * Supplies the spoken lines for the two sell menus, a terse shop keeper for health, upgrades and
 * items and a smooth Taxman for selling teammates, plus two error lines. Each method either
 * returns one fixed string or picks one of several at random, with amounts and names filled in.
 */
using System;

namespace SellEverything
{
    /// <summary>
    /// Themed lines for the shop keeper and the Taxman.
    /// One line is picked at random per event.
    /// </summary>
    internal static class Voice
    {
        /// <summary>
        /// A single generator is reused for every pick, because Random instances created in quick
        /// succession can start from the same clock-based seed and repeat each other's picks.
        /// </summary>
        static readonly Random Rng = new Random();

        /// <summary>
        /// Rng.Next(n) returns 0 to n-1, so every line is equally likely; every caller passes at
        /// least two lines.
        /// </summary>
        static string Pick(params string[] lines) => lines[Rng.Next(lines.Length)];

        // ----- Shop keeper -----

        public static string ShopGreeting() => Pick(
            "SECURITY UNIT ACTIVE. ALL TRANSACTIONS ARE MONITORED.",
            "STATE YOUR BUSINESS, SEMIBOT. SLOWLY.",
            "BUYBACK PERMITTED. SHOPLIFTING IS NOT. I AM WATCHING.",
            "HANDS WHERE I CAN SEE THEM. WHAT ARE YOU SELLING.",
            "ROY'S SERVICE STATION. NO RUNNING. NO GRABBING. NO FUNNY BUSINESS.");

        /// <summary>
        /// k is already in thousands and appears as "$kK", so 3 reads "$3K".
        /// </summary>
        public static string ShopHealthSold(int hp, int k) => Pick(
            $"{hp} HP CONFISCATED. ${k}K ISSUED. MOVE ALONG.",
            $"INTEGRITY REMOVED: {hp} HP. ${k}K PAID. YOU ARE NOW EASIER TO THROW OUT.",
            $"{hp} HP LOGGED AS EVIDENCE. ${k}K RELEASED. DO NOT FALL OVER IN MY STORE.");

        /// <summary>
        /// The upgrade name is uppercased with the current culture to match the shop keeper's
        /// all-caps voice.
        /// </summary>
        public static string ShopUpgradeSold(string up, int k) => Pick(
            $"{up.ToUpper()} MODULE SEIZED. ${k}K ISSUED. YOU ARE NO LONGER A THREAT.",
            $"{up.ToUpper()} REMOVED FOR SECURITY REASONS. ${k}K. DO NOT ASK FOR IT BACK.",
            $"{up.ToUpper()} STRIPPED. ${k}K PAID. EASIER TO CATCH NOW.");

        public static string ShopItemSold(string item, int k) => Pick(
            $"{item.ToUpper()} INSPECTED AND RETURNED TO STOCK. ${k}K. RECEIPT LOGGED.",
            $"{item.ToUpper()} TAKEN INTO CUSTODY. ${k}K. NON-NEGOTIABLE.",
            $"PROOF OF PURCHASE VERIFIED. {item.ToUpper()} RECLAIMED. ${k}K ISSUED.");

        public static string ShopNothing() => Pick(
            "NOTHING TO DECLARE. THEN STOP WASTING MY TIME.",
            "YOU OWN NOTHING. THIS IS NOT SUSPICIOUS AT ALL.");

        /// <summary>
        /// Both refusal lines are fixed strings with no random choice.
        /// </summary>
        public static string ShopWrongPlace() =>
            "BUYBACK IS ONLY PROCESSED UNDER SECURITY SUPERVISION. RETURN TO ROY'S.";

        public static string ShopNoFriends() =>
            "SEMIBOT TRAFFICKING IS PROHIBITED ON THESE PREMISES. TAKE IT UP WITH THE TAXMAN.";

        // ----- The Taxman (destroys your crew instead of your goods) -----

        public static string TaxGreeting() => Pick(
            "Your quota looks... ambitious. Perhaps a colleague could help. Financially.",
            "Every semibot is an asset. Some assets are worth more liquidated.",
            "The debt does not care who pays it. Choose.",
            "Teamwork is valuable. Team members are more valuable.");

        /// <summary>
        /// The teammate's name is left in its own case, unlike shop lines, because the Taxman
        /// speaks in normal case.
        /// </summary>
        public static string TaxFriendSold(string friend, int k) => Pick(
            $"{friend} has been decommissioned. ${k}K applied to your debt. Efficient.",
            $"Asset {friend} liquidated. ${k}K. They will be recycled. Probably.",
            $"Thank you for your contribution. {friend}'s contribution was larger. ${k}K.",
            $"{friend} is no longer a liability. ${k}K credited.");

        public static string TaxNoFriends() => Pick(
            "No assets available for liquidation. How lonely.",
            "Everyone else is already broken. Get back to work.");

        public static string TaxShopOnly() =>
            "Personal parts and purchases are traded at Roy's. Your colleagues are traded here.";

        // ----- Errors -----

        public static string Broken() => "ERR: TRANSACTION FAILED. NO VALUE EXCHANGED.";
        /// <summary>
        /// Used when the asset picked in the menu is no longer owned by the player.
        /// </summary>
        public static string GoneAlready() => "THAT ASSET IS NO LONGER IN YOUR POSSESSION.";
    }
}
