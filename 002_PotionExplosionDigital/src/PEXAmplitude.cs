/// <summary>
/// Holds the event names, attribute keys and fixed values sent to Amplitude, so a dashboard query
/// only matches if these strings stay unchanged.
/// </summary>
public static class PEXAmplitude
{
	/// <summary>
	/// The key placeholder must be replaced with the real project key before events will reach the
	/// right Amplitude project.
	/// </summary>
	public static readonly string APP_ID = "YOUR_AMPLITUDE_API_KEY";
	
	//all the events we propose to track
	public static class Events
	{
		/// <summary>
		/// Event names are the strings Amplitude groups by; renaming one splits its history into
		/// two events.
		/// </summary>
		public static readonly string APP_BOOT            = "app_boot"; // app launched (first time, or while already running)
        public static readonly string MATCH_START         = "match_start"; // match starts
        public static readonly string MATCH_STOP          = "match_stop"; // match ends or abandoned
        public static readonly string SCREEN_DISPLAY      = "screen_display";
        public static readonly string TUTORIAL_STEP       = "tutorial_step";
		/// <summary>
		/// This value is upper case, unlike the other event names, and queries must use it exactly
		/// as written.
		/// </summary>
		public static readonly string ACHIEVEMENT_UNLOCK  = "ACHIEVEMENT_UNLOCK"; // achievement block found
   }

	//all the attributes
	public static class Attributes
	{
		public static readonly string LAUNCH_METHOD     = "launch_method"; // 'instant_resume', 'soft_restart', 'hard_restart, cold_boot
		public static readonly string PAUSE_TYPE        = "pause_type"; // 'normal', 'critical'
		public static readonly string ACHIEVEMENT_ID    = "achievement_id";

        //gameplay
        public static class Match
        {
            /// <summary>
            /// Online matches use the server game id here, while offline matches all share one
            /// fixed value, so distinct counts only separate online matches.
            /// </summary>
            public static readonly string MATCH_SESSION_ID      = "match_session_id"; // string  load save id (playreal), or reroll (offline)
			public static readonly string PLAYER_COUNT_HUMAN    = "player_count_human";	// float
			public static readonly string PLAYER_COUNT_AI       = "player_count_ai";	// float

            public static readonly string IS_ONLINE             = "is_online";		 // boolean 
			public static readonly string MODE                  = "mode";			 // string // string_enum 
			public static readonly string SKILLTOKENS_POOL      = "skilltokens_pool";    // float
			public static readonly string POTIONS_POOL          = "potions_pool";		 // string
			public static readonly string POTIONS_START         = "potions_start";       // string
			public static readonly string PLAYER_ORDER          = "player_order"; 		// float
			/// <summary>
			/// Sent as a comma-separated list with one entry per player slot, where -1 marks a
			/// human.
			/// </summary>
			public static readonly string PLAYER_AI_DIFFICULTY  = "player_ai_difficulty";// string //Format: 0==easy, 1==intermediate, 2==advanced / none==human

			/// <summary>
			/// Only added for online matches, so offline events carry no such property at all.
			/// </summary>
			public static readonly string TIMER_DURATION        = "time_duration"; // ONLY IF online // float
			public static readonly string TIME_ACTIVE_SEC       = "time_active_sec";	 // float
			public static readonly string END_REASON            = "end_reason";	 // string // string_enum
			public static readonly string PLAYER_SCORE          = "player_score";	 // float
			public static readonly string PLAYER_SCORE_ALL      = "player_score_all";// string
			public static readonly string SKILLTOKENS_ACQUIRED  = "skilltokens_acquired"; // number
			public static readonly string GAME_TURN             = "game_turn";	 // String // float
			public static readonly string INGREDIENTS_SPENT     = "ingredients_spent";
			public static readonly string INGREDIENTS_COLLECTED = "ingredients_collected";
			public static readonly string POTIONS_USED          = "potions_used";
			public static readonly string POTIONS_COLLECTED     = "potions_collected";
        }//end class gameplay

        public static class Screens
        {
            public static readonly string SCREEN_PREVIOUS               ="screen_previous";		//name of the screen the player leaves
            public static readonly string SCREEN_CURRENT                = "screen_current";		//name of the screen the player goes to
            public static readonly string SCREEN_COUNT					= "screen_count";		//if an occurence of a particular screen for a match or for an offline single-player game, this will contain how many times the screen was previously displayed in a session - useful for "never visited the first time" events. Session = restart of the game or switch back to offline mode from online
            public static readonly string SCREEN_PREVIOUS_NAV_ACTION	= "screen_previous_nav_action"; // 'moved to next screen', ' moved back', 'moved to option screen' etc
   			public static readonly string SCREEN_PREVIOUS_TIME_SEC      = "time_screen_previous_sec";//number of sec spent on the screen before we move
        }

