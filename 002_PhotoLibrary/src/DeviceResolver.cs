/*
 * Maps a device description to one LibraryField value through three lookup tiers tried in a fixed
 * order. An exact, case-sensitive model number match comes first. If the model number is missing
 * or unknown, an exact product type string combined with a color string picks the value. If that
 * also fails, or the color is missing, a case-insensitive substring search of the product type for
 * three family words gives a broad fallback, and Field0 is returned when nothing matches. No state
 * is kept between calls, so the result depends only on the three arguments.
 */
using System;

namespace PhotoLibrary
{
    /// <summary>
    /// Static holder with no fields, so nothing has to be initialized before a lookup.
    /// </summary>
    public static class DeviceResolver
    {
        /// <summary>
        /// Never throws for null arguments: each argument is checked before any member of it is
        /// called, and every path ends in a return, so the caller always receives a LibraryField.
        /// Inputs that disagree are settled in favor of the model number. For example, modelNumber
        /// "MC349" with productType "iPhone4,1" and color "white" returns Field1 from the first
        /// tier, and productType and color are never read.
        /// </summary>
        public static LibraryField ResolveModel(string productType, string modelNumber, string color)
        {
            // Null and empty model numbers skip straight to the product type tier. A non-empty
            // value that matches no case also falls through, because the switch has no default
            // branch.
            if (!string.IsNullOrEmpty(modelNumber))
            {
                // Matching is ordinal and case-sensitive, so "mb292", or "MB292" with a trailing
                // space, matches nothing here, and the result then depends on productType and
                // color alone. Each case group returns, so the order of the groups does not change
                // the outcome. A code listed in two groups would be a compile error rather than an
                // ambiguity.
                switch (modelNumber)
                {
                    // Several values in this switch, such as Field1, Field2, Field3, Field12 and
                    // Field13, can also be reached from the product type tier below. A caller can
                    // therefore arrive at them whether it knows the model number or only the
                    // product type and color.
                    case "MB292":
                    case "MB293":
                    case "MB294":
                    case "MC349":
                    case "MC496":
                    case "MC497":
                        return LibraryField.Field1;
                    case "MC769":
                    case "MC770":
                    case "MC916":
                    case "MC773":
                    case "MC774":
                    case "MC775":
                    case "MC957":
                    case "MC755":
                    case "MC763":
                    case "MC764":
                        return LibraryField.Field2;
                    case "MC979":
                    case "MC980":
                    case "MC981":
                    case "MC982":
                    case "MC983":
                    case "MC984":
                    case "MC992":
                    case "MC985":
                    case "MC986":
                    case "MC987":
                        return LibraryField.Field3;
                    case "MC705":
                    case "MC706":
                    case "MC707":
                    case "MD366":
                    case "MD367":
                    case "MD368":
                    case "MC733":
                    case "MC744":
                    case "MC756":
                        return LibraryField.Field4;
                    case "MD328":
                    case "MD329":
                    case "MD330":
                    case "MD369":
                    case "MD370":
                    case "MD371":
                    case "MD363":
                    case "MD364":
                    case "MD365":
                        return LibraryField.Field5;
                    case "MD510":
                    case "MD511":
                    case "MD512":
                    case "MD516":
                    case "MD517":
                    case "MD518":
                    case "MD522":
                    case "MD523":
                    case "MD524":
                    case "ME195":
                    case "ME196":
                    case "ME197":
                        return LibraryField.Field6;
                    case "MD513":
                    case "MD514":
                    case "MD515":
                    case "MD519":
                    case "MD520":
                    case "MD521":
                    case "MD525":
                    case "MD526":
                    case "MD527":
                    case "ME198":
                    case "ME199":
                    case "ME200":
                        return LibraryField.Field7;
                    case "MD528":
                    case "MD529":
                    case "MD530":
                    case "MD534":
                    case "MD535":
                    case "MD536":
                    case "MD540":
                    case "MD541":
                    case "MD542":
                    case "ME215":
                    case "ME216":
                    case "ME217":
                        return LibraryField.Field12;
                    case "MD531":
                    case "MD532":
                    case "MD533":
                    case "MD537":
                    case "MD538":
                    case "MD539":
                    case "MD543":
                    case "MD544":
                    case "MD545":
                    case "ME218":
                    case "ME219":
                    case "ME220":
                        return LibraryField.Field13;
                    case "ME276":
                    case "ME277":
                    case "ME278":
                    case "ME856":
                    case "MF066":
                    case "MF080":
                    case "MF086":
                    case "MF116":
                    case "MF070":
                    case "MF082":
                    case "MF088":
                    case "MF118":
                    case "MF519":
                    case "MF552":
                    case "MF575":
                    case "MF585":
                    case "MF069":
                    case "MF081":
                    case "MF087":
                    case "MF117":
                    case "MF247":
                    case "MF251":
                    case "MF245":
                    case "MF243":
                        return LibraryField.Field14;
                    case "ME279":
                    case "ME280":
                    case "ME281":
                    case "ME860":
                    case "MF074":
                    case "MF083":
                    case "MF089":
                    case "MF120":
                    case "MF076":
                    case "MF085":
                    case "MF091":
                    case "MF123":
                    case "MF544":
                    case "MF569":
                    case "MF580":
                    case "MF594":
                    case "MF075":
                    case "MF084":
                    case "MF090":
                    case "MF121":
                    case "MF248":
                    case "MF252":
                    case "MF246":
                    case "MF244":
                        return LibraryField.Field15;
                    // The groups from here through Field28 map to values that no product type and
                    // color combination returns. A device described only by product type and color
                    // can never resolve to Field16 through Field28.
                    case "MH3F2":
                    case "MH382":
                    case "MH3M2":
                    case "MGPW2":
                    case "MGQ12":
                    case "MGQ32":
                        return LibraryField.Field16;
                    case "MH3G2":
                    case "MH392":
                    case "MH3N2":
                    case "MGYY2":
                    case "MGYW2":
                    case "MH012":
                        return LibraryField.Field17;
                    case "MH3E2":
                    case "MH372":
                    case "MH3L2":
                    case "MGPV2":
                    case "MGQ02":
                    case "MGQ22":
                        return LibraryField.Field18;
                    case "MK6K2":
                    case "MK9H2":
                    case "MK9P2":
                    case "MK872":
                    case "MK8A2":
                    case "MK8E2":
                        return LibraryField.Field19;
                    case "MK6L2":
                    case "MK9J2":
                    case "MK9Q2":
                    case "MK882":
                    case "MK8C2":
                    case "MK8F2":
                        return LibraryField.Field20;
                    case "MK6J2":
                    case "MK9G2":
                    case "MK9N2":
                    case "MK862":
                    case "MK892":
                    case "MK8D2":
                        return LibraryField.Field21;
                    case "ML0G2":
                    case "ML0Q2":
                    case "ML0U2":
                    case "ML3N2":
                    case "ML3W2":
                        return LibraryField.Field22;
                    case "ML0R2":
                    case "ML0V2":
                    case "ML3Q2":
                    case "ML3Z2":
                        return LibraryField.Field23;
                    case "ML0N2":
                    case "ML0T2":
                    case "ML3K2":
                    case "ML3T2":
                        return LibraryField.Field24;
                    case "MLMP2":
                    case "MLMW2":
                    case "MLN02":
                    case "MLPX2":
                    case "MLQ42":
                    case "MLQ72":
                        return LibraryField.Field25;
                    case "MLMQ2":
                    case "MLMX2":
                    case "MLN12":
                    case "MLPY2":
                    case "MLQ52":
                    case "MLQ82":
                        return LibraryField.Field26;
                    case "MM172":
                    case "MM192":
                    case "MM1A2":
                    case "MLYJ2":
                    case "MLYL2":
                    case "MLYM2":
                        return LibraryField.Field27;
                    case "MLMN2":
                    case "MLMV2":
                    case "MLMY2":
                    case "MLPW2":
                    case "MLQ32":
                    case "MLQ62":
                        return LibraryField.Field28;
                    // Field29 through Field35 are shared with the product type tier. For instance,
                    // productType "iPhone4,1" with color "black" yields Field34, the same value as
                    // model "MC918".
                    case "MA501":
                    case "MA712":
                    case "MB384":
                        return LibraryField.Field29;
                    case "MB046":
                    case "MB048":
                    case "MB499":
                        return LibraryField.Field30;
                    case "MC555":
                    case "MB715":
                    case "MB717":
                    case "MB716":
                    case "MB718":
                        return LibraryField.Field31;
                    case "MD126":
                    case "MC318":
                    case "MC319":
                    case "MD128":
                    case "MC603":
                    case "MC605":
                    case "MD146":
                    case "MC676":
                    case "MC678":
                        return LibraryField.Field32;
                    case "MD196":
                    case "MC536":
                    case "MC537":
                    case "MD198":
                    case "MC604":
                    case "MC606":
                    case "MD200":
                    case "MC677":
                    case "MC679":
                        return LibraryField.Field33;
                    case "MC918":
                    case "MC919":
                    case "MD269":
                    case "MD234":
                    case "MD241":
                    case "MD257":
                    case "MD276":
                    case "MD278":
                    case "MD280":
                    case "MD377":
                    case "MD379":
                    case "MD381":
                        return LibraryField.Field34;
                    case "MC920":
                    case "MC921":
                    case "MD271":
                    case "MD237":
                    case "MD244":
                    case "MD260":
                    case "MD277":
                    case "MD279":
                    case "MD281":
                    case "MD378":
                    case "MD380":
                    case "MD382":
                        return LibraryField.Field35;
                    // Field67 and Field68 here are the same values returned for productType
                    // "iPod4,1" below.
                    case "MC540":
                    case "ME178":
                    case "MC544":
                    case "MC547":
                        return LibraryField.Field67;
                    case "MD057":
                    case "ME179":
                    case "MD058":
                    case "MD059":
                        return LibraryField.Field68;
                    // The enum values in this run and the next one are not in ascending order
                    // (Field69, Field74, Field72, Field71, Field73, Field70, then Field78,
                    // Field80, Field79 and so on). Read each group's own return statement rather
                    // than inferring it from its neighbors.
                    case "MD723":
                    case "MD724":
                        return LibraryField.Field69;
                    case "MD717":
                    case "MD718":
                        return LibraryField.Field74;
                    case "MD714":
                    case "MD715":
                        return LibraryField.Field72;
                    case "MC903":
                    case "MC904":
                        return LibraryField.Field71;
                    case "MD720":
                    case "MD721":
                        return LibraryField.Field73;
                    case "MD749":
                    case "MD750":
                        return LibraryField.Field70;
                    case "MKH42":
                    case "MKHX2":
                    case "MKHJ2":
                    case "MKWR2":
                        return LibraryField.Field78;
                    case "MKH02":
                    case "MKHT2":
                    case "MKHC2":
                    case "MKWM2":
                        return LibraryField.Field80;
                    case "MKH62":
                    case "MKJ02":
                    case "MKHL2":
                    case "MKWU2":
                        return LibraryField.Field79;
                    case "MKGX2":
                    case "MKHQ2":
                    case "MKGW2":
                    case "MKWK2":
                        return LibraryField.Field77;
                    case "MKH22":
                    case "MKHV2":
                    case "MKHE2":
                    case "MKWP2":
                        return LibraryField.Field76;
                    case "MKH82":
                    case "MKJ22":
                    case "MKHN2":
                    case "MKWW2":
                        return LibraryField.Field75;
                }
            }
            // Reached when the model number is absent or unrecognized. This tier needs both
            // productType and color to be non-empty. With a null or empty color it is skipped
            // entirely, even for a listed product type, and only the substring fallback below
            // applies. For example, "iPhone5,1" with an empty color ends at Field36 through the
            // fallback, which is also the value a black color would give here.
            if (!string.IsNullOrEmpty(productType))
            {
                if (!string.IsNullOrEmpty(color))
                {
                    // Product types are compared exactly and case-sensitively, so "ipad2,1" misses
                    // here and is caught by the fallback as Field6. Every case in this switch
                    // returns, so a matched product type never reaches the fallback; only unlisted
                    // product types do.
                    switch (productType)
                    {
                        // Both of these identifiers return Field1 whatever the color is, so for
                        // them the color only gates entry to this tier.
                        case "iPad1,1":
                            return LibraryField.Field1;
                        case "iPad1,2":
                            return LibraryField.Field1;
                        case "iPad2,1":
                        case "iPad2,2":
                        case "iPad2,3":
                        case "iPad3,1":
                        case "iPad3,2":
                        case "iPad3,3":
                        case "iPad3,4":
                            // This comparison is exact and case-sensitive, unlike the substring
                            // tests used for some later product types. "Black" or "black & slate"
                            // is not equal to "black", so either one returns Field3.
                            if (color == "black")
                            {
                                return LibraryField.Field2;
                            }
                            return LibraryField.Field3;
                        // Same exact two-way test as above: only the string "black" selects
                        // Field8, and every other non-empty color gives Field9.
                        case "iPad4,1":
                        case "iPad4,2":
                        case "iPad4,3":
                            if (color == "black")
                            {
                                return LibraryField.Field8;
                            }
                            return LibraryField.Field9;
                        // Field10 is returned only for exactly "black"; anything else, including
                        // "Black", gives Field11.
                        case "iPad5,3":
                        case "iPad5,4":
                            if (color == "black")
                            {
                                return LibraryField.Field10;
                            }
                            return LibraryField.Field11;
                        case "iPad2,5":
                            // Here the color is lowercased and searched for "black" anywhere in
                            // it. "Black", "BLACK & Slate" and "space black" all give Field12, and
                            // any other color gives Field13. ToLower uses the current culture.
                            if (color.ToLower().IndexOf("black") > -1)
                            {
                                return LibraryField.Field12;
                            }
                            return LibraryField.Field13;
                        // The iPhone1,1, iPhone1,2 and iPhone2,1 cases ignore color and each
                        // return a fixed value.
                        case "iPhone1,1":
                            return LibraryField.Field29;
                        case "iPhone1,2":
                            return LibraryField.Field30;
                        case "iPhone2,1":
                            return LibraryField.Field31;
                        // Exact, case-sensitive test again: only "black" gives Field32, and every
                        // other color gives Field33.
                        case "iPhone3,1":
                        case "iPhone3,3":
                            if (color == "black")
                            {
                                return LibraryField.Field32;
                            }
                            return LibraryField.Field33;
                        // Only the exact string "black" gives Field34; "Black" and any other color
                        // give Field35.
                        case "iPhone4,1":
                            if (color == "black")
                            {
                                return LibraryField.Field34;
                            }
                            return LibraryField.Field35;
                        case "iPhone5,1":
                        case "iPhone5,2":
                            // Substring test on the lowercased color, so any color containing
                            // "black" in any letter case gives Field36, and all others give
                            // Field37.
                            if (color.ToLower().IndexOf("black") > -1)
                            {
                                return LibraryField.Field36;
                            }
                            return LibraryField.Field37;
                        case "iPhone5,3":
                        case "iPhone5,4":
                            // The tests run in a fixed order and the first hit wins, so a color
                            // naming two of the listed words is decided by its position in this
                            // chain. "blue and white" contains "white" and returns Field38, not
                            // Field41. A color containing none of white, pink, yellow or blue,
                            // such as "green", returns Field42.
                            if (color.ToLower().IndexOf("white") > -1)
                            {
                                return LibraryField.Field38;
                            }
                            if (color.ToLower().IndexOf("pink") > -1)
                            {
                                return LibraryField.Field39;
                            }
                            if (color.ToLower().IndexOf("yellow") > -1)
                            {
                                return LibraryField.Field40;
                            }
                            if (color.ToLower().IndexOf("blue") > -1)
                            {
                                return LibraryField.Field41;
                            }
                            return LibraryField.Field42;
                        case "iPhone6,1":
                        case "iPhone6,2":
                            // Silver and gold each get their own value, and any other color, for
                            // example "space gray", falls to Field43. The same three-way pattern
                            // repeats for iPhone7,2 and iPhone7,1 with their own values.
                            if (color.ToLower().IndexOf("silver") > -1)
                            {
                                return LibraryField.Field44;
                            }
                            if (color.ToLower().IndexOf("gold") > -1)
                            {
                                return LibraryField.Field45;
                            }
                            return LibraryField.Field43;
                        case "iPhone7,2":
                            if (color.ToLower().IndexOf("silver") > -1)
                            {
                                return LibraryField.Field47;
                            }
                            if (color.ToLower().IndexOf("gold") > -1)
                            {
                                return LibraryField.Field48;
                            }
                            return LibraryField.Field46;
                        case "iPhone7,1":
                            if (color.ToLower().IndexOf("silver") > -1)
                            {
                                return LibraryField.Field50;
                            }
                            if (color.ToLower().IndexOf("gold") > -1)
                            {
                                return LibraryField.Field51;
                            }
                            return LibraryField.Field49;
                        case "iPhone8,1":
                            if (color.ToLower().IndexOf("silver") > -1)
                            {
                                return LibraryField.Field53;
                            }
                            // "rose gold" must be tested before "gold" because it contains "gold".
                            // With the order reversed, "Rose Gold" would lowercase to "rose gold",
                            // match the gold test first and return Field54 instead of Field55.
                            if (color.ToLower().IndexOf("rose gold") > -1)
                            {
                                return LibraryField.Field55;
                            }
                            if (color.ToLower().IndexOf("gold") > -1)
                            {
                                return LibraryField.Field54;
                            }
                            return LibraryField.Field52;
                        // Same silver, rose gold, gold, other chain as iPhone8,1, using Field56 to
                        // Field59. The rose gold test again has to stay ahead of the gold test.
                        case "iPhone8,2":
                            if (color.ToLower().IndexOf("silver") > -1)
                            {
                                return LibraryField.Field57;
                            }
                            if (color.ToLower().IndexOf("rose gold") > -1)
                            {
                                return LibraryField.Field59;
                            }
                            if (color.ToLower().IndexOf("gold") > -1)
                            {
                                return LibraryField.Field58;
                            }
                            return LibraryField.Field56;
                        // Same chain again, using Field60 to Field63, with the same ordering rule
                        // for rose gold and gold.
                        case "iPhone8,4":
                            if (color.ToLower().IndexOf("silver") > -1)
                            {
                                return LibraryField.Field61;
                            }
                            if (color.ToLower().IndexOf("rose gold") > -1)
                            {
                                return LibraryField.Field63;
                            }
                            if (color.ToLower().IndexOf("gold") > -1)
                            {
                                return LibraryField.Field62;
                            }
                            return LibraryField.Field60;
                        // The first three iPod identifiers ignore color and each return a fixed
                        // value.
                        case "iPod1,1":
                            return LibraryField.Field64;
                        case "iPod2,1":
                            return LibraryField.Field65;
                        case "iPod3,1":
                            return LibraryField.Field66;
                        case "iPod4,1":
                            // Substring test, so any color containing "black" in any letter case
                            // gives Field67, and all others give Field68.
                            if (color.ToLower().IndexOf("black") > -1)
                            {
                                return LibraryField.Field67;
                            }
                            return LibraryField.Field68;
                    }
                }
            }
            // Fallback tier. It is reached when the model number did not match and either the
            // color was empty or productType is not listed above. Only null is excluded here, not
            // empty: an empty productType contains none of the family words and ends at Field0.
            if (productType != null)
            {
                // Case-insensitive substring search. For example, "iPad6,7" with color "silver" is
                // not in the switch above; it lowercases to "ipad6,7", contains "ipad" and returns
                // Field6.
                if (productType.ToLower().IndexOf("ipad") > -1)
                {
                    return LibraryField.Field6;
                }
                // The three words do not overlap, since "iphone" contains neither "ipad" nor
                // "ipod". The order of these checks therefore matters only for a string that holds
                // more than one of them, where the earlier check wins.
                if (productType.ToLower().IndexOf("iphone") > -1)
                {
                    return LibraryField.Field36;
                }
                // An iPod product type not listed above, or a listed one with an empty color such
                // as "iPod4,1", gets Field69, which the model tier also returns for its own codes.
                if (productType.ToLower().IndexOf("ipod") > -1)
                {
                    return LibraryField.Field69;
                }
            }
            // Default when nothing matched. This covers all three arguments being null, and a
            // product type such as "Unknown1,1" paired with an unrecognized model number.
            return LibraryField.Field0;
        }
    }
}
