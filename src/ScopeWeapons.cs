/*
 * Decides by exact, case-sensitive name whether a weapon gets the custom scope: true only for
 * names in the fixed ordinal set, false for null or any unlisted name.
 */
namespace Cs2Telemetry;internal static class ScopeWeapons{
static readonly HashSet<string> ordinary=new(StringComparer.Ordinal){"weapon_glock","weapon_hkp2000","weapon_usp_silencer","weapon_elite","weapon_p250","weapon_fiveseven","weapon_tec9","weapon_cz75a","weapon_deagle","weapon_revolver","weapon_mac10","weapon_mp9","weapon_mp7","weapon_mp5sd","weapon_ump45","weapon_p90","weapon_bizon","weapon_galilar","weapon_famas","weapon_ak47","weapon_m4a1","weapon_m4a1_silencer","weapon_nova","weapon_xm1014","weapon_mag7","weapon_sawedoff","weapon_m249","weapon_negev"};
public static bool UsesCustomScope(string? weapon)=>weapon!=null&&ordinary.Contains(weapon);}