		public static class Tutorial
        {
            public static readonly string STEP_ID                      = "step_id"; // string	  step id as defined in online doc
			public static readonly string STEP_SEQUENCE_NUMBER		   = "step_sequence_number"; // float	  sequence number given by us, 0 first
			public static readonly string STEP_STATUS					= "step_status"; //string//complete, aborted
			public static readonly string TIME_ON_STEP					= "time_on_step"; // in seconds
			public static readonly string IS_TUTO_COMPLETE				= "is_tuto_complete";		//this is for when we track whether the player quit the tutorial or not
        }

        public static class AdditionalGlobal
        {
            public static readonly string ENVIROMENT = "enviroment";
            public static readonly string DISPLAY_RESOLUTION = "display_resolution";
            public static readonly string TIMEZONE_OFFSET = "timezone_client";
			public static readonly string IS_TRIAL = "is_trial";
		}
	}//end class attributes

	public static class Parameters
	{
        public static class Tutorial
        {
			//make sure to update this for every new tutorial step to track
			public static readonly string[] STEP_ID = { "0_pick_explosions", "1_brewing_and_potion_completion", "2_stock_to_flask", "3_end_turn", "4_new_recipe", "5_opponent_turn", "6_brew_from_flask", "7_prof_explained", "8_prof_usage", "9_pick_after_prof" ,"10_autofill", "11_potion_activation", "12_second_potion_completion", "13_end_second_turn","14_tokens_explained","15_tokens_earned" };
            public static readonly string STEP_STATUS_COMPLETE = "complete";
            public static readonly string STEP_STATUS_ABORTED = "aborted";
        }

        public static class AdditionalGlobal
        {
            public static readonly string ENVIROMENT_EVRINO_DEV = "SC_DEV";
            public static readonly string ENVIROMENT_NORDADEX_DEV = "NORDADEX_DEV";
            public static readonly string ENVIROMENT_NORDADEX_PROD = "NORDADEX_PROD";
        }

        public static class Match
        {
            /// <summary>
            /// Values are sent with their enum names, so renaming a member changes the string
            /// recorded in analytics.
            /// </summary>
            public enum END_REASON
			{ 
				game_over,
				offline_delete,
				online_forfeit, //even if it happens based on a player's decision, it's not a choice he makes during the game session 
				online_timeover, //player moves not fast enough and time runs out
				online_aborted //for when the server decides to abord a game for whatever reason, or when the other player quits - or the player himself quits during the waiting screen
			};
            /// <summary>
            /// Sent through ToString, so the member names are the recorded values.
            /// </summary>
            public enum MODE
			{
				offline_singleplayer,
				offline_passAndPlay,
				online_open, //game connected directly to player's buddies
				online_invitation //it's in fact another online mode, with game created from an invitation link, which also drives back to the app 
			};
        }



    }//end class parameters

	/// <summary>
	/// Members are referred to by name, so reordering them only matters to code that stores the
	/// numeric value.
	/// </summary>
	public enum ScreenEntry
	{
		NA,
		
		//used for all screens - because every time a player comes back to the game, we need to know what we was currently looking at and was transferred to the Background screen
		BACKGROUND_ENTER,
		BACKGROUND_EXIT,
		
		//used at boot
		BOOT,
		
		//used for main buttons
		PLAY_OFFLINE,
		OFFLINE_START_GAME,
		OFFLINE_CONTINUE_GAME,
		PLAY_ONLINE,
		ONLINE_JOIN,
		ONLINE_CONFIGURE_NEW_GAME,
		ONLINE_CREATE_NEW_GAME,
		ONLINE_START_GAME,
		ONLINE_CONTINUE_GAME,
		ONLINE_SHOW_BUDDY_LIST,
		
		//combinatoric 
		BACK_NETWORK_ERROR, BACK_NETWORK_RECONNECTED,
		
		BACK_ONLINE_LEAVE_WAITING, BACK_ONLINE_FORFEIT,
		BACK_ABORT,
		
		BACK_GAMEPLAY_ABORT,	 BACK_GAMEPLAY_LEAVE,
		BACK_GAMEPLAY_FORFAIT,	 BACK_GAMEPLAY_GAMEOVER,
		
		BACK, MORE_FEATURES,
		START_TUTORIAL,
		OPEN_LEADERBOARD, OPEN_GAME_MANUAL, OPEN_CREDITS
	};//end enum ScreenEntry
	
	
	//all the screen "types" our game proposes
	public enum Screens 
	{
		NA,
		MAIN_MENU,
		OFFLINE_LOBBY,
		ONLINE_LOBBY,
		ONLINE_LOBBY_NEW_GAME,
		ONLINE_LOBBY_WAITING_PLAYERS,
		GAMEPLAY,
		BUDDY_LIST,
		ADDITIONAL_FEATURES,
		LEADERBOARD,
		GAME_MANUAL,
		CREDITS,
		OS_BACKGROUND
	}
}//end class PEXAmplitude
