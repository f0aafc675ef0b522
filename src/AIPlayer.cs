/*
 * Holds one computer opponent's profile: its id, text fields, starting score, and many float
 * weights and skill settings that tune its play. SetSkillLevel fills a fixed preset for levels 0
 * to 5. BuildAISkills then subtracts from some of those weights according to skill_makeBigDeals,
 * so it must run after SetSkillLevel, or the preset overwrites its cuts. Score lives in a Record
 * that is saved and loaded under a key built from aiId, and currentRecord is kept pointing at that
 * same Record. Clone makes a shallow copy, so a clone shares the Record object with its source.
 */
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A computer (AI) player.
/// </summary>
public class AIPlayer : PlayerEntity {
    /// <summary>
    /// Replaced as a whole object by ResetScore and unarchiveRecord, and each time the same
    /// instance is also assigned to currentRecord, so the two never drift apart through these
    /// methods.
    /// </summary>
    public Record record;

    /// <summary>
    /// Builds the storage key "ai_" + aiId used by ArchiveRecord and unarchiveRecord, so it must be
    /// set before either is called. Two AIs with the same id read and overwrite one saved record.
    /// </summary>
    public int aiId;
    public string username_en; // English name
    public string introduction; // Traditional Chinese description
    public string introduction_en; // English description
    public int age; // age of the character

    /// <summary>
    /// Copied into the fresh Record that ResetScore creates, so a change here only takes effect at
    /// the next reset.
    /// </summary>
    [HideInInspector]
    public int initialScore; // can be overriden

    /// <summary>
    /// Always stored by SetSkillLevel, even when the value matches no preset; a value outside 0 to
    /// 5 changes only this field and leaves every weight as it was.
    /// </summary>
    [HideInInspector]
    public int skillLevel; // 0-5, from weakest to strongest

    /// <summary>
    /// Starts as PROVISION_HIDE in the constructor; nothing else in this class changes it.
    /// </summary>
    [HideInInspector]
    public ProvisioningStatus provisioningStatus;

    // skill_optimizeWaiting = 'c', allow limited reordering of tiles.
    [HideInInspector]
    public bool skill_optimizeWaiting;

	// 'a': delay all discards
    [HideInInspector]
    public int skill_defence;

	// 'b': delat straight & pong discards
    [HideInInspector]
    public int skill_makeBigDeals; // ÍÌèÉ

    // 15 tendencies
    [HideInInspector] public float tend_OneOnHand;
    /// <summary>
    /// SetSkillLevel sets these weights within 0 to 1; level 0 sets most of them to 1, and higher
    /// levels give lower values, mainly for the big deals.
    /// </summary>
    [HideInInspector] public float tend_Clean;
    [HideInInspector] public float tend_Alone;
    [HideInInspector] public float tend_7Pairs;
    [HideInInspector] public float tend_AllPongs;
    [HideInInspector] public float tend_OneColor;
    [HideInInspector] public float tend_33Steps;
    [HideInInspector] public float tend_ColorDragon;
    [HideInInspector] public float tend_Dragon;
    [HideInInspector] public float tend_SymmetricHand;
    [HideInInspector] public float tend_3InARow;
    [HideInInspector] public float tend_Sequential3Triple;
    [HideInInspector] public float tend_LargerThan5;
    [HideInInspector] public float tend_SmallerThan5;
    [HideInInspector] public float tend_Conservative;

    // 13 big deals
    [HideInInspector] public float tend_3Suits2Dragons;
    /// <summary>
    /// After SetSkillLevel and one BuildAISkills call, the lowest any reduced weight reaches is 0.3
    /// (tend_7Pairs: 0.5 at level 4 or 5, minus 0.2 for rows 4 and 5), so no preset goes negative.
    /// </summary>
    [HideInInspector] public float tend_1Suits3Steps;
    [HideInInspector] public float tend_3SameTriples;
    [HideInInspector] public float tend_All5;
    [HideInInspector] public float tend_AllBig;
    [HideInInspector] public float tend_AllMiddle;
    [HideInInspector] public float tend_AllSmall;
    [HideInInspector] public float tend_All19;
    [HideInInspector] public float tend_Honors;
    [HideInInspector] public float tend_Dragons;
    [HideInInspector] public float tend_AllWords;
    [HideInInspector] public float tend_1Suit2Dragons;
    [HideInInspector] public float tend_AllGreen;

