using UnityEngine;

/// <summary>
/// Localised UI strings, looked up by enum value in the per-language tables.
/// </summary>
public class csText {
	public enum Type {
		/// <summary>
		/// Each value is an index into the ko, ja and en txt arrays. Those arrays must follow this
		/// order exactly, and every entry added here needs a slot in each table. Renumbering an
		/// entry shifts every text after it.
		/// </summary>
		NONE = -1,
		Launch = 0,
		OK = 1,
		CANCEL =2,
		GAME_GUESTLOGIN = 3,
		ACT_1stARM = 4,
		ACT_2ndARM = 5,
		GAME_CONFIG = 6,
		GAME_CREDIT = 7,
		MSG_WAIT = 8,
		DLG_BACK = 9,
		DLG_EXIT = 10,
		DLG_CLOSE = 11,
		DLG_RESUME = 12,
		FANCY_LEVEL_NAME = 13,
		LIMITED_MEMBER = 14,
		WARSERVER_UPDATING = 15,
		FR_R0 = 16,
		FR_R1 = 17,
		FR_R2 = 18,
		FR_APPLY_CHANGE = 19,
		FR_R3 = 20,
		FR_R4 = 21,
		FR_DISCONNECT = 22,
		FR_R5 = 23,
		INAPP_PURCHASE = 24,
		INAPP_ADS_REMOVE = 25,
		INAPP_ELRORO = 26,
		INAPP_GOLD = 27,
		INAPP_GROUPNAME = 28,
		INAPP_R0 = 29,
		OPT_MENU = 30,
		OPT_USERNAME = 31,
		OPT_CREDIT_RATING = 32,
		DLG_NETWORKFAIL = 33,
		EXIT_GAME = 34,
		RECONNECT = 35,
		SERVER_R0 = 36,
		SERVER_R1 = 37,
		SERVER_R2 = 38,
		GAME_CRASHED_LASTTIME = 39,
		OPT_TUTORIAL = 40,
		OPT_GOODBYE = 41,
		OPT_GOODBYE_CONFIRM = 42,
		ARENA_MSGLOG = 43,
		NONAME = 44,
		SERVER_DOWN = 45,
		RANK_TITLE = 46,
		RANK_KILL = 47,
		RANK_DEATH = 48,
		RANK_TAG = 49,
		RANK_R0 = 50,
		OPT_RATING = 51,
		GARAGE_UNITNAME = 52,
		GARAGE_WARN = 53, //	"Warning"
		GARAGE_NOSKILL = 54, // "You didn't set up skills."
		GARAGE_UNAVAILABLE = 55,
		GARAGE_UNITINFO = 56,
		GARAGE_ENABLE = 57, // "Activation"
		GARAGE_NOTIFY = 58,
		GARAGE_NOT_ENOUGH_MONEY = 59, // "You don't have enough gold."
		GARAGE_NOT_ENOUGH_ELRORO = 60, // "You don't have enough MS."
		GARAGE_UNITSPEC = 61,
		GARAGE_UNIT_UPGRADEINFO = 62,
		GARAGE_UNITSKILL = 63,
		GARAGE_UNITSKILLINFO = 64,
		GARAGE_UNITSKILLHELP = 65,
		HISTORY = 66,
		GARAGE_ADDON = 67,
		GARAGE_SKIN = 68,
		GARAGE_STOCK = 69,
		GARAGE_ITEM_ACTION = 70,
		GARAGE_SOLD = 71,
		GARAGE_INSTALLED = 72,
		NEWS_YELL_INFO = 73,
		NEWS_YELL_ACTION = 74,
		ARENA_CLICKONMAP = 75,
		NEWS_FREE = 76,
		NEWS_AREA_ATTACKED = 77,
		NEWS_AREA_CAPTURED = 78,
		NEWS_AREA_ATTACK = 79,
		NEWS_AREA_CAPTURE = 80,
		NEWS_GREAT_GENERAL = 81,
		NEWS_CLOAK = 82,
		NEWS_NUKE = 83,
		NEWS_REFLECT = 84,
		NEWS_MIRV = 85,
		NEWS_AREASHIELD = 86,
		NEWS_CAPITAL_ATTACKED = 87, /// "The Capital is under attack."
		NEWS_CAPITAL_LOST = 88, /// "We lost the capital. The hidden city will be new temporary capital."
		ARENA_DESTROY_BY = 89,
		ARENA_NUKE = 90, // "Warning! Nuclear launch detected"
		UNIT_TURRET = 91, // "Turret"
		UNIT_HOME = 92, // "Home"
		ARENA_WARN_ENEMYAPPORACH = 93,
		ARENA_WARN_HOME = 94,
		ARENA_WARN_TURRET = 95,
		ARENA_WARN_HOMEDESTROYED = 96, // "Home is destroyed"
		OPT_GRAPHICS = 97,
		OPT_RESTART_INFO = 98, // "Some of options need restart."
		OPT_KEYCONTROL = 99, // "Don't stop at release button"
		OPT_BLOCKINVITE = 100, // "notification"
		RD_PROGRESS = 101,
		RD_REQUEST = 102,
		RD_COMPLETE = 103,
		RD_CONFIRM_COMPLETE = 104,
		RD_CONGRATULATION = 105,
		MAIL_CONFIRM_DELETE = 106, // "Do you want to delete this mail?"
		MAIL_CONFIRM_PROCEED = 107,
		ERROR_NO_MAILS = 108,
		GP_SIGNIN = 109, // "Sign in with Google"
		GP_SIGNOUT = 110, // "Sign out"
		ADS_PREPARING = 111, // "Ads loading..."
		ADS_WATCH = 112, // "Watch Ads"
		GUEST_LOGIN = 113, // "Guest Login"
		GUEST_NOT_ALLOWD = 114, // You have to login as Google account.
		GUEST_LOGIN_MSG = 115, // The data is possible to be deleted when you login as guest.
		MAIL_WRITE = 116, // "Write Message"
		MAIL_RECIEVER = 117, // "Receiver"
		MAIL_MESSAGE = 118, // "Message"
		MAIL_SEND_OK = 119,
		MAIL_SEND_FAILED = 120,
		MAIL_SENT_LIST = 121, // "Sent List"
		MAIL_SEND = 122, // "Send(100G)"
		OPT_REDEEM = 123, // "Redeem Code"
		OPT_NAME_ERROR = 124, // "The name is already in use."
		CMD_AREA_GARAGE = 125, // Hanger
		CMD_AREA_INFORMATION = 126, // Information
		CMD_AREA_TRANSPORT = 127, // Transport
		UNIT_GUARDIAN = 128, // "Guard"
		UNIT_HOSTILE = 129, // "Predator"
		UNIT_CREEP = 130, // "Onlooker"
		AREA_LOADING = 131, // "Loading recent war info..."
		AREA_INFO = 132, // "Resource Level {0:D}\nDefence Level {1:D}"
		AREA_NOT_ACCESSIBLE = 133, // "You can not enter the area.\nThe area or Neighboring area must be occupied."
		AREA_ENTER = 134, // "Enter\nArea"
		TRN_HELP = 135, // Captain Goodnight/I'm Captain Goodnight. My major role is transport you to battlefield and rescue you from battlefield.It would be my main job to rescue you, who is usually shattered. Well,Then. Try to survive if possible.
		TRN_REPORT = 136, // Captain Goodnight/Hey,Hansome! Check out your cargo.\nGold: {0:D}, Gadget: {1:D} \nVehicle: {2:S} (damage {3:D}%)
		TRN_DESTROYED = 137, // Captain Goodnight/Hugh ... You've just been completely smashed, and you've barely recovered {0:S}, so do not ask me your cargo.
		TRN_NOTREADY = 138, //Captain Goodnight/{0:S} is not finished maintenance, can not scramble.Go back ... please give Vitali something to do.
		TRN_CANNOTGO = 139, // Captain Goodnight/The area {0:S} can not be scrambled, I can only get to the adjacent area.
		TRN_CANGOSAFE = 140, // Captain Goodnight/The area{0:S} is a safe area.\n\nOkay,let's go. \n\nIt's a good place to do a resource job.
		TRN_CANGODANGER = 141, // Captain Goodnight/The area {0:S} is a dangerous area.\n\nBe careful. \n\nIf you do not retreat through the escape zone, lose all your earned gold and gadget in battlefield.
		TRN_LOSTTEMPLE = 142, // Captain Goodnight/The area {0:S} is ... huh? It's the first place you see, it's a hidden, very safe area that the enemy can not find.
		TRN_INFORETURN = 143, // Captain Goodnight/Your mission is not over till get back to the escape zone.
		TRN_SAFEANDSOUND0 = 144, // Captain Goodnight/I want you to return safely.
		TRN_SAFEANDSOUND1 = 145, // Captain Goodnight/{1},Please be careful.
		TRN_SAFEANDSOUND2 = 146, // Captain Goodnight/Take control of the {2} area.
		TRN_SAFEANDSOUND3 = 147, // Captain Goodnight/{0},I want to see you smile back alive.
		TRN_SAFEANDSOUND4 = 148, // Captain Goodnight/{0} {1},You will make your day.
		TRN_SAFEANDSOUND5 = 149, // Captain Goodnight/The {2} area ...{2} will be your kill number?
		INT_HELP = 150, // Amylon/I am Amylon who deals with all kinds of information, your information is the least valuable of all the information I have. Enjoy freely.
		INT_TODO = 151,
		INT_COMBAT = 152, // You are ranked at {4}\nKill {0}, Death {1}, Betrial {3}\nYour gadget stock is {2}.\nDo you have any other questions?
		INT_RANK = 153,
		INT_BARTER = 154, //"Today's price per 10 pieces of gadget is {0} ElroRo. Do you want to sell 10 gadgets? (Stock {1})",
		INT_TEAM_CHANGE = 155, // Oh, Good attitude, I like it. No one expects loyalty from mercenaries.It costs only {0:D} Gold. Do you want to proceed?
		QUERY_INT = 156, // "Who are you?/What is my mission?/Inform my combat record./Is there any help to my survival?/I want to sell gadgets./I want to change my boss."
		ENG_HELP = 157, // Vitali/I'm in charge of the repair and maintenance of the vehicles you will use. So if you work hard, I'll be busy too... Make your days.
		ENG_REPAIR = 158, // Vitali/Now I'm in maintenance,I need time.So scramble with something else ... Well ...if you pay {0:D} ElroRo. there is no problem.
		ENG_TIP = 159, // Vitali/There's so much to repair. I won't be fired for the time being.Haha. \n\nIt's all good, but keep your disposable repairs on hand. It will be quite helpful.
		ENG_VEHICLE_HELP = 160, // Vitali/{0}
		OPENWAR_DEF_IDLEHELP = 161, // "Defend refinery."
		OPENWAR_ATK_IDLEHELP = 162, // "Occupy refinery."
		OPENWAR_DEF_OWNER_CHANGE_FORMAT = 163, // "Enemy captured the area {0:D}."
		OPENWAR_ATK_OWNER_CHANGE_FORMAT = 164, // "We captured the area {0:D}."
		OPENWAR_ESCAPESTART = 165, // "Escape sequence initiated\n{0:00}"
		OPENWAR_ESCAPECANCEL = 166, // "Escape sequence canceled"
		OPENWAR_AREALIMIT = 167, // "Out of combat area.\nReturn in {0:00} seconds."
		OPENWAR_BONUSTYPES = 168, // "Gold/Honor/Gadget/RSC"
		OPENWAR_MAP_CHANGED = 169, // "This area is changed,reenter after update app."
		TUTORIAL_PROCEED = 170, // tutorial/Welcome to Metal Combat Mars, do you want to start the game guide?
		TUTORIAL_MOVEFORWARD = 171, // tutorial/First of all, let's find out about the mission of mercenaries.
		TUTORIAL_TALK_INT = 172, // tutorial/Now,choose question about what the mercenary should do.
		TUTORIAL_GO_ENG = 173, // tutorial/Well, actually, there is nothing special, because you only need the will to make money.
		TUTORIAL_CHOOSE_DD = 174, // tutorial/Let's go to the hangar and pick out the assassin and scramble.
		TUTORIAL_GO_TRN = 175, // tutorial/Good work, make sure the vehicle in the top info window is an assassin, and now let's go to the transport.
		TUTORIAL_FLY = 176, // tutorial/Now,choose your destination: green is the safety zone, yellow is the danger zone, red is the enemy zone. Select one of green area.
		TUTORIAL_WORK = 177, // tutorial/We have arrived at battleground. To collect resources, first look for a resource collector.
		TUTORIAL_REFINERY = 178, // tutorial/The resource collector is completed automatically after 10 seconds of standing next.
		TUTORIAL_RETURN = 179, // tutorial/Now,go to the escape point. There is a sign that the green person goes out to the door.
		TUTORIAL_END = 180, // tutorial/You have successfully completed your mission, and now you are finished with the tutorial. \nNote, you can always go back to the tutorial with the option.
		TUTORIAL_FAIL = 181,
		TUTORIAL_CANCELED = 182, // tutorial/End of tutorials, But,In option menu, you can always go back to the tutorial at any time.
		MAIL_PROPOSAL = 183, // "Proposal"
		MAIL_ADMIN = 184, // "Reward"
		/// <summary>
		/// These aliases reuse existing indices and need no table slot. Each one returns the same
		/// text as its target, and renumbering a target moves its aliases with it.
		/// </summary>
		SHORT_OF_ELRORO = GARAGE_NOT_ENOUGH_ELRORO,
		SHORT_OF_GOLD = GARAGE_NOT_ENOUGH_MONEY,
		NAV_MENU1 = CMD_AREA_GARAGE,
		QUERY_STRING_BEGIN = TRN_HELP,
		GARAGE_HELP = ENG_HELP,
		GARAGE_HELP_FORCE = ENG_VEHICLE_HELP,
		GARAGE_REPAIR_HELP = ENG_REPAIR,
		GARAGE_REPAIR_HELP_FORCE = ENG_REPAIR,
		TRN_REPORT_PERFECT = TRN_DESTROYED,
		INT_LIMIT = LIMITED_MEMBER,
		INT_LIMIT_SERVER = WARSERVER_UPDATING,
		ADS_FREE1P = ADS_WATCH,
		TRN_LOOK = TRN_LOSTTEMPLE,
		TRN_JOIN = TRN_CANGOSAFE,
		TRN_FIGHT = TRN_CANGODANGER,
		TUTORIAL1 = TUTORIAL_PROCEED,
		TUTORIAL_HELP0 = TRN_SAFEANDSOUND0,
		TUTORIAL_HELP5 = TRN_SAFEANDSOUND5,
		ARENA_INVADE = OPENWAR_ATK_OWNER_CHANGE_FORMAT,
		ARENA_PROTECT = OPENWAR_DEF_OWNER_CHANGE_FORMAT,
		MAPPING_WARN1 = ARENA_WARN_ENEMYAPPORACH,
	}

