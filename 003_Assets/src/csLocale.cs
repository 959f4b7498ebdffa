/*
 * Resolves localized text and regional values. csLocaleString holds either plain text or
 * '/'-separated variants of the form "lang|text" and picks the variant for csLocale's current
 * language. csLocale keeps the current language as a static. It derives a default language from
 * the game's LANGUAGE string, converts won amounts with a per-language rate table, and turns ISO
 * region codes into English country names.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class csLocaleString {
	private string[] strRaw;

	public csLocaleString(string strComposite) {
		if (strComposite != null)
			set(strComposite);
	}

	public static csLocaleString Make(string strComposite) {
		if (strComposite == null)
			return null;

		return new csLocaleString(strComposite);
	}

	public void set(string strComposite) {
		if (strComposite == null) {
			strRaw = null;
		} else if (strComposite.Contains("|")) {
			// Any '|' triggers splitting on '/', so "en|Hi/de|Hallo" gives two variants; a '/'
			// inside a variant's text splits it too. Text without '|' stays whole, even if it
			// contains '/'.
			strRaw = strComposite.Split('/');
		} else {
			strRaw = new string[1];
			strRaw[0] = strComposite;
		}
	}

	public bool IsEmpty() {
		return strRaw == null || strRaw.Length == 0 || strRaw[0] == "";
	}

	public override string ToString() {
		if (IsEmpty())
			return "";

		if (!strRaw[0].Contains("|")) {
			return strRaw[0];
		}

		// Prefixes match without regard to case; only the text between the first and second '|' is
		// returned.
		foreach (string s in strRaw) {
			if (s.StartsWith(csLocale.getLanguage(), true, CultureInfo.InvariantCulture))
				return s.Split('|')[1];
		}

		// With no match, the first variant is used.
		return strRaw[0].Split('|')[1];
	}
}

public class csLocale {

	public enum language { ko, en, ja, de, zh_cn, zh_tw, es, pt, ru, IN }
	private static Dictionary<string, int> cl;
	/// <summary>
	/// Indexed by the enum's ordinal, ko through zh_tw; MoneyRate falls back to index 1 for es and
	/// later.
	/// </summary>
	private static double[] fWon2Locale = { 1, 0.0009090909, 0.0909090909, 0.000789, 0.006100, 0.0009090909 };
	private static language curLoc = language.ko;
	public static void setLocale(language loc) {
		curLoc = loc;
	}
	
	public static language getLocale() {
		return curLoc;
	}

	/// <summary>
	/// Enum order decides ties: the first lower-cased name, with '_' turned into '-', found
	/// anywhere in LANGUAGE wins, so "zh-cn" gives zh_cn. An empty or unmatched string gives en.
	/// </summary>
	public static language getDefaultLocale() {
		string loc = csGame.theGame.LANGUAGE;
		int i, nLanguages = System.Enum.GetValues(typeof(language)).Length;
		for (i = 0; i < nLanguages; i++) {
			string strLocale = ((language)i).ToString().ToLower();
			// zh-cn	
			// zh-tw		
			strLocale = strLocale.Replace("_","-");
			if (loc.Contains(strLocale)) {
				return (language)i;
			}
		}
		
		return language.en;	// zh-hk
	}
	
	public static string getLanguage() {
		return curLoc.ToString();
	}

	public static double MoneyRate() {
		return fWon2Locale[(int)curLoc < fWon2Locale.Length ? (int)curLoc : 1];
	}
	
	/// <summary>
	/// Only ko and ja are special-cased; every other language uses index 1 minus 0.01, so 1100 won
	/// gives about 0.99.
	/// </summary>
	public static float GetLocaleMoney(int won) {
		switch (csLocale.getLocale()) {
		case csLocale.language.ko : return won;
		case csLocale.language.ja : return (float)fWon2Locale[2] * won;
		default: return (float)(fWon2Locale[1] * won - 0.01f);
		}
	}

	/// <summary>
	/// The first specific culture whose name contains "-" plus the code supplies its English name;
	/// the part inside parentheses is used, so "English (United States)" gives "United States".
	/// Otherwise RegionInfo is tried, and if that throws, a fixed table applies; an unknown code
	/// comes back upper-cased.
	/// </summary>
	public static string Convert2ISOToLong(string name) {
		name = name.ToUpper();
		RegionInfo regionInfo = null;
		CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
		foreach (CultureInfo ci in cultures) {
			if (ci.ToString().ToUpper().Contains("-" + name)) {
				var str = ci.EnglishName;
				if (str.Contains("(")) {
					int st = str.IndexOf('(');
					str = str.Substring(st + 1, str.IndexOf(')') - st - 1);
				}
				return str;
			}
		}

		try {
			regionInfo = new RegionInfo(name);
		} catch {
			switch (name) {
			case "AD": return "Andorra";
			case "AQ": return "Antarctica";
			case "BT": return "Bhutan";
			case "GG": return "Guernsey";
			case "GW": return "Guinea-Bissau";
			case "HT": return "Haiti";
			case "IM": return "Isle of Man";
			case "JE": return "Jersey";
			case "LS": return "Lesotho";
			case "ME": return "Montenegro";
			case "NA": return "Namibia";
			case "PS": return "Palestine, State of";
			case "RS": return "Serbia";
			}
		}
		
		return (regionInfo != null) ? regionInfo.EnglishName : name;
	}
}