    // 5 more big deals
    [HideInInspector] public float tend_9lilies;
    [HideInInspector] public float tend_13Ones;
    [HideInInspector] public float tend_ClearOneColor;
    [HideInInspector] public float tend_ComboDragon;
    [HideInInspector] public float tend_3HideTriples;

    // style of leaving a trio
    [HideInInspector] public float leave_3_types; // ÀR¥X·NÀö
    /// <summary>
    /// Level 0 sets leave_3_types and leave_2_types to 0 and fixed_1_type to 1; levels 1 and 2 also
    /// zero leave_3_types.
    /// </summary>
    [HideInInspector] public float leave_2_types; // ÀR¥X²³æ
    [HideInInspector] public float fixed_1_type;  // ÂO¥Î

    /// <summary>
    /// Only level 5 sets this to 1 and skill_pong to true; levels 0 to 4 use 0 and false.
    /// </summary>
    [HideInInspector] private int skill_straight; // x: no countering if x away (0~3)
    /// <summary>
    /// Both deltas get the same values, 0.1 and 0.2, at every skill level.
    /// </summary>
    [HideInInspector] private float skill_straight_ability_delta_1;
    [HideInInspector] private float skill_straight_ability_delta_2;
    [HideInInspector] private bool skill_pong;

    // The AI will stop winning if 'endGameWarningLevel' percentage of the
    // cards are drawn/discarded.
    public float endGameWarningLevel;

    //------------------------------------------------------------------
    // Constructor
    //------------------------------------------------------------------

    public AIPlayer() {
        // aiId is not known yet, so the empty record is not stored here; the caller restores or
        // resets it once the id is set.
        provisioningStatus = ProvisioningStatus.PROVISION_HIDE;
        // Both fields reference one new, empty Record, so score changes made through either are
        // seen by the other.
        currentRecord = record = new Record();
    }

    /// <summary>
    /// Shallow copy: the clone's record and currentRecord are the same objects as the source's.
    /// Score changes through one show in the other until ResetScore or unarchiveRecord gives the
    /// clone its own Record.
    /// </summary>
    public AIPlayer Clone() {
        return (AIPlayer)MemberwiseClone();
    }

    //------------------------------------------------------------------
    // Skill level
    //------------------------------------------------------------------