	/// <summary>
	/// The locale picks the table, and any locale other than ko or ja reads the English one.
	/// </summary>
	public static string get( Type type ) {
		try {
			switch( csLocale.getLocale() ) {
				case csLocale.language.ko :
					return csText_ko.txt[ (int)type ];
				case csLocale.language.ja :
					return csText_ja.txt[ (int)type ];
				default :
					return csText_en.txt[ (int)type ];
			}
		} catch {
			return csText_en.txt[ (int)type ];
		}
	}

	/// <summary>
	/// Treats the text as '/'-separated choices and returns one at random. Random.Range with int
	/// arguments excludes the upper bound, so every part can be picked. Text without '/' comes back
	/// whole.
	/// </summary>
	public static string GetRandom( Type type ) {
		string[] cands = get( type ).Split( '/' );
		return cands[ Random.Range( 0, cands.Length ) ];
	}
	
	/// <summary>
	/// Same choice over a caller-supplied string. An empty string splits into one empty element, so
	/// the result is empty.
	/// </summary>
	public static string GetRandom( string strSample ) {
		string[] cands = strSample.Split( '/' );
		return cands[ Random.Range( 0, cands.Length ) ];
	}

	// 상황 (이)라는 단어의 표현. 한국어 이름에만 적용.
	public static string exp( string strKorean, string o, string r ) {
		// In the Korean locale this appends o when the last syllable has a final consonant and r
		// otherwise. Other locales return the word unchanged. In the Korean locale an empty
		// strKorean throws, because index -1 is read.
		return csLocale.getLocale() == csLocale.language.ko ? strKorean + ( hasTail( strKorean[ strKorean.Length - 1 ] ) ? o : r ) : strKorean;
	}

	static bool hasTail( char ch ) {
		// Hangul syllables from U+AC00 repeat in blocks of 28 final-consonant forms, and index 0
		// means no final. So U+AC00 gives 0 and false, and U+AC01 gives 1 and true. The result
		// only has meaning for characters in the Hangul syllable block.
		return ( ( ch - 0xAC00 ) % 28 ) != 0 ? true : false;
	}
}
