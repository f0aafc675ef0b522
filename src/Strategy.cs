/*
 * Hand-building strategies numbered 0 to 7; NUM_BIG_DEAL_TYPES holds their count, 8.
 */
using UnityEngine;

public enum Strategy
{
	MAKE_ALL_PONGS = 0,
	MAKE_ONE_COLOR = 1,
	MAKE_ALL_19 = 2,
	MAKE_HONORS = 3,
	MAKE_DRAGONS = 4,
	MAKE_13_ONES = 5,
	MAKE_CLEAR_ONE_COLOR = 6,
	MAKE_ONE_COLOR_AND_PONG = 7,
	
	NUM_BIG_DEAL_TYPES = 8
}