    public void SetSkillLevel(int skillLevel) {
        this.skillLevel = skillLevel;

        // Each case assigns the same set of fields, so switching level fully replaces the previous
        // preset. It also undoes earlier BuildAISkills reductions, which then need to be applied
        // again.
        switch (skillLevel) {
        case 5:
            tend_AllPongs = 0.2F;
            tend_OneColor = 0.2F;
            tend_OneOnHand = 0F;
            tend_Clean = 0.5F;
            tend_Alone = 0.7F;
            tend_7Pairs = 0.5F;
            tend_33Steps = 0.6F;
            tend_ColorDragon = 0.6F;
            tend_SymmetricHand = 0.7F;
            tend_3InARow = 0.6F;
            tend_Dragon = 0.6F; // penalize too much
            tend_Sequential3Triple = 0.6F;
            tend_LargerThan5 = 0.5F;
            tend_SmallerThan5 = 0.5F;

            // 13 big deals
            tend_3Suits2Dragons = 0.7F;
            tend_1Suits3Steps = 0.6F;
            tend_3SameTriples = 0.7F;
            tend_All5 = 0.7F;
            tend_AllBig = 0.7F;
            tend_AllMiddle = 0.7F;
            tend_AllSmall = 0.7F;
            tend_All19 = 0.8F;
            tend_Honors = 0.8F;
            tend_Dragons = 0.6F;
            tend_AllWords = 0.7F;
            tend_1Suit2Dragons = 0.75F;
            tend_AllGreen = 0.7F;

            // 5 more big deals
            tend_9lilies = 0.8F;
            tend_13Ones = 0.7F;
            tend_ClearOneColor = 0.7F;
            tend_ComboDragon = 0.6F;
            tend_3HideTriples = 0.7F;

            // style of leaving a trio
            leave_3_types = 0.5F; // ÀR¥X·NÀö - how often
            leave_2_types = 0.3F; // ÀR¥X²³æ
            fixed_1_type = 0.2F;  // ÂO¥Î - how often

            // Level 5 is the only preset that changes the straight and pong settings. Its big-deal
            // weights are lower than level 4's (0.7 versus 0.8 for tend_All5).
            skill_straight = 1; // (0~3)
            skill_straight_ability_delta_1 = 0.1F;
            skill_straight_ability_delta_2 = 0.2F;
            skill_pong = true;
            endGameWarningLevel = 0.25F;
            break;

        case 4:
            tend_AllPongs = 0.2F;
            tend_OneColor = 0.2F;
            tend_OneOnHand = 0F;
            tend_Clean = 0.5F;
            tend_Alone = 0.7F; // penalize too much
            tend_7Pairs = 0.5F;
            tend_33Steps = 0.6F;
            tend_ColorDragon = 0.6F;
            tend_Dragon = 0.6F;
            tend_SymmetricHand = 0.7F;
            tend_3InARow = 0.6F;
            tend_Sequential3Triple = 0.6F;
            tend_LargerThan5 = 0.5F;
            tend_SmallerThan5 = 0.5F;

            // 13 big deals
            tend_3Suits2Dragons = 0.7F;
            tend_1Suits3Steps = 0.6F;
            tend_3SameTriples = 0.7F;
            tend_All5 = 0.8F;
            tend_AllBig = 0.8F;
            tend_AllMiddle = 0.8F;
            tend_AllSmall = 0.8F;
            tend_All19 = 0.8F;
            tend_Honors = 0.8F;
            tend_Dragons = 0.8F;
            tend_AllWords = 0.8F;
            tend_1Suit2Dragons = 0.8F;
            tend_AllGreen = 0.8F;

            // 5 more big deals
            tend_9lilies = 0.8F;
            tend_13Ones = 0.8F;
            tend_ClearOneColor = 0.8F;
            tend_ComboDragon = 0.6F;
            tend_3HideTriples = 0.6F;

            // style of leaving a trio
            leave_3_types = 0.8F; // ÀR¥X·NÀö
            leave_2_types = 0.6F; // ÀR¥X²³æ
            fixed_1_type = 0.5F;  // ÂO¥Î

            skill_straight = 0; // (0~3)
            skill_straight_ability_delta_1 = 0.1F;
            skill_straight_ability_delta_2 = 0.2F;
            skill_pong = false;
            endGameWarningLevel = 0.25F;
            break;

        case 3:
            tend_AllPongs = 0.2F;
            tend_OneColor = 0.2F;
            tend_OneOnHand = 0F;
            tend_Clean = 0.5F;
            tend_Alone = 0.7F;
            // Level 3 raises tend_7Pairs to 1 while its other weights stay close to level 4's.
            tend_7Pairs = 1F;
            tend_33Steps = 0.5F;
            tend_ColorDragon = 0.5F;
            tend_Dragon = 0.6F;
            tend_SymmetricHand = 0.7F;
            tend_3InARow = 0.5F;
            tend_Sequential3Triple = 0.6F;
            tend_LargerThan5 = 0.5F;
            tend_SmallerThan5 = 0.5F;

            // 13 big deals
            tend_3Suits2Dragons = 0.7F;
            tend_1Suits3Steps = 0.6F;
            tend_3SameTriples = 0.7F;
            tend_All5 = 0.9F;
            tend_AllBig = 0.9F;
            tend_AllMiddle = 0.9F;
            tend_AllSmall = 0.9F;
            tend_All19 = 0.9F;
            tend_Honors = 0.9F;
            tend_Dragons = 0.9F;
            tend_AllWords = 0.9F;
            tend_1Suit2Dragons = 0.9F;
            tend_AllGreen = 0.9F;

            // 5 more big deals
            tend_9lilies = 0.9F;
            tend_13Ones = 0.9F;
            tend_ClearOneColor = 0.9F;
            tend_ComboDragon = 0.6F;
            tend_3HideTriples = 0.6F;

            // style of leaving a trio
            leave_3_types = 0.8F; // ÀR¥X·NÀö
            leave_2_types = 0.6F; // ÀR¥X²³æ
            fixed_1_type = 0.5F;  // ÂO¥Î

            skill_straight = 0; // (0~3)
            skill_straight_ability_delta_1 = 0.1F;
            skill_straight_ability_delta_2 = 0.2F;
            skill_pong = false;
            endGameWarningLevel = 0.25F;
            break;

        case 2:
            tend_AllPongs = 0.2F;
            tend_OneColor = 0.2F;
            tend_OneOnHand = 0F;
            tend_Clean = 0.5F;
            // Level 2 is the first preset to set all 13 main big-deal weights to 1; level 1 and
            // level 0 do the same.
            tend_Alone = 1F;
            tend_7Pairs = 1F;
            tend_33Steps = 0.5F;
            tend_ColorDragon = 0.5F;
            tend_Dragon = 0.7F;
            tend_SymmetricHand = 0.7F;
            tend_3InARow = 0.5F;
            tend_Sequential3Triple = 0.6F;
            tend_LargerThan5 = 1F;
            tend_SmallerThan5 = 1F;

            // 13 big deals
            tend_3Suits2Dragons = 1F;
            tend_1Suits3Steps = 1F;
            tend_3SameTriples = 1F;
            tend_All5 = 1F;
            tend_AllBig = 1F;
            tend_AllMiddle = 1F;
            tend_AllSmall = 1F;
            tend_All19 = 1F;
            tend_Honors = 1F;
            tend_Dragons = 1F;
            tend_AllWords = 1F;
            tend_1Suit2Dragons = 1F;
            tend_AllGreen = 1F;

            // 5 more big deals
            tend_9lilies = 1F;
            tend_13Ones = 1F;
            tend_ClearOneColor = 1F;
            tend_ComboDragon = 0.7F;
            tend_3HideTriples = 0.7F;

            // style of leaving a trio
            leave_3_types = 0.0F; // ÀR¥X·NÀö
            leave_2_types = 0.7F; // ÀR¥X²³æ
            fixed_1_type = 0.4F;  // ÂO¥Î

            skill_straight = 0; // (0~3)
            skill_straight_ability_delta_1 = 0.1F;
            skill_straight_ability_delta_2 = 0.2F;
            skill_pong = false;
            endGameWarningLevel = 0.25F;
            break;

        case 1:
            tend_AllPongs = 0.2F;
            tend_OneColor = 0.2F;
            tend_OneOnHand = 0F;
            tend_Clean = 0.5F;
            tend_Alone = 1F;
            tend_7Pairs = 1F;
            tend_33Steps = 0.9F;
            tend_ColorDragon = 0.9F;
            tend_Dragon = 0.9F;
            tend_SymmetricHand = 1F;
            tend_3InARow = 0.9F;
            tend_Sequential3Triple = 1F;
            tend_LargerThan5 = 1F;
            tend_SmallerThan5 = 1F;

            // 13 big deals
            tend_3Suits2Dragons = 1F;
            tend_1Suits3Steps = 1F;
            tend_3SameTriples = 1F;
            tend_All5 = 1F;
            tend_AllBig = 1F;
            tend_AllMiddle = 1F;
            tend_AllSmall = 1F;
            tend_All19 = 1F;
            tend_Honors = 1F;
            tend_Dragons = 1F;
            tend_AllWords = 1F;
            tend_1Suit2Dragons = 1F;
            tend_AllGreen = 1F;

            // 5 more big deals
            tend_9lilies = 1F;
            tend_13Ones = 1F;
            tend_ClearOneColor = 1F;
            tend_ComboDragon = 0.9F;
            tend_3HideTriples = 0.9F;

            // style of leaving a trio
            leave_3_types = 0.0F; // ÀR¥X·NÀö
            leave_2_types = 0.8F; // ÀR¥X²³æ
            fixed_1_type = 0.5F;  // ÂO¥Î

            skill_straight = 0; // (0~3)
            skill_straight_ability_delta_1 = 0.1F;
            skill_straight_ability_delta_2 = 0.2F;
            skill_pong = false;
            endGameWarningLevel = 0.25F;
            break;

        case 0:
            tend_AllPongs = 0.2F;
            tend_OneColor = 0.2F;
            tend_OneOnHand = 0F;
            // Level 0 is the only preset with tend_Clean at 0 rather than 0.5.
            tend_Clean = 0F;
            tend_Alone = 1F;
            tend_7Pairs = 1F;
            tend_33Steps = 1F;
            tend_ColorDragon = 1F;
            tend_Dragon = 1F;
            tend_SymmetricHand = 1F;
            tend_3InARow = 1F;
            tend_Sequential3Triple = 1F;
            tend_LargerThan5 = 1F;
            tend_SmallerThan5 = 1F;

            // 13 big deals
            tend_3Suits2Dragons = 1F;
            tend_1Suits3Steps = 1F;
            tend_3SameTriples = 1F;
            tend_All5 = 1F;
            tend_AllBig = 1F;
            tend_AllMiddle = 1F;
            tend_AllSmall = 1F;
            tend_All19 = 1F;
            tend_Honors = 1F;
            tend_Dragons = 1F;
            tend_AllWords = 1F;
            tend_1Suit2Dragons = 1F;
            tend_AllGreen = 1F;

            // 5 more big deals
            tend_9lilies = 1F;
            tend_13Ones = 1F;
            tend_ClearOneColor = 1F;
            tend_ComboDragon = 1F;
            tend_3HideTriples = 1F;

            // style of leaving a trio
            leave_3_types = 0.0F; // ÀR¥X·NÀö
            leave_2_types = 0.0F; // ÀR¥X²³æ
            fixed_1_type = 1F;    // ÂO¥Î

            skill_straight = 0; // (0~3)
            skill_straight_ability_delta_1 = 0.1F;
            skill_straight_ability_delta_2 = 0.2F;
            skill_pong = false;
            endGameWarningLevel = 0.25F;
            break;
        }
    }

