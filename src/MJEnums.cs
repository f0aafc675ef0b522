public enum HKMahjongScoring
{
    GUNG_STEALER = 0,
    CLEAN = 1,				// 一正
    SELF = 2,				// 自摸
    ON_GUNG = 3,			// 王杠
    BOTTOM = 4,			// 海底
    MIXED_ONE_COLOR = 5,	// 混一色
    ONE_COLOR = 6,			// 清一色
	
    HEAVEN = 7,				// 天胡
    EARTH = 8,				// 地胡
    
	MINOR_4_HONOR = 9,		  // 小四喜
	MAJOR_4_HONOR = 10,		  // 大四喜
	HONOR_EAST = 11,	  // 字牌东
	HONOR_SOUTH = 12, 	  // 字牌南
	HONOR_WEST = 13,		  // 字牌西
	HONOR_NORTH = 14,		  // 字牌北	
	HONOR_DOUBLE_EAST = 15, // 双东
	HONOR_DOUBLE_SOUTH = 16, // 双南
	HONOR_DOUBLE_WEST = 17, // 双西
	HONOR_DOUBLE_NORTH = 18, // 双北
	MINOR_3_DRAGON = 19,	  // 小三元
	MAJOR_3_DRAGON = 20,	  // 大三元
	RED_DRAGON = 21,		  // 字牌中红
	GREEN_DRAGON = 22,		  // 字牌发财
	WHITE_DRAGON = 23,		  // 字牌白	
    
	
	ALL_FLOWERS = 24,		  // 全花
	ONE_FLOWER = 25,			  // 花
	 
    MIXED_9 = 26,				  // 九莲
    ALL_9 = 27,			  // 纯一色九莲
 
    ALL_PONGS = 28,
    COMMAND_HAND = 29,
    NO_FLOWER = 30,
    THIRTEEN_1 = 31,    // 十三么

    /// <summary>
    /// Counts score types 0 to 31. The three members below are counted in doubles, not as score
    /// types.
    /// </summary>
    NUM_SCORE_TYPE = 32,

	// express in number of doubles
    DOUBLE_WIND = 33,
    WIND = 34,
    DOUBLE_FLOWER = 35
}

/// <summary>
/// Members are numbered implicitly, so inserting one renumbers every member after it.
/// </summary>
public enum MJAction
{
	// private action
	MJ_WAIT,
	MJ_PLAY,
	MJ_CHOW,
	MJ_PONG,
	MJ_KONG,
	MJ_WIN,
	MJ_SELFDRAW,
	MJ_PASS,
	MJ_PICK,
	
	// 在打开的情况下吃牌，碰牌，杠牌会造成阻塞
	// 客户端发出以下action先请求确认
	// 服务端验证后可以操作，就发送以下action的confirm.
	// 客户端删除界面上的选择项
	MJ_PENDING_CHOW,
	MJ_CONF_CHOW,
	MJ_CONF_PONG,
	MJ_CONF_KONG,
	MJ_CONF_WIN,
	MJ_CONF_SELFDRAW,
	
	// for multiple games
	NEXT_GAME,
	END_GAME,

	CONF_NEXT_GAME,
	CONF_END_GAME,
	
	GAME_START,
	CONF_GAME_START,
	
	MATCH_COMPLETE,
	FORCE_LAUNCH,
	RESPOND_LAUNCH,
	ADD_PLAYER
};

public enum GameMode
{
	GAME_MODE_SCORING,
	GAME_MODE_BATTLE,
	GAME_MODE_ONLINE
};