    // the world ai tends to make bigger orders
    public void BuildAISkills() {
        // Rows are indexed by skill_makeBigDeals and columns by group: column 0 for the first
        // eight weights below, column 1 for the next seven, column 2 for the last three. Only 0 to
        // 5 are valid; any other value makes the array access throw IndexOutOfRangeException. Row
        // 0 subtracts nothing.
        float[,] arr = new float[,] {{0.0f, 0.0f, 0.00f}, // 0 ‹ºÌP
                                     {0.0f, 0.0f, 0.10f}, // 1 ÍÌèÉ
                                     {0.0f, 0.1f, 0.10f}, // 2 ÂÆèÉ
                                     {0.1f, 0.1f, 0.10f}, // 3 ¯]Êý
                                     {0.2f, 0.2f, 0.10f}, // 4 ÉÝÌÅ
                                     {0.3f, 0.2f, 0.10f}, }; // 5 ÐâÎÒ³ÕÕä
        // The subtraction is not idempotent: a second call cuts again. Example, level 5 with
        // skill_makeBigDeals 4: tend_All19 goes from 0.8 to 0.6, tend_7Pairs from 0.5 to 0.3, and
        // tend_All5 from 0.7 to 0.6.
        tend_All19 -= arr[skill_makeBigDeals, 0];
        tend_Honors -= arr[skill_makeBigDeals, 0];
        tend_Dragons -= arr[skill_makeBigDeals, 0];
        tend_AllWords -= arr[skill_makeBigDeals, 0];
        tend_1Suit2Dragons -= arr[skill_makeBigDeals, 0];
        tend_AllGreen -= arr[skill_makeBigDeals, 0];
        tend_9lilies -= arr[skill_makeBigDeals, 0];
        tend_13Ones -= arr[skill_makeBigDeals, 0];
        //----
        tend_7Pairs -= arr[skill_makeBigDeals, 1];
        tend_Alone -= arr[skill_makeBigDeals, 1];
        tend_AllBig -= arr[skill_makeBigDeals, 1];
        tend_AllMiddle -= arr[skill_makeBigDeals, 1];
        tend_AllSmall -= arr[skill_makeBigDeals, 1];
        tend_1Suits3Steps -= arr[skill_makeBigDeals, 1];
        tend_ClearOneColor -= arr[skill_makeBigDeals, 1];
        //----
        tend_3Suits2Dragons -= arr[skill_makeBigDeals, 2];
        tend_3SameTriples -= arr[skill_makeBigDeals, 2];
        tend_All5 -= arr[skill_makeBigDeals, 2];
    }
    
    //------------------------------------------------------------------
    // Score
    //------------------------------------------------------------------

    public void ResetScore() {
        // A new Record is used instead of zeroing the old one, so a clone sharing the old Record
        // keeps its score.
        record = new Record();
        record.score = initialScore;
        // Saved at once, so the reset score replaces whatever was stored under this AI's key
        // before currentRecord is updated.
        ArchiveRecord();
        currentRecord = record;
    }

    public void ArchiveRecord() {
        // The key depends only on aiId, so it must match between saving and the later
        // unarchiveRecord call.
        record.ArchiveRecord("ai_" + aiId);
    }

    public bool unarchiveRecord() {
        // This local variable shadows the field, which is why the field is set through this.record
        // below.
        Record record = Record.UnarchiveRecord("ai_" + aiId);
        // A null result is treated as nothing saved: the method returns false and leaves record
        // and currentRecord as they were, so the caller can fall back to ResetScore.
        if (record == null) return false;
        this.record = record;
        currentRecord = record;
        return true;
    }
}
