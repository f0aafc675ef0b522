/*
 * Plays one computer seat of Hong Kong mahjong as a Unity component, deciding each discard and
 * each claim on another seat's discard. StartAgent must run before any prompt. Reset refreshes the
 * hand reference and clears the discard counts for a new round, and MJPlay counts every discard it
 * is given. PromptPlay and PromptAction start coroutines that wait, pick one command and pass it
 * to the delegate given to StartAgent. Decisions rest on Evaluate, which scores how close the hand
 * is to each high-fan pattern, flags which tiles each pattern wants kept and orders the patterns;
 * AgentPlay and the CheckFor methods read those shared fields, so Evaluate has to run on the
 * current hand first. The claim checks try a pong or chow by moving tiles between hand, melds and
 * counts, rerun Evaluate or AgentPlay, then restore hand, melds and counts before answering.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AIAgent : MonoBehaviour
{
    /// <summary>
    /// Seconds waited before a discard or claim decision when no random delay is asked for; also
    /// the low end of the random claim delay.
    /// </summary>
    private const float DELAY = 0.35f;
    /// <summary>
    /// Callback that receives every command the agent decides on, together with the player it acts
    /// for.
    /// </summary>
    public delegate void AIAgentDelegate(PlayerEntity player, MJCommand command);

    /// <summary>
    /// Player this agent decides for; its currentHand is the hand read, and during trials
    /// temporarily changed, by every method here.
    /// </summary>
    public AIPlayer aiPlayer;
    /// <summary>
    /// Cached aiPlayer.currentHand, set in StartAgent and refreshed in Reset; all hand reads and
    /// the trial melds in the claim checks go through this reference.
    /// </summary>
    MJHand aiHand;

    /// <summary>
    /// Seat index; CountHandScore counts PrevSeat steps from the dealer to this seat to find the
    /// seat wind, and some extra logging is limited to particular seats.
    /// </summary>
    public int mySeat;
    /// <summary>
    /// Dealer seat; the seat-wind count in CountHandScore starts here.
    /// </summary>
    int dealer;
    /// <summary>
    /// Live wall list; GetGameElapsed counts its non-flower tiles to judge how far the round has
    /// gone.
    /// </summary>
    List<Card> deck;
    /// <summary>
    /// Prevailing wind index; CountHandScore treats tile type wind + 27 as the prevailing-wind
    /// tile, so this counts from 0.
    /// </summary>
    int wind;
    /// <summary>
    /// Only discards from this player may be chowed; DelayAction removes chow options for any other
    /// discarder and CheckForChow is reached only for this player.
    /// </summary>
    public PlayerEntity prevPlayer;
    AIAgentDelegate aiAgentDelegate;

    /// <summary>
    /// Minimum fan to win; StartAgent replaces this default from the minimumWinScore setting. At 3
    /// or more the pattern planning is used, at 8 or more the all-pongs and one-colour evaluators
    /// are skipped while the others boost and flag tiles even below their tend thresholds, and
    /// above 9 chows are refused and pongs skip the suit test.
    /// </summary>
    int minWinScore = 3;
    /// <summary>
    /// Patterns with positive ability, best first by ability times probability, ties going to the
    /// higher fan; strategies[0] is the lead pattern that most decisions follow. Cleared and
    /// rebuilt by every Evaluate.
    /// </summary>
    public List<Strategy> strategies = new List<Strategy>();
    /// <summary>
    /// Per-pattern score, indexed by (int)Strategy, roughly the share of a 13- or 14-tile hand that
    /// already fits the pattern; boosts and skill multipliers can push it above 1.
    /// </summary>
    float[] ability = new float[(int)Strategy.NUM_BIG_DEAL_TYPES];
    /// <summary>
    /// For each tile object in hand, one flag per pattern saying that pattern wants the tile kept.
    /// Evaluate rebuilds the keys from the current hand, so a tile added since the last Evaluate
    /// has no entry and the Dictionary indexer throws for it.
    /// </summary>
    Dictionary<Card, bool[]> abilities = new Dictionary<Card, bool[]>();
    /// <summary>
    /// Per-pattern weight, set to GetGameElapsed when that evaluator reaches its scoring step; it
    /// is read only as a factor when ordering strategies.
    /// </summary>
    float[] probability = new float[(int)Strategy.NUM_BIG_DEAL_TYPES];
    /// <summary>
    /// Discards seen per tile type, 34 types, fed by MJPlay and cleared by Reset. The claim trials
    /// raise these counts while they test a meld and lower them again afterwards.
    /// </summary>
    int[] cntPlayed = new int[34];
    int delayedPlayTick;
    int delayedActionTick;
    /// <summary>
    /// Discard currently being considered for a claim; CheckForPong, CheckForChow and CheckForKong
    /// all read it rather than taking a parameter.
    /// </summary>
    public TransferedCard discarded;
    /// <summary>
    /// Copies of each of the 34 tile types in the concealed hand, set by Evaluate and by some claim
    /// checks. CheckForHideKong subtracts runs from it and recomputes it before returning from that
    /// branch.
    /// </summary>
    int[] cntHands;
    /// <summary>
    /// Suit chosen for a one-colour plan; EvaluateOneColor sets it and EvaluateClearOneColor, run
    /// after it in Evaluate, can overwrite it. The pong and chow checks compare the discard's suit
    /// or group against it.
    /// </summary>
    public int ability_OneColor_color;
    /// <summary>
    /// Suit chosen by EvaluateOneColorAndAllPongs, compared with the discard's suit when that
    /// pattern leads in CheckForPong.
    /// </summary>
    int ability_OneColor_AllPong_color;

    /// <summary>
    /// Lead pattern captured by CheckForPong when the minimum fan is 8 or more.
    /// </summary>
    Strategy playingScoreType;
    /// <summary>
    /// Hand tiles for the claim just approved: the pong pair, the two chow partners, or the tiles
    /// of a kong. DelayAction builds the chow command from this field, while pongs and kongs are
    /// sent with the commands from FindAllActions.
    /// </summary>
    List<Card> actionCards;
    /// <summary>
    /// Leftover tiles written by RemoveAllTricks1, then read and cleared by OptimizeSuit.
    /// </summary>
    List<Card> tmpGroup1;
    List<Card> singles;
    /// <summary>
    /// Count of each rank 1 to 9 in the suit list OptimizeSuit is scoring; RemoveAllTricks1 copies
    /// its starting counts from here.
    /// </summary>
    int[] valueCnt = new int[9];
    /// <summary>
    /// Per-suit scratch for AgentPlay, suits 0 to 2: whether to rescore, the suit's weighted score,
    /// the best gain from removing one tile, and that tile. AgentPlay sets every changed flag
    /// before scoring, so each call rescores all three suits.
    /// </summary>
    bool[] changed = new bool[3];
    int[] vOriginal = new int[3];
    int[] vOptimized = new int[3];
    Card[] candidates = new Card[3];
    private Card eatCard;

    /// <summary>
    /// Fan value per pattern, indexed by (int)Strategy. It breaks ordering ties, judges switches
    /// between lead patterns in the claim checks and the discard filter, and picks the skill-based
    /// multipliers in Evaluate.
    /// </summary>
    private static int[] SCORE13_FAN_SCORE = { 3, 3, 13, 13, 8, 13, 7, 6 };
    /// <summary>
    /// Display names, one per entry of SCORE13_FAN_SCORE and in the same order.
    /// </summary>
    public static string[] score13Names_HK = { "對對糊", "混一色", "混么九(花么)", "大小四喜", "大小三元", "十三么", "清一色", "混一色碰碰胡" };

    /// <summary>
    /// Binds the agent to a player, seat, table state and callback; the cached hand and delegate
    /// set here are used by every later decision.
    /// </summary>
    public void StartAgent(AIPlayer aiPlayer, int seat, int wind, int dealer, List<Card> deck, PlayerEntity prevPlayer, AIAgentDelegate _delegate)
    {
        this.aiPlayer = aiPlayer;
        this.aiHand = aiPlayer.currentHand;
        this.mySeat = seat;
        this.wind = wind;
        this.dealer = dealer;
        this.deck = deck;
        this.prevPlayer = prevPlayer;
        this.aiAgentDelegate = _delegate;

        // Overrides the field default of 3; the thresholds on this value steer all the planning
        // below.
        minWinScore = Root.ReadInt("minimumWinScore");
		print("ai=" + aiPlayer.username + ",fix_1='" + aiPlayer.fixed_1_type);
    }

    /// <summary>
    /// Starts a new round by reloading the hand reference from currentHand and zeroing the discard
    /// counts. strategies, ability and abilities stay as they are until the next Evaluate rebuilds
    /// them.
    /// </summary>
    public void Reset(int wind, int dealer, List<Card> deck)
    {
        aiHand = aiPlayer.currentHand;
        this.wind = wind;
        this.dealer = dealer;
        this.deck = deck;
        cntPlayed = new int[34];
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void MJPlay(TransferedCard discarded)
    {
        // One more seen copy of this type; these counts drive the dead-tile checks in the
        // evaluators and the out counting in MJ13_EvalWinningScore.
        this.cntPlayed[discarded.card.GetCardType()]++;
    }

    /// <summary>
    /// Static, so shared by every agent instance; used only in log lines.
    /// </summary>
    static int promptCounter_1 = 0;
    static int promptCounter_2 = 0;
    /// <summary>
    /// Asks for a discard decision after the fixed DELAY.
    /// </summary>
    public void PromptPlay()
    {
        print("AIAgent:PromptPlay,promptCounter_1=" + promptCounter_1);
        StartCoroutine(DelayPlay(false));
    }

    /// <summary>
    /// Same as PromptPlay but waits a random 0.5 to 3 seconds.
    /// </summary>
    public void PromptPlayRandomDelay()
    {
        print("AIAgent:PromptPlayRandomDelay,promptCounter_1=" + promptCounter_1);
        StartCoroutine(DelayPlay(true));
    }

    /// <summary>
    /// Decides the turn after the wait, in priority order: self-drawn win, concealed kong, then a
    /// discard or an addition to an exposed pong. Each path sends exactly one command to the
    /// delegate.
    /// </summary>
    IEnumerator DelayPlay(bool isRandom)
    {
        print("AIAgent:DelayPlay,promptCounter=" + promptCounter_1++);
        float delay = isRandom ? UnityEngine.Random.Range(0.5f, 3f) : DELAY;
        yield return new WaitForSeconds(delay);

        Debug.Log("AIAgent DelayPlay,promptCounter_2=" + promptCounter_2++);

        // Sorted in place by CardOrder; later steps that skip repeated types, such as the suit
        // search in AgentPlay, count on equal tiles being adjacent.
        this.aiHand.myCards.Sort(new CardOrder());
        // Offline games ask the local game whether this player may win now, online games ask the
        // room; in both cases the sorted hand must also form a complete win.
        if (HKMahjong.Instance.game != null)
        {
            if (Card.IsWinHand(this.aiHand.myCards) && HKMahjong.Instance.game.Winnable(this.aiPlayer))
            {
                var actionWin = new MJCommand(MJAction.MJ_SELFDRAW, null);
                aiAgentDelegate(aiPlayer, actionWin);
                yield break;
            }
        }
        else
        {
            if (Card.IsWinHand(this.aiHand.myCards) && com.nordetia.hkmahjong.online.Room.instance.Winnable(this.aiPlayer))
            {
                var actionWin = new MJCommand(MJAction.MJ_SELFDRAW, null);
                aiAgentDelegate(aiPlayer, actionWin);
                yield break;
            }
        }


        // Refreshes cntHands, abilities and strategies, which CheckForHideKong reads next.
        Evaluate();

        // A returned list holds the four tiles of the concealed kong and is sent as MJ_KONG
        // without a discard.
        List<Card> hideKongCards = CheckForHideKong();
        if (hideKongCards != null)
        {
            MJCommand actionKong = new MJCommand(MJAction.MJ_KONG, hideKongCards);

            aiAgentDelegate(aiPlayer, actionKong);
            yield break;
        }

        // If the chosen tile matches one of our exposed pongs, it is sent as an MJ_KONG action
        // with one card. This is how adding to an exposed pong is requested, and onKonging records
        // that the request is pending.
        Card cardToPlay = AgentPlay();

        bool canAddToPong = false;
        foreach (List<Card> pong in this.aiHand.pongs)
        {
            if (pong[0].GetCardType() == cardToPlay.GetCardType()) { canAddToPong = true; break; }
        }

        // The chosen tile leaves the hand before the command goes out, whether it is discarded or
        // added to a pong.
        this.aiHand.myCards.Remove(cardToPlay);
        List<Card> actionCards = new List<Card>();
        actionCards.Add(cardToPlay);
        MJCommand command = new MJCommand(canAddToPong ? MJAction.MJ_KONG : MJAction.MJ_PLAY, actionCards);

        aiAgentDelegate(aiPlayer, command);
        // Set after the delegate call, so it reflects the request just made rather than the
        // previous turn.
        this.aiHand.onKonging = canAddToPong;
    }

    /// <summary>
    /// Stores the discard and schedules the claim decision after DELAY.
    /// </summary>
    public void PromptAction(TransferedCard discarded)
    {
        this.discarded = discarded;
        StartCoroutine(DelayAction(discarded, false));
    }

    /// <summary>
    /// As PromptAction, but with a random delay between DELAY and 1 second.
    /// </summary>
    public void PromptActionRandomDelay(TransferedCard discarded)
    {
        this.discarded = discarded;
        StartCoroutine(DelayAction(discarded, true));
    }

    /// <summary>
    /// Claim priority after the wait: win if allowed, then pong, then kong, then chow, otherwise
    /// pass. Each check only approves or rejects a legal action found by FindAllActions, and each
    /// path ends by sending one command.
    /// </summary>
    IEnumerator DelayAction(TransferedCard discarded, bool isRandom)
    {
        float delay = isRandom ? UnityEngine.Random.Range(DELAY, 1f) : DELAY;
        yield return new WaitForSeconds(delay);

        this.discarded = discarded;
        // Legal responses to this discard according to the player's own rules; the checks below
        // choose among them.
        List<MJCommand> actions = this.aiPlayer.FindAllActions(discarded.card);
        print("FindAllActions,ai:" + aiPlayer.username + ",action=" + actions.Count);
        foreach (MJCommand action in actions)
        {
            print("MJCommand:" + action.actionCode);
        }
        // A chow is only allowed on the discard of prevPlayer, so those options are removed for
        // any other discarder before anything else is tried.
        if (discarded.player != prevPlayer)
        {
            actions.RemoveAll(delegate (MJCommand matchAction)
            {
                return matchAction.actionCode == MJAction.MJ_CHOW;
            });
        }
        if (actions == null || actions.Count == 0)
        {
            MJCommand command = new MJCommand(MJAction.MJ_PASS, null);
            aiAgentDelegate(aiPlayer, command);
        }
        else
        {
            // A legal win is taken only when the game or room reports Winnable; otherwise the
            // agent falls through to the other claims.
            MJCommand winHand = actions.Find(delegate (MJCommand matchAction) { return matchAction.actionCode == MJAction.MJ_WIN; });
            if (winHand != null)
            {
                if (HKMahjong.Instance.game != null)
                {


                    if (HKMahjong.Instance.game.Winnable(aiPlayer))
                    { aiAgentDelegate(aiPlayer, winHand); yield break; }
                }
                else
                {
                    if (com.nordetia.hkmahjong.online.Room.instance.Winnable(aiPlayer))
                    { aiAgentDelegate(aiPlayer, winHand); yield break; }
                }
            }


            MJCommand onDemandPong = actions.Find(delegate (MJCommand matchAction) { return matchAction.actionCode == MJAction.MJ_PONG; });
            if (onDemandPong != null && CheckForPong())
            {
                aiAgentDelegate(aiPlayer, onDemandPong);
                yield break;
            }

            MJCommand onDemandKong = actions.Find(delegate (MJCommand matchAction) { return matchAction.actionCode == MJAction.MJ_KONG; });
            if (onDemandKong != null && CheckForKong())
            {
                aiAgentDelegate(aiPlayer, onDemandKong);
                yield break;
            }

            if (discarded.player == prevPlayer)
            {
                MJCommand onDemandChow = actions.Find(delegate (MJCommand matchAction) { return matchAction.actionCode == MJAction.MJ_CHOW; });
                if (onDemandChow != null && CheckForChow())
                {
                    // Built from actionCards, which CheckForChow filled with the two hand tiles of
                    // the approved chow.
                    MJCommand command = new MJCommand(MJAction.MJ_CHOW, actionCards);
                    aiAgentDelegate(aiPlayer, command);
                    yield break;
                }
            }

            MJCommand skip = new MJCommand(MJAction.MJ_PASS, null);

            aiAgentDelegate(aiPlayer, skip);
        }
    }

    /// <summary>
    /// Chooses the tile to discard, trying in turn: a discard that maximises outs near a win, a
    /// lone word tile no pattern wants, the best tile from the suit optimization, the last tile no
    /// pattern wants, the lowest-ranked tile by pattern weight, and finally the last tile in hand.
    /// It runs Evaluate first, so the claim trials can call it on a temporarily changed hand.
    /// </summary>
    Card AgentPlay()
    {
        Evaluate();
        System.Random rnd = new System.Random();
        Card cardToPlay = null;

        print("ai:" + mySeat + ",skillLevel=" + aiPlayer.skillLevel);

        print("minWinScore=" + minWinScore + ",skill_makeBigDeals=" + aiPlayer.skill_makeBigDeals);
        // The outs search runs with planning on, meaning minimum fan 3 or more with a nonzero
        // skill level or skill_makeBigDeals 3 or more, and only when there is no lead pattern or
        // the lead is all pongs or one colour above 0.85.
        if (((minWinScore >= 3) && aiPlayer.skillLevel > 0) || aiPlayer.skill_makeBigDeals >= 3)
        {
            if (strategies.Count == 0 ||
                    (strategies[0] == Strategy.MAKE_ALL_PONGS && ability[(int)strategies[0]] > 0.85) ||
                    (strategies[0] == Strategy.MAKE_ONE_COLOR && ability[(int)strategies[0]] > 0.85)
                )
            {
                // Working copy of the hand, so removing kept tiles from it leaves aiHand
                // untouched.
                List<Card> cardList = new List<Card>(this.aiHand.myCards);
                int[] discardHand = new int[34];
                for (int i = 0; i < 34; i++)
                {
                    discardHand[i] = cntHands[i];
                }

                // At ability 1 or more the tiles the lead pattern keeps are taken out of the
                // candidate set, so the wait test and the discard choice cover only the rest of
                // the hand.
                if (strategies.Count > 0 && ability[(int)strategies[0]] >= 1)
                {
                    foreach (Card card in this.aiHand.myCards)
                    {
                        if (abilities[card][(int)strategies[0]])
                        {
                            discardHand[card.GetCardType()]--;
                            cardList.Remove(card);
                        }
                    }
                }
                // A discard is chosen by outs only when the remaining tiles pass
                // Card.IsWaitingHand.
                if (Card.IsWaitingHand(cardList))
                {
                    print("FindCardToPlay_MJ13:準備聽牌中....\n");
                    int maxScore = 0;
                    // First pass: among tiles the lead pattern does not keep, find one whose
                    // removal leaves a positive MJ13_EvalWinningScore.
                    foreach (Card c in cardList)
                    {
                        if (strategies.Count == 0 || abilities[c][(int)strategies[0]] == false)
                        {
                            List<Card> tempCards = new List<Card>(cardList);
                            tempCards.Remove(c);

                            int score = MJ13_EvalWinningScore(tempCards);

                            if (score > maxScore)
                            {
                                maxScore = score;
                                cardToPlay = c;
                            }
                        }
                    }
                    if (cardToPlay != null && strategies.Count > 0)
                    {
                        foreach (Card c in cardList)
                        {
                            if (abilities[c][(int)strategies[0]] == false)
                            {
                                cardToPlay = c; break;
                            }
                        }
                    }
                    // Final pass over every tile in cardList, kept ones included; the first tile
                    // reaching the highest outs count is returned. Example: if one discard leaves
                    // 2 outs and another leaves 5, the second is played.
                    if (cardToPlay != null)
                    {
                        maxScore = 0;
                        foreach (Card c in cardList)
                        {
                            List<Card> tempCards = new List<Card>(cardList);
                            tempCards.Remove(c);

                            int score = MJ13_EvalWinningScore(tempCards);

                            if (score > maxScore)
                            {
                                maxScore = score;
                                cardToPlay = c;
                            }
                        }
                    }
                }

                if (cardToPlay != null)
                {
                    print("我聽牌了,打出這張牌後:");
                    return cardToPlay;
                }
            }
        }

        // Buckets for lone word tiles that no pattern keeps, indexed by copies already discarded
        // plus one. With one copy in hand at most three others can be out, so the index stays
        // within 1 to 4.
        List<Card>[] cardsCanPlay1 = new List<Card>[5];
        for (int j = 0; j < 5; j++)
        {
            cardsCanPlay1[j] = new List<Card>();
        }

        // Walks the hand from the end, so within a bucket the first entry is the latest such tile
        // in hand order.
        foreach (Card tryCard in this.aiHand.myCards.Reverse<Card>())
        {
            if (tryCard.IsWord())
            {
                if (cntHands[tryCard.GetCardType()] == 1)
                {
                    if (IsUseless(tryCard))
                    {
                        cardsCanPlay1[cntPlayed[tryCard.GetCardType()] + 1].Add(tryCard); continue;
                    }
                }
            }
        }

        // Highest bucket first: the fewer copies of a lone word tile remain unseen, the less
        // chance it has to pair, so it goes first. The first tile of that bucket is played.
        for (int k = 4; k >= 0; k--)
        {
            if (cardsCanPlay1[k].Count > 0)
            {
                print("無用的國字海底已打出" + k + "張,");
                print("有" + cardsCanPlay1[k].Count + "張,");
                int index = rnd.Next() % cardsCanPlay1[k].Count;

                cardToPlay = cardsCanPlay1[k][0];
                print("打出:" + cardToPlay.ToTypeString());

                return cardToPlay;
            }
        }

        bool verifyAllType = false;

        List<Card> tempHandCards = new List<Card>(this.aiHand.myCards);

        // Splits the hand by GetGroup into ten groups; groups 0 to 2 are the suits scored below.
        List<Card>[] cardGroups = new List<Card>[10];
        for (int i = 0; i < 10; i++)
        {
            cardGroups[i] = new List<Card>();
        }
        foreach (Card card in this.aiHand.myCards)
        {
            cardGroups[card.GetGroup()].Add(card);
        }

        for (int i = 0; i < 3; i++)
        {
            changed[i] = true;
        }

        int pongCardsCount = 0;
        int pongCardType = 0;
        if (verifyAllType)
        {
            int[] handInts = Card.GetCardTypes(this.aiHand.myCards);
            for (int i = 0; i < 34; i++)
            {
                if (handInts[i] >= 2)
                {
                    pongCardsCount++;
                    pongCardType = i;
                }
            }

            if (pongCardsCount == 1)
            {
                int group = Card.TypeToGroup(pongCardType);
                Card card = Card.FindCardFromList(this.aiHand.myCards, pongCardType);
                if (card != null)
                    cardGroups[group].Remove(card);

                card = Card.FindCardFromList(this.aiHand.myCards, pongCardType);
                if (card != null)
                    cardGroups[group].Remove(card);
            }
        }

        // For each suit, vOriginal is the weighted OptimizeSuit score of the whole suit, and each
        // distinct tile is tried as a removal; v is how much the score drops without it, plus 100
        // if the suit empties. Example: suit 4,5,9 scores 300 − 120 = 180; without the 9 the 4,5
        // score 80, so v = 100 and the 9 is the candidate, while dropping the 4 or 5 gives −20.
        for (int i = 0; i < 3; i++)
        {
            if (changed[i])
            {
                changed[i] = false;

                vOriginal[i] = OptimizeSuit(cardGroups[i], true);
                vOptimized[i] = -10000;
                Card lastCard = null;
                for (int j = 0; j < cardGroups[i].Count; j++)
                {
                    Card testCard = cardGroups[i][j];
                    if (!verifyAllType)
                    {
                        bool skipDiscardCard = false;
                        // Pattern protection applies only while the lead ability exceeds
                        // tend_OneOnHand, and an all-pongs lead at 1 or more protects nothing.
                        // Otherwise patterns are walked in order and a tile kept by any walked
                        // pattern is skipped; the walk stops at the first pattern more than 0.2
                        // below the lead.
                        if (strategies.Count > 0 && ability[(int)strategies[0]] > aiPlayer.tend_OneOnHand)
                        {
                            int st = (int)strategies[0];
                            float ab1 = ability[st];
                            if (ab1 >= 1 && st == (int)Strategy.MAKE_ALL_PONGS)
                            {

                            }
                            else
                                for (int k = 0; k < strategies.Count; k++)
                                {
                                    // Once the lead is above 0.9 or skill_makeBigDeals is 4 or
                                    // more, later patterns are walked only if worth at least 4 fan
                                    // more than the lead. Example: a fan 3 lead at 0.95 still
                                    // protects tiles of a fan 13 pattern within 0.2 of it, but not
                                    // of a fan 6 one.
                                    if (k > 0
                                            &&
                                            (ab1 > 0.9
                                                || aiPlayer.skill_makeBigDeals >= 4)
                                            && SCORE13_FAN_SCORE[st] > SCORE13_FAN_SCORE[(int)strategies[k]] - 4
                                        )
                                        break;
                                    float abDiff = ab1 - ability[(int)strategies[k]];
                                    if (abDiff > 0.2)
                                        break;
                                    if (abilities[testCard][(int)strategies[k]] == true)
                                    { skipDiscardCard = true; break; }
                                }
                        }
                        if (skipDiscardCard)
                            continue;
                    }
                    // Relies on the sorted hand: equal tiles are adjacent, so each type in a suit
                    // is tried once.
                    if (lastCard != null && testCard.GetCardType() == lastCard.GetCardType())
                        continue;

                    lastCard = testCard;
                    List<Card> checkWith = new List<Card>(cardGroups[i]);
                    checkWith.Remove(testCard);

                    int v = vOriginal[i] - OptimizeSuit(checkWith, true);
                    if (checkWith.Count == 0)
                        v += 100;

                    if (mySeat == 4)
                    {
                        print("processed,opt=" + v + ",vOptimized[ i]=" + vOptimized[i]);
                        testCard.Print();
                    }
                    if (v > vOptimized[i])
                    {
                        vOptimized[i] = v;
                        candidates[i] = testCard;
                    }
                }

                // Suits that already form a win, a wait or a ready wait lose 100 or 50, so tiles
                // are taken from less finished suits first.
                if (Card.IsWinHand(cardGroups[i]))
                {
                    vOptimized[i] -= 100;
                }
                else
                    if (Card.IsWaitingHand(cardGroups[i]))
                {
                    vOptimized[i] -= 50;
                }
                else if (Card.IsReadyWait(cardGroups[i]))
                {
                    vOptimized[i] -= 50;
                }
            }
        }

        // Strict greater-than, so ties go to the lower suit index. If no suit rises above −10000,
        // no tile comes from this step.
        int maxV = -10000;
        int maxGroup = -1;

        for (int i = 0; i < 3; i++)
        {
            if (vOptimized[i] > maxV)
            {
                maxV = vOptimized[i];
                maxGroup = i;
            }
        }

        if (maxGroup != -1)
        {
            cardToPlay = candidates[maxGroup];
            candidates[maxGroup] = null;
            changed[maxGroup] = true;
        }

        if (verifyAllType)
        {
            this.aiHand.myCards = tempHandCards;
        }

        print("優化打牌的結果：");
        if (cardToPlay != null)
            cardToPlay.Print();
        else
        {
            // Nothing chosen: with a one-colour lead, first try a group from 9 down to 3 holding
            // exactly one tile, then redo the suit search without pattern protection or the
            // ready-wait penalty.
            print("無!!");
            if (strategies.Count > 0 && strategies[0] == Strategy.MAKE_ONE_COLOR)
            {
                for (int i = 9; i >= 3; i--)
                {
                    if (cardGroups[i].Count == 1)
                    {
                        cardToPlay = cardGroups[i][0];
                        break;
                    }
                }

                if (cardToPlay == null)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        vOriginal[i] = OptimizeSuit(cardGroups[i], true);
                        vOptimized[i] = -10000;
                        Card lastCard = null;
                        for (int j = 0; j < cardGroups[i].Count; j++)
                        {
                            Card testCard = cardGroups[i][j];
                            if (lastCard != null && testCard.GetCardType() == lastCard.GetCardType()) continue;

                            lastCard = testCard;
                            List<Card> checkWith = new List<Card>(cardGroups[i]);
                            checkWith.Remove(testCard);

                            int v = vOriginal[i] - OptimizeSuit(checkWith, true);
                            if (checkWith.Count == 0)
                                v += 100;

                            if (v > vOptimized[i])
                            {
                                vOptimized[i] = v;
                                candidates[i] = testCard;
                            }
                        }

                        if (Card.IsWinHand(cardGroups[i]))
                        {
                            vOptimized[i] -= 100;
                        }
                        else
                            if (Card.IsWaitingHand(cardGroups[i]))
                        {
                            vOptimized[i] -= 50;
                        }
                    }

                    maxV = -10000;
                    maxGroup = -1;

                    for (int i = 0; i < 3; i++)
                    {
                        if (vOptimized[i] > maxV)
                        {
                            maxV = vOptimized[i];
                            maxGroup = i;
                        }
                    }

                    if (maxGroup != -1)
                    {
                        cardToPlay = candidates[maxGroup];
                        candidates[maxGroup] = null;
                        changed[maxGroup] = true;
                    }
                }

                print("二次優化打牌的結果：");
                if (cardToPlay != null)
                    cardToPlay.Print();
                else
                {
                    print("無!!!");
                }
            }
        }

        // Next fallback: the last tile in hand that no pattern keeps.
        if (cardToPlay == null)
        {
            for (int i = this.aiHand.myCards.Count - 1; i >= 0; i--)
            {
                if (IsUseless(this.aiHand.myCards[i]))
                {
                    cardToPlay = this.aiHand.myCards[i];
                    print("打最後一張無用牌：");
                    cardToPlay.Print();
                    break;
                }
            }
        }

        // Ranks every tile by the patterns that keep it, weighting stronger patterns more, and
        // discards from the lowest rank. Walking from the weakest pattern up, the weight ix
        // doubles each time the next pattern up has strictly higher ability.
        if (cardToPlay == null && strategies.Count > 0)
        {
            foreach (Card tryCard in this.aiHand.myCards)
            {
                // rank is a field on the Card objects themselves, so it is zeroed before each
                // ranking.
                tryCard.rank = 0;
            }

            // Example: strategies A 0.9, B 0.6, C 0.6. C and B each add 1 since their abilities
            // are equal, then ix doubles and A adds 2. A tile kept only by C ranks 1, one kept
            // only by A ranks 2, one kept by none ranks 0.
            int s = strategies.Count - 1;
            int ix = 1;
            while (s >= 0)
            {
                foreach (Card tryCard in this.aiHand.myCards)
                {
                    if (abilities[tryCard][(int)strategies[s]])
                    {
                        tryCard.rank += ix;
                    }
                }
                if (s > 0 && ability[(int)strategies[s - 1]] > ability[(int)strategies[s]])
                    ix <<= 1;
                s--;
            }

            List<Card> lowRankCards = new List<Card>();
            int minRank = 100000000;
            foreach (Card tryCard in this.aiHand.myCards)
            {
                if (tryCard.rank < minRank)
                    minRank = tryCard.rank;
            }
            foreach (Card tryCard in this.aiHand.myCards)
            {
                if (tryCard.rank == minRank)
                {
                    lowRankCards.Add(tryCard);
                }
            }

            print("低機率番種牌先打：");
            // Among the lowest-ranked tiles FindWorst picks by suit optimization; if it returns
            // none, the last of them is played.
            cardToPlay = FindWorst(lowRankCards);
            if (cardToPlay == null) cardToPlay = lowRankCards[lowRankCards.Count - 1];
        }

        // Last resort: the final tile in hand.
        if (cardToPlay == null)
            cardToPlay = this.aiHand.myCards.Last<Card>();

        return cardToPlay;
    }

    /// <summary>
    /// Rebuilds all pattern state for the current hand: fresh keep flags for every tile, cntHands,
    /// each evaluator's ability and flags, the skill-based rescaling, the ordered strategies list,
    /// and late-round trimming of the flags.
    /// </summary>
    private void Evaluate()
    {
        this.abilities.Clear();
        foreach (Card card in this.aiHand.myCards)
        {
            this.abilities[card] = new bool[(int)Strategy.NUM_BIG_DEAL_TYPES];
        }

        cntHands = Card.GetCardTypes(this.aiHand.myCards);

        // Fan already held from flowers, a concealed hand and wind or dragon triplets; here it
        // only decides whether one-colour-with-pongs is scored.
        int handScore = CountHandScore();

        // All-pongs and one-colour are scored only when the minimum fan is below 8.
        if (minWinScore < 8)
        {
            EvaluateAllPongs();
            EvaluateOneColor();
        }

        EvaluateAll19();
        EvaluateHonors();
        EvaluateDragons();
        EvaluateHK13Ones();
        EvaluateClearOneColor();
        if (handScore > 0)
        {
            EvaluateOneColorAndAllPongs();
        }

        float maxAbility = 0;
        for (int k = 0; k < (int)Strategy.NUM_BIG_DEAL_TYPES; k++)
        {
            if (ability[k] > maxAbility)
                maxAbility = ability[k];
        }

        // GetGameElapsed is the share of the 83 non-flower tiles still in the wall, so the larger
        // branches below are earlier in the round.
        float elapsed = GetGameElapsed();

        // Skill 5 damps low-fan patterns most while the wall is full: above 0.75, fan 6 or less is
        // halved, fan 7 or 8 is scaled by 0.75 and fan up to 16 by 0.85, so big hands gain ground
        // early.
        if (aiPlayer.skill_makeBigDeals == 5)
        {
            if (elapsed > 0.75)
            {
                for (int i = 0; i < (int)Strategy.NUM_BIG_DEAL_TYPES; i++)
                {
                    if (SCORE13_FAN_SCORE[i] <= 06)
                    {
                        ability[i] *= 0.5f;
                    }
                    else
                        if (SCORE13_FAN_SCORE[i] <= 08)
                    {
                        ability[i] *= 0.75f;
                    }
                    else
                            if (SCORE13_FAN_SCORE[i] <= 16)
                    {
                        ability[i] *= 0.85f;
                    }
                    else
                                if (SCORE13_FAN_SCORE[i] <= 24)
                    {
                        ability[i] *= 0.84999996f;
                    }
                    else
                    {
                        ability[i] *= 1.25f;
                    }
                }
            }
            else
                if (elapsed > 0.5)
            {
                // Between 0.5 and 0.75 fan 6 or less is scaled by 0.6 instead; the other factors
                // stay the same.
                for (int i = 0; i < (int)Strategy.NUM_BIG_DEAL_TYPES; i++)
                {
                    if (SCORE13_FAN_SCORE[i] <= 06)
                    {
                        ability[i] *= 0.6f;
                    }
                    else
                            if (SCORE13_FAN_SCORE[i] <= 08)
                    {
                        ability[i] *= 0.75f;
                    }
                    else
                                if (SCORE13_FAN_SCORE[i] <= 16)
                    {
                        ability[i] *= 0.85f;
                    }
                    else
                                    if (SCORE13_FAN_SCORE[i] <= 24)
                    {
                        ability[i] *= 0.84999996f;
                    }
                    else
                    {
                        ability[i] *= 1.25f;
                    }
                }
            }
            else
                    if (elapsed > 0.2)
            {
                // Between 0.2 and 0.5 every pattern of 24 fan or less is scaled by 0.9.
                for (int i = 0; i < (int)Strategy.NUM_BIG_DEAL_TYPES; i++)
                {
                    if (SCORE13_FAN_SCORE[i] <= 24)
                    {
                        ability[i] *= 0.9f;
                    }
                    else
                    {
                        ability[i] *= 1.25f;
                    }
                }
            }
        }
        else
        {
            // Skill 4 applies milder factors, and only while the value exceeds 0.5; patterns above
            // 16 fan are left unchanged.
            if (aiPlayer.skill_makeBigDeals == 4)
            {
                if (elapsed > 0.75f)
                {
                    for (int i = 0; i < (int)Strategy.NUM_BIG_DEAL_TYPES; i++)
                    {
                        if (SCORE13_FAN_SCORE[i] <= 06)
                        {
                            ability[i] *= 0.5f;
                        }
                        else
                            if (SCORE13_FAN_SCORE[i] <= 08)
                        {
                            ability[i] *= 0.8f;
                        }
                        else
                                if (SCORE13_FAN_SCORE[i] <= 16)
                        {
                            ability[i] *= 0.9f;
                        }
                    }
                }
                else
                    if (elapsed > 0.5f)
                {
                    for (int i = 0; i < (int)Strategy.NUM_BIG_DEAL_TYPES; i++)
                    {
                        if (SCORE13_FAN_SCORE[i] <= 06)
                        {
                            ability[i] *= 0.7f;
                        }
                        else
                            if (SCORE13_FAN_SCORE[i] <= 08)
                        {
                            ability[i] *= 0.8f;
                        }
                        else
                                if (SCORE13_FAN_SCORE[i] <= 16)
                        {
                            ability[i] *= 0.9f;
                        }
                    }
                }
            }
        }


        // Insertion sort into strategies: a pattern goes before the first entry with a smaller
        // ability times probability, or an equal product and lower fan. Patterns with ability 0 or
        // less are left out. Example: products 0.48 and 0.40 put the 0.48 pattern first.
        strategies.Clear();
        for (int i = 0; i < (int)Strategy.NUM_BIG_DEAL_TYPES; i++)
        {
            if (ability[i] > 0)
            {
                bool inserted = false;
                for (int j = 0; j < strategies.Count; j++)
                {
                    float hk1 = ability[i] * probability[i];
                    float hk2 = ability[(int)strategies[j]] * probability[(int)strategies[j]];
                    if (hk1 > hk2)
                    {
                        strategies.Insert(j, (Strategy)i);
                        inserted = true;
                        break;
                    }
                    if (hk1 == hk2 && SCORE13_FAN_SCORE[i] > SCORE13_FAN_SCORE[(int)strategies[j]])
                    {
                        strategies.Insert(j, (Strategy)i);
                        inserted = true;
                        break;
                    }
                }
                if (!inserted)
                {
                    strategies.Add((Strategy)i);
                }
            }
        }

        if (mySeat == 4)
        {
            print("Evalute 2");
            foreach (Strategy s in strategies)
            {
                print("strategy:" + s);
            }
        }

        // Late in the round, when the value falls below the player's thresholds, keep flags of
        // lower-ranked patterns are cleared: beyond the third, then the second, then all but the
        // lead. strategies itself is not shortened. With fixed_1_type at 0.3, once about 25 or
        // fewer non-flower tiles remain only the lead pattern protects tiles.
        float totalElapsed = GetGameElapsed();

        if (totalElapsed < aiPlayer.leave_3_types && strategies.Count > 3)
        {
            for (int i = 3; i < strategies.Count; i++)
            {
                foreach (Card card in aiHand.myCards)
                {
                    abilities[card][(int)strategies[i]] = false;
                }
            }
        }

        if (totalElapsed < aiPlayer.leave_2_types && strategies.Count > 2)
        {
            for (int i = 2; i < strategies.Count; i++)
            {
                foreach (Card card in aiHand.myCards)
                {
                    abilities[card][(int)strategies[i]] = false;
                }
            }
        }

        if (totalElapsed < aiPlayer.fixed_1_type && strategies.Count > 1)
        {
            for (int i = 1; i < strategies.Count; i++)
            {
                foreach (Card card in aiHand.myCards)
                {
                    abilities[card][(int)strategies[i]] = false;
                }
            }
        }
    }

    /// <summary>
    /// Adds up fan the hand already holds: matching flowers, a concealed hand, and seat-wind,
    /// prevailing-wind and dragon triplets, each counted whether held in hand or as a meld.
    /// </summary>
    int CountHandScore()
    {
        int score = 0;
        // Seat wind number, 1 for the dealer plus one per PrevSeat step from the dealer to this
        // seat. Example: two steps give 3, whose tile type is 29 and whose matching flowers have
        // GetFlowerIndex % 4 == 2.
        int seatWind = 1;

        for (int i = dealer; i != this.mySeat; i = HKMahjongGame.PrevSeat(i))
        {
            seatWind++;
        }

        foreach (Card flower in this.aiHand.myFlowers)
        {
            if (flower.GetFlowerIndex() % 4 == seatWind - 1)
            {
                score += HKMahjongGame.HKMJScores[HKMahjongScoring.ONE_FLOWER].point;
            }
        }

        // Counted as concealed when concealed tiles plus three per concealed kong reach 13.
        if (this.aiHand.myCards.Count + this.aiHand.hideKongs.Count * 3 >= 13)
        {
            score += HKMahjongGame.HKMJScores[HKMahjongScoring.CLEAN].point;
        }

        // The seat wind scores with HONOR_EAST's points whether it is held three times in hand or
        // as a meld.
        if (cntHands[seatWind + 26] >= 3) score += HKMahjongGame.HKMJScores[HKMahjongScoring.HONOR_EAST].point;
        foreach (List<Card> trick in this.aiHand.tricks)
        {
            if (trick[0].GetCardType() == seatWind + 26)
            {
                score += HKMahjongGame.HKMJScores[HKMahjongScoring.HONOR_EAST].point;
            }
        }

        // Prevailing wind is type wind + 27, so wind counts from 0 while the seat wind counts from
        // 1.
        if (cntHands[wind + 27] >= 3) score += HKMahjongGame.HKMJScores[HKMahjongScoring.HONOR_EAST].point;
        foreach (List<Card> trick in this.aiHand.tricks)
        {
            if (trick[0].GetCardType() == wind + 27)
            {
                score += HKMahjongGame.HKMJScores[HKMahjongScoring.HONOR_EAST].point;
            }
        }

        // Types 31 to 33, each triplet scored with RED_DRAGON's points.
        for (int j = 0; j < 3; j++)
        {
            if (cntHands[31 + j] >= 3) score += HKMahjongGame.HKMJScores[HKMahjongScoring.RED_DRAGON].point;
            foreach (List<Card> trick in this.aiHand.tricks)
            {
                if (trick[0].GetCardType() == 31 + j)
                {
                    score += HKMahjongGame.HKMJScores[HKMahjongScoring.RED_DRAGON].point;
                }
            }
        }

        return score;
    }

    /// <summary>
    /// Scores progress toward all pongs; any chow makes it impossible and gives 0.
    /// </summary>
    private float EvaluateAllPongs()
    {
        if (this.aiHand.chows.Count > 0)
        {
            this.ability[(int)Strategy.MAKE_ALL_PONGS] = 0;
            return 0;
        }
        {
            // Exposed pongs and concealed kongs count as finished sets alongside hand triplets.
            int check3 = this.aiHand.pongs.Count + this.aiHand.hideKongs.Count;
            int check2 = 0;
            for (int i = 0; i < 34; i++)
            {
                if (cntHands[i] >= 3)
                {
                    check3++;
                }
                else
                    if (cntHands[i] == 2)
                {
                    check2++;
                }
            }

            // Three points per set and two per pair, over 14. Example: two exposed pongs, one hand
            // triplet and three pairs give (9 + 6)/14 ≈ 1.07.
            this.ability[(int)Strategy.MAKE_ALL_PONGS] = (check3 * 3 + check2 * 2) / 14.0f;
            this.probability[(int)Strategy.MAKE_ALL_PONGS] = GetGameElapsed();

            // Below tend_AllPongs the score stands but no tile is flagged as kept.
            if (this.ability[(int)Strategy.MAKE_ALL_PONGS] < aiPlayer.tend_AllPongs)
            {
                return this.ability[(int)Strategy.MAKE_ALL_PONGS];
            }

            // Flags every hand tile whose type has at least two copies.
            int[] cntTricks = new int[34];
            foreach (Card card in this.aiHand.myCards)
            {
                int cardType = card.GetCardType();
                if (cntTricks[cardType] < 3 && cntHands[cardType] >= 2)
                {
                    this.abilities[card][(int)Strategy.MAKE_ALL_PONGS] = true;
                }
            }
        }
        return this.ability[(int)Strategy.MAKE_ALL_PONGS];
    }

    /// <summary>
    /// Scores progress toward one suit plus word tiles, reading melds through tricks.
    /// </summary>
    private float EvaluateOneColor()
    {
        // 14 right after a draw, when the count leaves remainder 2 modulo 3, otherwise 13.
        int handSize = this.aiHand.myCards.Count % 3 == 2 ? 14 : 13;

        int[] temp = new int[10];
        // Each meld adds three to its group; melds in two different suits rule the pattern out.
        foreach (List<Card> trick in this.aiHand.tricks)
        {
            temp[trick[0].GetGroup()] += 3;
        }

        int color = -1;

        int cntGroup = 0;

        int colorGroup = -1;
        for (int i = 0; i < 3; i++)
        {
            if (temp[i] > 0)
            {
                cntGroup++;
                colorGroup = i;
            }
        }

        if (cntGroup > 1)
        {
            this.ability[(int)Strategy.MAKE_ONE_COLOR] = 0;
            return 0;
        }

        if (cntGroup == 1)
            color = colorGroup;

        // Word melds, groups 3 to 9, count in full.
        int addition = 0;
        for (int i = 3; i < 10; i++)
        {
            addition += temp[i];
        }

        foreach (Card card in this.aiHand.myCards)
        {
            temp[card.GetGroup()]++;
        }

        // The target suit is the melded suit if there is one, else the suit with most tiles, the
        // lower index on ties.
        float point = 0;
        if (color >= 0)
        {
            point = temp[color];
        }
        else
        {
            for (int i = 0; i < 3; i++)
            {
                if (temp[i] > point)
                {
                    point = temp[i];
                    color = i;
                }
            }
        }

        // cnt9 counts other suits still present; while any remain, each single word tile earns
        // 0.4.
        int cnt9 = 0;

        for (int i = 0; i < 3; i++)
        {
            if (i == color) continue;
            if (temp[i] > 0)
                cnt9++;
        }

        // Word types held two or more times add their full count.
        for (int i = 27; i < 34; i++)
        {
            if (cntHands[i] > 1)
                point += cntHands[i];
        }

        if (cnt9 > 0)
        {
            for (int i = 27; i < 34; i++)
            {
                if (cntHands[i] == 1)
                    point += 0.4f;
            }
        }

        point += addition;

        ability_OneColor_color = color;

        // Example: 14 tiles with 8 in the target suit, one other suit present, a word pair and a
        // single word give (8 + 2 + 0.4)/14 ≈ 0.74.
        this.ability[(int)Strategy.MAKE_ONE_COLOR] = point / handSize;
        this.probability[(int)Strategy.MAKE_ONE_COLOR] = GetGameElapsed();

        if (this.ability[(int)Strategy.MAKE_ONE_COLOR] < aiPlayer.tend_OneColor)
        {
            return this.ability[(int)Strategy.MAKE_ONE_COLOR];
        }

        // Keeps tiles of the target group, word pairs, and single word tiles while other suits
        // remain.
        foreach (Card card in this.aiHand.myCards)
        {
            if (card.GetGroup() == color)
            {
                this.abilities[card][(int)Strategy.MAKE_ONE_COLOR] = true;
                continue;
            }

            if (color < 3 && card.IsWord() && this.cntHands[card.GetCardType()] > 1)
            {
                this.abilities[card][(int)Strategy.MAKE_ONE_COLOR] = true;
                continue;
            }

            if (color < 3 && card.IsWord() && this.cntHands[card.GetCardType()] == 1 && cnt9 > 0)
            {
                this.abilities[card][(int)Strategy.MAKE_ONE_COLOR] = true;
                continue;
            }
        }

        return this.ability[(int)Strategy.MAKE_ONE_COLOR];
    }

    /// <summary>
    /// Scores progress toward terminal tiles only: any chow, any non-Is19 pong meld or any non-Is19
    /// tile in hand gives 0.
    /// </summary>
    private float EvaluateAll19()
    {
        if (this.aiHand.chows.Count > 0)
        {
            this.ability[(int)Strategy.MAKE_ALL_19] = 0;
            return 0;
        }

        int[,] cnt = new int[3, 2];
        int cutoff = 0;
        foreach (List<Card> trick in this.aiHand.tricks)
        {
            // Only melds whose first two tiles match count here, so pongs and kongs.
            if (trick[0].GetCardType() == trick[1].GetCardType())
            {
                if (trick[0].Is19())
                {
                    cutoff += 3;
                    cnt[trick[0].GetGroup(), trick[0].GetSequenceNumber() == 1 ? 0 : 1] += 3;
                }
                else
                {
                    this.ability[(int)Strategy.MAKE_ALL_19] = 0;
                    return 0;
                }
            }
        }
        // Every hand tile adds 3, as each meld does.
        foreach (Card card in this.aiHand.myCards)
        {
            if (card.Is19())
            {
                cutoff += 3;
            }
            else
            {
                this.ability[(int)Strategy.MAKE_ALL_19] = 0;
                return 0;
            }
        }

        // The score is cutoff over 14, raised by 1.3 once it passes tend_All19 or the minimum fan
        // is 8 or more.
        this.ability[(int)Strategy.MAKE_ALL_19] = cutoff / 14.0f;
        this.probability[(int)Strategy.MAKE_ALL_19] = GetGameElapsed();

        if (this.ability[(int)Strategy.MAKE_ALL_19] < aiPlayer.tend_All19 && minWinScore < 8)
        {
            return this.ability[(int)Strategy.MAKE_ALL_19];
        }

        this.ability[(int)Strategy.MAKE_ALL_19] *= 1.3f;

        // Keeps at most three tiles per suit-and-end slot, with copies already melded filling the
        // slot first.
        foreach (Card card in this.aiHand.myCards)
        {
            if (card.Is19())
            {
                int f = card.GetSequenceNumber() == 1 ? 0 : 1;
                if (cnt[card.GetGroup(), f] < 3)
                {
                    this.abilities[card][(int)Strategy.MAKE_ALL_19] = true;
                    cnt[card.GetGroup(), f]++;
                }
            }
        }

        return this.ability[(int)Strategy.MAKE_ALL_19];
    }

    /// <summary>
    /// Scores progress toward dragon triplets, types 31 to 33, capping each dragon at three tiles.
    /// </summary>
    private float EvaluateDragons()
    {
        int[] count = new int[3];
        foreach (List<Card> trick in this.aiHand.tricks)
        {
            if (trick[0].IsDragon())
                count[trick[0].GetSequenceNumber() - 5] += 3;
        }
        for (int i = 31; i < 34; i++)
        {
            int addition = cntHands[i] == 4 ? 3 : cntHands[i];
            count[i - 31] += addition;
        }

        // A dragon short of three is dead once more than two copies are discarded, and two dragons
        // each with exactly two discarded also rule the pattern out.
        int jammed1 = 0;
        for (int i = 31; i < 34; i++)
        {
            if (count[i - 31] < 3)
            {
                if (cntPlayed[i] > 2)
                {
                    this.ability[(int)Strategy.MAKE_DRAGONS] = 0;
                    return 0;
                }
                if (cntPlayed[i] == 2) jammed1++;
            }
        }

        if (jammed1 > 1)
        {
            this.ability[(int)Strategy.MAKE_DRAGONS] = 0;
            return 0;
        }

        // Out of nine tiles for three triplets. Example: a dragon pong meld and a pair of another
        // dragon give 5/9 ≈ 0.56.
        this.ability[(int)Strategy.MAKE_DRAGONS] = (count[0] + count[1] + count[2]) / 9.0f;
        this.probability[(int)Strategy.MAKE_DRAGONS] = GetGameElapsed();

        if (this.ability[(int)Strategy.MAKE_DRAGONS] < aiPlayer.tend_Dragons && minWinScore < 8)
        {
            return this.ability[(int)Strategy.MAKE_DRAGONS];
        }

        // Boosted by 1.2, and by a further 1.1 when the minimum fan is 8 or more.
        this.ability[(int)Strategy.MAKE_DRAGONS] *= 1.2f;
        if (minWinScore >= 8)
            this.ability[(int)Strategy.MAKE_DRAGONS] *= 1.1f;

        int[] check_all_tricks = new int[3];

        // Keeps up to three of each dragon.
        foreach (Card card in this.aiHand.myCards)
        {
            if (card.IsDragon() && check_all_tricks[card.GetSequenceNumber() - 5] < 3)
            {
                this.abilities[card][(int)Strategy.MAKE_DRAGONS] = true;
                check_all_tricks[card.GetSequenceNumber() - 5]++;
            }
        }

        return this.ability[(int)Strategy.MAKE_DRAGONS];
    }

    /// <summary>
    /// Same scheme for the four winds: each capped at three, melds adding three, over 12. More than
    /// one wind short of three with two or more copies discarded gives 0.
    /// </summary>
    private float EvaluateHonors()
    {
        int[] count = new int[4];
        foreach (List<Card> trick in this.aiHand.tricks)
        {
            if (trick[0].IsHonor())
                count[trick[0].GetSequenceNumber() - 1] += 3;
        }

        for (int i = 27; i < 31; i++)
        {
            int addition = cntHands[i] == 4 ? 3 : cntHands[i];
            count[i - 27] += addition;
        }
        int jammed = 0;
        for (int i = 27; i < 31; i++)
        {
            if (count[i - 27] < 3)
            {
                if (cntPlayed[i] >= 2)
                {
                    jammed++;
                }
            }
        }

        if (jammed > 1)
        {
            this.ability[(int)Strategy.MAKE_HONORS] = 0;
            return 0;
        }

        this.ability[(int)Strategy.MAKE_HONORS] = (count[0] + count[1] + count[2] + count[3]) / 12.0f;
        this.probability[(int)Strategy.MAKE_HONORS] = GetGameElapsed();

        if (this.ability[(int)Strategy.MAKE_HONORS] < aiPlayer.tend_Honors && minWinScore < 8)
        {
            return this.ability[(int)Strategy.MAKE_HONORS];
        }

        // Boosted by 1.3; keeps up to three of each wind.
        this.ability[(int)Strategy.MAKE_HONORS] *= 1.3f;

        int[] checkAllTricks = new int[4];

        foreach (Card card in this.aiHand.myCards)
        {
            if (card.IsHonor() && checkAllTricks[card.GetSequenceNumber() - 1] < 3)
            {
                this.abilities[card][(int)Strategy.MAKE_HONORS] = true;
                checkAllTricks[card.GetSequenceNumber() - 1]++;
            }
        }

        return this.ability[(int)Strategy.MAKE_HONORS];
    }

    /// <summary>
    /// Scores progress toward thirteen orphans; any meld rules it out.
    /// </summary>
    private float EvaluateHK13Ones()
    {
        if (this.aiHand.tricks.Count > 0)
        {
            this.ability[(int)Strategy.MAKE_13_ONES] = 0;
            return 0;
        }

        // Types of the thirteen terminals and words; if all four copies of any one were discarded,
        // the hand can't be completed.
        int[] lookup = new int[] { 0, 8, 9, 17, 18, 26, 27, 28, 29, 30, 31, 32, 33 };

        for (int i = 0; i < 13; i++)
        {
            if (cntPlayed[lookup[i]] == 4)
            {
                this.ability[(int)Strategy.MAKE_13_ONES] = 0;
                return 0;
            }
        }

        // Slots 0 to 5 are suit ends, group times 2 plus 0 for a 1 or 1 for a 9; slots 6 to 12 are
        // words by sequence number.
        bool[] check = new bool[13];
        bool pairFound = false;

        foreach (Card card in this.aiHand.myCards)
        {
            if (card.IsWord())
            {
                if (check[5 + card.GetSequenceNumber()])
                {
                    pairFound = true;
                }
                check[5 + card.GetSequenceNumber()] = true;
            }
            else
                if (card.Is19())
            {
                int l = card.GetGroup() * 2 + (card.GetSequenceNumber() == 1 ? 0 : 1);
                if (check[l])
                {
                    pairFound = true;

                }
                check[l] = true;
            }
        }

        int count = 0;
        for (int i = 0; i < 13; i++)
        {
            if (check[i]) count++;
        }

        // A duplicate of any slot counts once as the pair. Example: nine distinct slots plus a
        // pair give 10/14 ≈ 0.71.
        if (pairFound) count++;

        this.ability[(int)Strategy.MAKE_13_ONES] = count / 14.0f;
        this.probability[(int)Strategy.MAKE_13_ONES] = GetGameElapsed();

        if (mySeat == 2)
        {
            print("West: aiPlayer.tend_13Ones=" + aiPlayer.tend_13Ones);
            print("ability[(int)Strategy.MAKE_13_ONES]=" + this.ability[(int)Strategy.MAKE_13_ONES]);
        }

        if (this.ability[(int)Strategy.MAKE_13_ONES] < aiPlayer.tend_13Ones && minWinScore < 8)
        {
            return this.ability[(int)Strategy.MAKE_13_ONES];
        }

        this.ability[(int)Strategy.MAKE_13_ONES] *= 1.2f;
        if (mySeat == 2)
            print("West: set 13_Ones");
        // Keeps the first copy of each slot and one extra copy as the pair.
        bool[] check2 = new bool[13];
        pairFound = false;
        foreach (Card card in this.aiHand.myCards)
        {
            if (card.IsWord())
            {
                if (check2[5 + card.GetSequenceNumber()])
                {
                    if (!pairFound)
                    {
                        pairFound = true;
                        this.abilities[card][(int)Strategy.MAKE_13_ONES] = true;
                    }
                }
                else
                {
                    check2[5 + card.GetSequenceNumber()] = true;
                    this.abilities[card][(int)Strategy.MAKE_13_ONES] = true;
                }
            }
            else
                if (card.Is19())
            {
                int l = card.GetGroup() * 2 + (card.GetSequenceNumber() == 1 ? 0 : 1);
                if (check2[l])
                {
                    if (!pairFound)
                    {
                        pairFound = true;
                        this.abilities[card][(int)Strategy.MAKE_13_ONES] = true;
                    }
                }
                else
                {
                    check2[l] = true;
                    this.abilities[card][(int)Strategy.MAKE_13_ONES] = true;
                }
            }
        }

        return this.ability[(int)Strategy.MAKE_13_ONES];
    }

    /// <summary>
    /// Scores progress toward one suit without words: any word meld or melds in two suits give 0.
    /// </summary>
    private float EvaluateClearOneColor()
    {
        int softcolor = -1;
        int softcutoff = 0;
        foreach (List<Card> trick in this.aiHand.tricks)
        {
            Card card = trick[0];
            if (card.IsWord())
            {
                this.ability[(int)Strategy.MAKE_CLEAR_ONE_COLOR] = 0;
                return 0;
            }
            if (softcolor == -1)
            {
                softcutoff += 3;
                softcolor = card.GetGroup();
            }
            else if (softcolor == card.GetGroup())
            {
                softcutoff += 3;
            }
            else
            {
                this.ability[(int)Strategy.MAKE_CLEAR_ONE_COLOR] = 0;
                return 0;
            }
        }

        int[] softcutoff2 = new int[3];

        // Counts hand tiles of each candidate suit, all three when nothing is melded or else the
        // melded one, and adds the melded tiles.
        for (int i = 0; i < 3; i++)
        {
            if (softcolor == -1 || softcolor == i)
            {
                for (int j = 0, k = i * 9; j < 9; j++, k++)
                {
                    softcutoff2[i] += cntHands[k];
                }
                if (softcolor == i)
                {
                    softcutoff2[i] += softcutoff;
                }
            }
        }

        // Best suit wins on strict greater-than, so ties keep the lower index; it also overwrites
        // ability_OneColor_color. Example: 10 hand tiles of one suit and no melds give 10/14 ≈
        // 0.71.
        int final = 0;
        for (int i = 0; i < 3; i++)
        {
            if (softcutoff2[i] > final)
            {
                final = softcutoff2[i];
                softcolor = i;
                ability_OneColor_color = softcolor;
            }
        }

        this.ability[(int)Strategy.MAKE_CLEAR_ONE_COLOR] = final / 14.0f;
        this.probability[(int)Strategy.MAKE_CLEAR_ONE_COLOR] = GetGameElapsed();

        if (this.ability[(int)Strategy.MAKE_CLEAR_ONE_COLOR] < aiPlayer.tend_ClearOneColor
            && minWinScore < 8)
        {
            return this.ability[(int)Strategy.MAKE_CLEAR_ONE_COLOR];
        }

        // Boosted by 1.2; keeps every hand tile of the chosen suit.
        this.ability[(int)Strategy.MAKE_CLEAR_ONE_COLOR] *= 1.2f;

        foreach (Card card in this.aiHand.myCards)
        {
            if (card.GetGroup() == softcolor)
            {
                this.abilities[card][(int)Strategy.MAKE_CLEAR_ONE_COLOR] = true;
            }
        }

        return this.ability[(int)Strategy.MAKE_CLEAR_ONE_COLOR];
    }

    /// <summary>
    /// Scores progress toward one suit made only of pongs; Evaluate calls it only when the hand
    /// already holds fan.
    /// </summary>
    private float EvaluateOneColorAndAllPongs()
    {
        if (this.aiHand.chows.Count > 0)
        {
            this.ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG] = 0;
            return 0;
        }

        // check how many suits left
        // check how many pongs

        int handSize = this.aiHand.myCards.Count % 3 == 2 ? 14 : 13;

        // Pong and concealed-kong melds by GetSuite; index 3 collects the non-suit melds, which
        // are added in full.
        int[] temp = new int[4];
        foreach (List<Card> pong in this.aiHand.pongs)
        {
            temp[pong[0].GetSuite()] += 3;
        }
        foreach (List<Card> hideKong in this.aiHand.hideKongs)
        {
            temp[hideKong[0].GetSuite()] += 3;
        }

        int color = -1;
        int colorSuite = -1;
        int cntSuite = 0;

        for (int i = 0; i < 3; i++)
        {
            if (temp[i] > 0)
            {
                cntSuite++;
                colorSuite = i;
            }
        }
        if (cntSuite > 1)
        {
            this.ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG] = 0;
            return 0;
        }

        if (cntSuite == 1)
            color = colorSuite;

        int addition = temp[3];

        float point = 0;
        int cntSuite9 = 0;

        // With no suited meld each suit is scored and the best taken: 3 for a triplet, 2 for a
        // pair and 0.5 for a single, the last two only while fewer than two copies are discarded.
        // cntSuite9 counts suits present in hand.
        if (color == -1)
        {
            float[] point3 = new float[3];
            for (int i = 0, count = 0; i < 3; i++)
            {
                point3[i] = 0;
                temp[i] = 0;
                for (int j = 0; j < 9; j++)
                {
                    temp[i] += cntHands[count];

                    if (cntHands[count] >= 3)
                    {
                        point3[i] += 3;
                    }
                    else
                            if (cntHands[count] == 2 && cntPlayed[count] < 2)
                    {
                        point3[i] += 2;
                    }
                    if (cntHands[count] == 1 && cntPlayed[count] < 2)
                    {
                        point3[i] += 0.5f;
                    }

                    count++;
                }

                if (temp[i] > 0) cntSuite9++;
            }

            {
                point = point3[0];
                color = 0;
                if (point3[1] > point)
                {
                    point = point3[1];
                    color = 1;
                }
                if (point3[2] > point)
                {
                    point = point3[2];
                    color = 2;
                }
            }
        }
        else
        {
            // With a suited meld only that suit is scored, by the same points.
            for (int j = 0, count = color * 9; j < 9; j++)
            {
                if (cntHands[count] >= 3)
                {
                    point += 3;
                }
                else
                        if (cntHands[count] == 2 && cntPlayed[count] < 2)
                {
                    point += 2;
                }
                if (cntHands[count] == 1 && cntPlayed[count] < 2)
                {
                    point += 0.5f;
                }

                count++;
            }
        }

        // Word tiles score the same way, whatever the suit.
        for (int i = 27; i < 34; i++)
        {
            if (cntHands[i] >= 3)
            {
                point += 3;
            }
            else
                    if (cntHands[i] == 2 && cntPlayed[i] < 2)
            {
                point += 2;
            }
            if (cntHands[i] == 1 && cntPlayed[i] < 2)
            {
                point += 0.5f;
            }
        }


        point += addition;

        ability_OneColor_AllPong_color = color;

        // Example: a target suit with a triplet, two live pairs and a live single (7.5) plus a
        // word pair (2), over 14, gives ≈ 0.68.
        this.ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG] = point / handSize;
        this.probability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG] = GetGameElapsed();

        if (mySeat == 4)
        {
            print("ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG]=" + this.ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG]);
            print("ability_OneColor_AllPong_color=" + ability_OneColor_AllPong_color);
        }

        if (this.ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG] < aiPlayer.tend_OneColor && minWinScore < 8)
        {
            return this.ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG];
        }

        this.ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG] *= 1.2f;
        if (mySeat == 4)
            print("ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG]=" + this.ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG]);

        // Keeps tiles of the chosen suit, word pairs, and single word tiles while more than one
        // suit is in hand.
        foreach (Card card in this.aiHand.myCards)
        {
            if (card.GetSuite() == color)
            {
                this.abilities[card][(int)Strategy.MAKE_ONE_COLOR_AND_PONG] = true;
                continue;
            }

            if (color < 3 && card.IsWord() && this.cntHands[card.GetCardType()] > 1)
            {
                this.abilities[card][(int)Strategy.MAKE_ONE_COLOR_AND_PONG] = true;
                continue;
            }

            if (color < 3 && card.IsWord() && this.cntHands[card.GetCardType()] == 1 && cntSuite9 > 1)
            {
                this.abilities[card][(int)Strategy.MAKE_ONE_COLOR_AND_PONG] = true;
                continue;
            }
        }

        return this.ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG];
    }

    /// <summary>
    /// Counts the outs of a waiting hand by adding one probe tile per type and testing for a win.
    /// Winning types held as a concealed kong, which can't be drawn, don't count. With
    /// skill_optimizeWaiting, each other contributes its unseen copies, 4 minus those in hand and
    /// played, with a penalty of 3 early in the round when at most one copy has been seen.
    /// </summary>
    private int MJ13_EvalWinningScore(List<Card> cards)
    {
        // A hand that isn't waiting has no outs.
        if (!Card.IsWaitingHand(cards)) return 0;

        List<Card> testHand = new List<Card>(cards);

        int win = 0;

        {

            for (int i = 0; i < 34; i++)
            {
                // Probe of tile type i; it's removed again by reference after the test, so the
                // caller's tiles are untouched.
                Card testCard = new Card(i * 4 + 1);
                testHand.Add(testCard);
                testHand.Sort(new CardOrder());

                if (Card.IsWinHand(testHand))
                {
                    Card kongCard = null;
                    foreach (List<Card> hideKong in this.aiHand.hideKongs)
                    {
                        if (hideKong[0].GetCardType() == i)
                            kongCard = hideKong[0];
                    }
                    if (kongCard == null)
                    {
                        if (aiPlayer.skill_optimizeWaiting == true)
                        {
                            // Example: a winning type with one copy in hand and one discarded adds
                            // 4 − 2 = 2.
                            win += 4 - (cntHands[i] + cntPlayed[i]);
                            // The 3-point penalty applies while the wall fraction is below
                            // endGameWarningLevel and at most one copy is in hand or discarded.
                            if (GetGameElapsed() < aiPlayer.endGameWarningLevel && cntHands[i] + cntPlayed[i] <= 1)
                                win -= 3;
                        }
                        else
                        {
                            win += 1;
                        }
                    }
                }
                testHand.Remove(testCard);
            }
        }
        return win;
    }

    /// <summary>
    /// Decides whether to pong the current discard. It needs two copies in hand, then filters by
    /// the lead pattern; near a win it compares outs before and after a trial pong, otherwise the
    /// lead ability. On approval actionCards holds the two hand tiles.
    /// </summary>
    private bool CheckForPong()
    {
        cntHands = Card.GetCardTypes(this.aiHand.myCards);
        if (cntHands[this.discarded.card.GetCardType()] < 2)
            return false;

        // Refreshes the lead pattern and keep flags the rest of the method reads.
        Evaluate();

        // At 8 or more fan, a thirteen-orphans lead never pongs, and honors, dragons or terminals
        // leads pong only their own tiles.
        if (minWinScore >= 8 && strategies.Count > 0)
        {
            playingScoreType = strategies[0];
            if (playingScoreType == Strategy.MAKE_13_ONES)
                return false;

            if (playingScoreType == Strategy.MAKE_HONORS && !this.discarded.card.IsHonor())
                return false;

            if (playingScoreType == Strategy.MAKE_DRAGONS && !this.discarded.card.IsDragon())
                return false;

            if (playingScoreType == Strategy.MAKE_ALL_19 && !this.discarded.card.Is19())
                return false;
        }

        bool evalPong = false;
        bool adjustPrompt = false;
        bool bypass = false;

        print("CheckForPong 1: mySeat=" + mySeat);
        // With planning on, a weak or missing lead pongs freely; otherwise each lead decides.
        // evalPong approves directly, adjustPrompt defers to the trial below, and a return false
        // rejects.
        if ((minWinScore >= 3) || aiPlayer.skill_makeBigDeals >= 3)
        {
            if (strategies.Count == 0 || this.ability[(int)strategies[0]] < aiPlayer.tend_OneOnHand)
            {
                bypass = true;
                evalPong = true;
            }

            if (!bypass)
            {
                switch (strategies[0])
                {
                    //麻雀十三張胡法
                    case Strategy.MAKE_ALL_PONGS:
                        if (this.ability[(int)Strategy.MAKE_ALL_PONGS] > aiPlayer.tend_AllPongs)
                        {
                            evalPong = true;
                        }
                        break;
                    case Strategy.MAKE_ONE_COLOR:
                        if (this.ability[(int)Strategy.MAKE_ONE_COLOR] > aiPlayer.tend_OneColor)
                        {
                            print("ability_OneColor_color=" + ability_OneColor_color);
                            // One colour pongs words or its own suit; below 0.925 it approves at
                            // once, at or above it goes to the trial.
                            if (this.discarded.card.IsWord() || this.discarded.card.GetSuite() == ability_OneColor_color)
                            {
                                if (this.ability[(int)Strategy.MAKE_ONE_COLOR] < 0.925f)
                                    evalPong = true;
                                else
                                    adjustPrompt = true;
                            }
                            else
                            {
                                print("CheckForPong return 1");
                                return false;
                            }
                        }
                        break;
                    case Strategy.MAKE_ONE_COLOR_AND_PONG:
                        if (this.ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG] > aiPlayer.tend_OneColor)
                        {
                            if (
                                this.discarded.card.IsWord()
                                || this.discarded.card.GetSuite() == ability_OneColor_AllPong_color)
                            {
                                if (this.ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG] < 0.925)
                                    evalPong = true;
                                else
                                    adjustPrompt = true;
                            }
                            else
                            {
                                print("CheckForPong return 2");
                                return false;
                            }
                        }
                        break;
                    case Strategy.MAKE_ALL_19:
                        if (this.ability[(int)Strategy.MAKE_ALL_19] > aiPlayer.tend_All19)
                        {
                            if (this.discarded.card.Is19())
                                adjustPrompt = true;
                            else
                            {
                                print("CheckForPong return 3");
                                return false;
                            }
                        }
                        break;
                    case Strategy.MAKE_HONORS:
                        if (this.ability[(int)Strategy.MAKE_HONORS] > aiPlayer.tend_Honors)
                        {
                            adjustPrompt = true;
                        }
                        break;
                    case Strategy.MAKE_DRAGONS:
                        if (this.ability[(int)Strategy.MAKE_DRAGONS] > aiPlayer.tend_Dragons)
                        {
                            adjustPrompt = true;
                        }
                        break;
                    case Strategy.MAKE_13_ONES:
                        if (this.ability[(int)Strategy.MAKE_13_ONES] > aiPlayer.tend_13Ones)
                        {
                            print("CheckForPong return 4");
                            return false;
                        }
                        break;
                    case Strategy.MAKE_CLEAR_ONE_COLOR:
                        if (this.ability[(int)Strategy.MAKE_CLEAR_ONE_COLOR] > aiPlayer.tend_ClearOneColor)
                        {
                            if (this.discarded.card.GetSuite() == ability_OneColor_color)
                            {
                                adjustPrompt = true;
                            }
                            else
                            {
                                print("CheckForPong return 5");
                                return false;
                            }
                        }
                        break;
                }
                // Skill 5 sends every case that survived the switch through the trial below.
                if (aiPlayer.skill_makeBigDeals == 5) adjustPrompt = true;
                if (adjustPrompt)
                {
                    // Near a win, with the lead above 0.92 and a waiting hand: pong at once if the
                    // discard completes a win.
                    if (this.ability[(int)strategies[0]] > 0.92f && Card.IsWaitingHand(this.aiHand.myCards))
                    {
                        List<Card> winningHand1 = new List<Card>(this.aiHand.myCards);
                        winningHand1.Add(this.discarded.card);
                        winningHand1.Sort(new CardOrder());
                        if (Card.IsWinHand(winningHand1))
                        {
                            print("番數不夠,轉牌或碰牌(也許有全求番)\n");
                            evalPong = true;
                        }

                        if (!evalPong)
                        {
                            List<Card> cards1 = new List<Card>(this.aiHand.myCards);
                            Card c1 = Card.FindCardFromList(cards1, this.discarded.card.GetCardType());
                            cards1.Remove(c1);
                            Card c2 = Card.FindCardFromList(cards1, this.discarded.card.GetCardType());
                            cards1.Remove(c2);

                            // Otherwise the hand without the two copies must still be a ready
                            // wait.
                            bool readyWait = Card.IsReadyWait(cards1);
                            if (!readyWait)
                            {
                                print("CheckForPong return 6");
                                return false;
                            }

                            // Trial pong: move the pair and the discard into a meld, let AgentPlay
                            // choose the next discard, count outs, then restore hand, melds and
                            // counts. Pong only if outs rise.
                            int currentBasicScore = MJ13_EvalWinningScore(this.aiHand.myCards);

                            this.aiHand.myCards.Remove(c1);
                            this.aiHand.myCards.Remove(c2);

                            List<Card> newTrick = new List<Card>();
                            newTrick.Add(c1);
                            newTrick.Add(c2);
                            newTrick.Add(this.discarded.card);

                            this.aiHand.pongs.Add(newTrick);
                            this.aiHand.tricks.Add(newTrick);

                            Card cardToPlay = AgentPlay();
                            this.aiHand.myCards.Remove(cardToPlay);

                            // The two melded copies and the trial discard count as seen while the
                            // new outs are counted.
                            cntPlayed[c1.GetCardType()] += 2;
                            cntPlayed[cardToPlay.GetCardType()]++;

                            cntHands = Card.GetCardTypes(this.aiHand.myCards);

                            int newScore = MJ13_EvalWinningScore(this.aiHand.myCards);

                            this.aiHand.myCards.Add(c1);
                            this.aiHand.myCards.Add(c2);
                            this.aiHand.myCards.Add(cardToPlay);
                            this.aiHand.myCards.Sort(new CardOrder());

                            cntPlayed[c1.GetCardType()] -= 2;
                            cntPlayed[cardToPlay.GetCardType()]--;

                            this.aiHand.pongs.Remove(newTrick);
                            this.aiHand.tricks.Remove(newTrick);

                            cntHands = Card.GetCardTypes(this.aiHand.myCards);

                            if (newScore > currentBasicScore)
                            {
                                evalPong = true;
                            }
                            else
                            {
                                print("CheckForPong return 7");
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // Far from a win: trial pong without a discard, rerun Evaluate and compare
                        // the lead ability.
                        bool goodForPong = false;
                        float oldAb = this.ability[(int)strategies[0]];
                        Strategy type = strategies[0];
                        Card c1 = Card.FindCardFromList(this.aiHand.myCards, this.discarded.card.GetCardType());

                        this.aiHand.myCards.Remove(c1);
                        Card c2 = Card.FindCardFromList(this.aiHand.myCards, this.discarded.card.GetCardType());

                        this.aiHand.myCards.Remove(c2);
                        cntPlayed[c1.GetCardType()] += 2;

                        List<Card> newTrick = new List<Card>();
                        newTrick.Add(c1);
                        newTrick.Add(c2);
                        newTrick.Add(this.discarded.card);

                        this.aiHand.pongs.Add(newTrick);
                        this.aiHand.tricks.Add(newTrick);

                        Evaluate();
                        if (strategies.Count == 0)
                            goodForPong = false;
                        else
                        {
                            // Example: a fan 13 lead at 0.70 becoming a fan 3 lead at 0.75 is
                            // rejected, since the fan drop of 10 exceeds 4 and the gain of 0.05 is
                            // under 0.1.
                            goodForPong = this.ability[(int)strategies[0]] > oldAb;
                            if (type != strategies[0])
                            {
                                float abDiff = this.ability[(int)strategies[0]] - oldAb;
                                int scoreDiff = SCORE13_FAN_SCORE[(int)type] - SCORE13_FAN_SCORE[(int)strategies[0]];
                                if (scoreDiff > 4 && abDiff < 0.1f)
                                    goodForPong = false;
                            }
                            // An unchanged lead ability above 0.88 still approves.
                            if (!goodForPong && this.ability[(int)strategies[0]] == oldAb
                                && oldAb > 0.88f)
                            {
                                goodForPong = true;
                            }
                        }
                        // Puts the hand, melds and counts back; Evaluate's fields are not
                        // recomputed after this restore.
                        this.aiHand.myCards.Add(c1);
                        this.aiHand.myCards.Add(c2);
                        this.aiHand.myCards.Sort(new CardOrder());

                        this.aiHand.pongs.Remove(newTrick);
                        this.aiHand.tricks.Remove(newTrick);
                        cntPlayed[c1.GetCardType()] -= 2;

                        if (!goodForPong)
                        {
                            print("CheckForPong return 8");
                            return false;
                        }
                    }
                }
            }
        }

        print("CheckForPong 2");

        // Pong tiles are the first two hand copies of the discard's type, dropping any third.
        List<Card> result = Card.FindAllCardsWithTypeFromList(this.aiHand.myCards, this.discarded.card.GetCardType());
        while (result.Count > 2)
        {
            result.Remove(result[result.Count - 1]);
        }
        // Above 9 fan the pong is approved without the suit test.
        if (minWinScore > 9)
        {
            this.actionCards = result;
            return true;
        }

        // Otherwise approve only if removing the pair improves the discard's group, by
        // TestOptimization; result2 is that group without the pair.
        List<Card> result1 = Card.FindGroupWithTypeFromList(this.aiHand.myCards, this.discarded.card.GetGroup());
        List<Card> result2 = new List<Card>(result1);

        foreach (Card card in result)
        {
            result2.Remove(card);
        }

        if (TestOptimization(result1, result2))
        {
            this.actionCards = result;
            return true;
        }
        else
        {
            print("CheckForPong 3");
            return false;
        }
    }

    /// <summary>
    /// True when v2 leaves strictly fewer leftover tiles than v1, or failing that a strictly lower
    /// weighted score. Example: 3,3,5 leaves three leftovers and 5 alone leaves one, so removing
    /// the pair of 3s passes.
    /// </summary>
    private bool TestOptimization(List<Card> v1, List<Card> v2)
    {
        int result1 = OptimizeSuit(v1, false);
        int result2 = OptimizeSuit(v2, false);
        if (result2 < result1)
            return true;

        result1 = OptimizeSuit(v1, true);
        result2 = OptimizeSuit(v2, true);
        return result2 < result1;
    }

    /// <summary>
    /// Scores one group's tiles by what remains after removing runs and triplets: the leftover
    /// count, or with weighting 100 per leftover minus Eval's closeness bonus. Tiles of a non-suit
    /// group count only when fewer than three. All tiles must share cards[0]'s group.
    /// </summary>
    private int OptimizeSuit(List<Card> v, bool weighting)
    {
        if (v.Count == 0)
            return 0;
        int result = 0;
        List<Card> cards = new List<Card>(v);
        Card templateCard = cards[0];
        if (templateCard.GetGroup() < 3)
        {
            tmpGroup1 = null;

            for (int i = 0; i < 9; i++)
            {
                this.valueCnt[i] = 0;
            }
            foreach (Card card in v)
            {
                this.valueCnt[card.GetSequenceNumber() - 1]++;
            }

            RemoveAllTricks1(cards);

            if (tmpGroup1 != null)
            {
                cards = new List<Card>(tmpGroup1);
                cards.Sort(new CardOrder());
                result = cards.Count;
                tmpGroup1 = null;
            }
        }
        else
        {
            if (cards.Count < 3)
                result = cards.Count;
        }

        if (!weighting)
            return result;
        // Example: leftovers 4,5 give 200 − 120 = 80 while leftovers 1,9 give 200, so connected
        // leftovers score better.
        result *= 100;
        if (templateCard.GetGroup() <= 2)
        {
            result -= Eval(cards);
        }
        return result;
    }

    /// <summary>
    /// Sums Association over each neighbour pair of a sorted list, each pair counted from both
    /// sides. Example: 4,5 gives 60 + 60 = 120.
    /// </summary>
    private int Eval(List<Card> v)
    {
        int result = 0;
        for (int i = 0; i < v.Count; i++)
        {
            if (i != 0)
                result += Association(v[i - 1], v[i]);

            if (i != v.Count - 1)
                result += Association(v[i], v[i + 1]);
        }
        return result;
    }

    /// <summary>
    /// Closeness of c2 above c1: same rank or next rank 60, next rank touching a 1 or 9 only 20, a
    /// gap of one 10, else 0. c2 must be the higher tile, which the sorted lists give.
    /// </summary>
    private int Association(Card c1, Card c2)
    {
        if (c2.GetSequenceNumber() == c1.GetSequenceNumber() + 2)
        {
            return 10;
        }
        else if (c2.GetSequenceNumber() == c1.GetSequenceNumber() + 1)
        {
            if (c1.GetSequenceNumber() == 1 || c2.GetSequenceNumber() == 9)
            {
                return 20;
            }
            return 60;
        }
        else if (c2.GetSequenceNumber() == c1.GetSequenceNumber())
        {
            return 60;
        }

        return 0;
    }

    /// <summary>
    /// Finds the fewest leftovers: greedy runs alone, then each triplet removed before the runs,
    /// then pairs of triplets; every triplet that lowered the count is removed together before a
    /// final run pass, and the result goes to tmpGroup1. Example: 5,5,5,6,7,7,7 keeps four tiles
    /// after greedy runs but only the 6 after both triplets go.
    /// </summary>
    private void RemoveAllTricks1(List<Card> v)
    {
        if (v.Count == 0) return;

        int[] cnt = new int[9];
        bool[] removePong = new bool[9];

        bool changed = false;

        Card templateCard = v[0];
        int shift = templateCard.GetGroup() * 9;

        for (int i = 0; i < 9; i++)
        {
            cnt[i] = this.valueCnt[i];
            removePong[i] = false;
        }

        List<Card> cards = new List<Card>(v);

        // Baseline: runs only, starting from valueCnt.
        RemoveAllTricks2(cards, cnt);

        this.tmpGroup1 = new List<Card>(cards);

        for (int i = 0, k = shift; i < 9; i++, k++)
        {
            if (this.valueCnt[i] >= 3)
            {
                for (int j = 0; j < 9; j++)
                {
                    cnt[j] = this.valueCnt[j];
                }
                cnt[i] -= 3;

                cards = new List<Card>(v);

                for (int b = 0; b < 3; b++)
                {
                    Card c = Card.FindCardFromList(cards, k);
                    cards.Remove(c);
                }

                RemoveAllTricks2(cards, cnt);
                if (cards.Count < tmpGroup1.Count)
                {
                    removePong[i] = true;
                    changed = true;
                }
            }
        }

        for (int i = 0, k = shift; i < 9; i++, k++)
        {
            if (this.valueCnt[i] >= 3)
            {
                for (int j = i + 1, k1 = k + 1; j < 9; j++, k1++)
                {
                    if (this.valueCnt[j] >= 3)
                    {
                        for (int m = 0; m < 9; m++)
                        {
                            cnt[m] = this.valueCnt[m];
                        }
                        cnt[i] -= 3;
                        cnt[j] -= 3;

                        cards = new List<Card>(v);
                        for (int b = 0; b < 3; b++)
                        {
                            Card c = Card.FindCardFromList(cards, k);
                            cards.Remove(c);
                            Card c1 = Card.FindCardFromList(cards, shift + j);
                            cards.Remove(c1);
                        }

                        RemoveAllTricks2(cards, cnt);
                        if (cards.Count < tmpGroup1.Count)
                        {
                            removePong[i] = true;
                            removePong[j] = true;
                            changed = true;
                        }
                        i = j;
                        break;
                    }
                }
            }
        }

        if (changed)
        {
            cards = new List<Card>(v);

            for (int i = 0, k = shift; i < 9; i++, k++)
            {
                cnt[i] = this.valueCnt[i];
                if (removePong[i])
                {
                    for (int j = 0; j < 3; j++)
                    {
                        Card c = Card.FindCardFromList(cards, k);
                        cards.Remove(c);
                    }
                    cnt[i] -= 3;
                }
            }
            RemoveAllTricks2(cards, cnt);
            this.tmpGroup1 = new List<Card>(cards);
        }
    }

    /// <summary>
    /// Greedily removes runs from the lowest rank up, staying on a rank while it still starts a
    /// run; cnt must match v's ranks, and both shrink together.
    /// </summary>
    private void RemoveAllTricks2(List<Card> v, int[] cnt)
    {
        if (v.Count == 0)
            return;
        int i = 0;

        Card templateCard = v[0];
        int shift = templateCard.GetGroup() * 9;

        while (i < 7)
        {
            if (cnt[i] > 0 && cnt[i + 1] > 0 && cnt[i + 2] > 0)
            {
                Card c = Card.FindCardFromList(v, shift + i);
                v.Remove(c);
                Card c1 = Card.FindCardFromList(v, shift + i + 1);
                v.Remove(c1);
                Card c2 = Card.FindCardFromList(v, shift + i + 2);
                v.Remove(c2);

                cnt[i]--;
                cnt[i + 1]--;
                cnt[i + 2]--;
            }
            else
            {
                i++;
            }
        }
    }

    /// <summary>
    /// Decides whether to chow the discard from prevPlayer. Words and minimum fan above 9 never
    /// chow; only some lead patterns, or skill 5, reach the trial of each possible chow, and the
    /// first approved chow's two hand tiles go into actionCards.
    /// </summary>
    private bool CheckForChow()
    {
        Card newAdd = this.discarded.card;
        if (newAdd.IsWord())
            return false;
        if (minWinScore > 9)
            return false;

        // Row 0 uses the two tiles below the discard, row 1 one on each side, row 2 the two above.
        var eats = new Card[3, 3];
        GetEatCards(eats, newAdd);

        if (eats[0, 0] == null && eats[1, 0] == null && eats[2, 0] == null)
        {
            return false;
        }

        bool evalEat = false;
        // All pongs, all terminals, thirteen orphans and one-colour-with-pongs leads reject above
        // their tend; one colour and clear one colour need the discard in their group; honors and
        // dragons allow the trial.
        if ((minWinScore >= 3) || aiPlayer.skill_makeBigDeals >= 3)
        {
            Evaluate();
            if (strategies.Count > 0)
            {
                switch (strategies[0])
                {
                    case Strategy.MAKE_ALL_PONGS:
                        if (this.ability[(int)Strategy.MAKE_ALL_PONGS] > aiPlayer.tend_AllPongs)
                        {
                            return false;
                        }
                        break;
                    case Strategy.MAKE_ONE_COLOR:
                        if (this.ability[(int)Strategy.MAKE_ONE_COLOR] > aiPlayer.tend_OneColor)
                        {
                            if (newAdd.GetGroup() == ability_OneColor_color)
                            {
                                evalEat = true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        break;
                    case Strategy.MAKE_ALL_19:
                        if (this.ability[(int)Strategy.MAKE_ALL_19] > aiPlayer.tend_All19)
                        {
                            return false;
                        }
                        break;
                    case Strategy.MAKE_HONORS:
                        if (this.ability[(int)Strategy.MAKE_HONORS] > aiPlayer.tend_Honors)
                        {
                            evalEat = true;
                        }
                        break;
                    case Strategy.MAKE_DRAGONS:
                        if (this.ability[(int)Strategy.MAKE_DRAGONS] > aiPlayer.tend_Dragons)
                        {
                            evalEat = true;
                        }
                        break;
                    case Strategy.MAKE_13_ONES:
                        if (this.ability[(int)Strategy.MAKE_13_ONES] > aiPlayer.tend_13Ones)
                        {
                            return false;
                        }
                        break;
                    case Strategy.MAKE_CLEAR_ONE_COLOR:
                        if (this.ability[(int)Strategy.MAKE_CLEAR_ONE_COLOR] > aiPlayer.tend_ClearOneColor)
                        {
                            if (newAdd.GetGroup() == ability_OneColor_color)
                            {
                                evalEat = true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        break;
                    case Strategy.MAKE_ONE_COLOR_AND_PONG:
                        if (this.ability[(int)Strategy.MAKE_ONE_COLOR_AND_PONG] > aiPlayer.tend_OneColor)
                        {
                            return false;
                        }
                        break;
                }
            }
        }
        if (mySeat == 3)
            print("North,evalEat=" + evalEat);

        if (aiPlayer.skill_makeBigDeals == 5)
            evalEat = true;

        if (!evalEat || strategies.Count == 0)
        {
            return false;
        }
        // At this point evalEat is true, which means the pattern check found a strategy or skill
        // is 5, and there is a lead strategy, strategies[0].
        bool readyWait = Card.IsWaitingHand(this.aiHand.myCards);

        bool forceEat = false;

        int currentScore = MJ13_EvalWinningScore(this.aiHand.myCards);
        float oldAb = this.ability[(int)strategies[0]];

        // forceEat: a lead under 8 fan above 0.92 in a waiting hand chows whenever the discard
        // completes a win.
        if (SCORE13_FAN_SCORE[(int)strategies[0]] < 8
            &&
            oldAb > 0.92f && readyWait)
        {
            this.aiHand.myCards.Add(newAdd);
            this.aiHand.myCards.Sort(new CardOrder());

            if (Card.IsWinHand(this.aiHand.myCards))
                forceEat = true;

            this.aiHand.myCards.Remove(newAdd);
        }

        if (mySeat == 3)
            print("North,evalEat 1");
        Strategy st = strategies[0];

        bool goodForEat = false;

        for (int i = 0; i < 3; i++)
        {
            if (eats[i, 0] != null)
            {
                if (mySeat == 3)
                    print("North,evalEat 2");

                // The trial meld holds the two hand tiles only.
                List<Card> newTrick = new List<Card>();
                newTrick.Add(eats[i, 1]);
                newTrick.Add(eats[i, 2]);

                this.aiHand.myCards.Remove(eats[i, 1]);
                this.aiHand.myCards.Remove(eats[i, 2]);

                // A waiting hand that would no longer be a ready wait after giving up the two
                // tiles skips this option and restores them.
                bool readyWait2 = Card.IsReadyWait(this.aiHand.myCards);
                if (readyWait && (!readyWait2))
                {
                    this.aiHand.myCards.Add(eats[i, 1]);
                    this.aiHand.myCards.Add(eats[i, 2]);
                    this.aiHand.myCards.Sort(new CardOrder());
                    goodForEat = false;
                    continue;
                }

                this.aiHand.chows.Add(newTrick);
                this.aiHand.tricks.Add(newTrick);

                if (mySeat == 3)
                    print("North,evalEat 3, forceeat=" + forceEat);
                if (readyWait)
                {
                    if (forceEat)
                    {
                        print("番數不夠,轉牌或吃牌(也許有全求番)\n");
                        goodForEat = true;

                        this.aiHand.myCards.Add(eats[i, 1]);
                        this.aiHand.myCards.Add(eats[i, 2]);
                        this.aiHand.myCards.Sort(new CardOrder());

                        this.aiHand.chows.Remove(newTrick);
                        this.aiHand.tricks.Remove(newTrick);
                    }
                    else
                    {
                        // Trial discard and outs as in CheckForPong. Approve when outs rise and
                        // either the lead stays with ability down less than 0.1, or the new lead
                        // is worth over 2 fan more with ability down less than 0.15.
                        Card cardToPlay = AgentPlay();
                        this.aiHand.myCards.Remove(cardToPlay);

                        cntPlayed[eats[i, 1].GetCardType()]++;
                        cntPlayed[eats[i, 2].GetCardType()]++;
                        cntPlayed[cardToPlay.GetCardType()]++;

                        cntHands = Card.GetCardTypes(this.aiHand.myCards);

                        int newScore = MJ13_EvalWinningScore(this.aiHand.myCards);

                        oldAb = this.ability[(int)st];

                        Evaluate();
                        int newType = (int)strategies[0];
                        float newAb = this.ability[newType];

                        this.aiHand.myCards.Add(eats[i, 1]);
                        this.aiHand.myCards.Add(eats[i, 2]);
                        this.aiHand.myCards.Add(cardToPlay);
                        this.aiHand.myCards.Sort(new CardOrder());

                        cntPlayed[eats[i, 1].GetCardType()]--;
                        cntPlayed[eats[i, 2].GetCardType()]--;
                        cntPlayed[cardToPlay.GetCardType()]--;

                        this.aiHand.chows.Remove(newTrick);
                        this.aiHand.tricks.Remove(newTrick);

                        if (newScore > currentScore)
                        {
                            if ((newType == (int)st && newAb > oldAb - 0.1f) ||
                                    (SCORE13_FAN_SCORE[newType] > SCORE13_FAN_SCORE[(int)st] + 2 && newAb > oldAb - 0.15))
                            {
                                goodForEat = true;
                            }
                            else
                            {
                                goodForEat = false;
                            }
                            if (mySeat == 3)
                                print("North,evalEat 3.1, goodForEat=" + goodForEat);
                        }
                        else
                        {
                            goodForEat = false;

                            if (mySeat == 3)
                                print("North,evalEat 3.2, goodForEat=" + goodForEat);
                        }
                    }
                }
                else
                {
                    if (mySeat == 3)
                        print("North,evalEat 4");

                    // Not waiting: count the two tiles as seen, rerun Evaluate with them out of
                    // the hand, and compare the lead ability.
                    cntPlayed[eats[i, 1].GetCardType()]++;
                    cntPlayed[eats[i, 2].GetCardType()]++;

                    Evaluate();

                    this.aiHand.chows.Remove(newTrick);
                    this.aiHand.tricks.Remove(newTrick);

                    cntPlayed[eats[i, 1].GetCardType()]--;
                    cntPlayed[eats[i, 2].GetCardType()]--;

                    if (strategies.Count == 0)
                    {
                        goodForEat = false;
                        if (mySeat == 3)
                            print("North,evalEat 4.1, goodForEat=" + goodForEat);
                    }
                    else
                    {
                        goodForEat = this.ability[(int)strategies[0]] > oldAb;
                        if (mySeat == 3)
                        {
                            print("North,evalEat 4.1.1, goodForEat=" + goodForEat);
                            print("ability[(int) strategies[0]]=" + this.ability[(int)strategies[0]]);
                            print("oldAb=" + oldAb);
                        }
                        if (goodForEat)
                        {

                            // A gain is refused when the new lead is worth more than 4 fan less
                            // and gained under 0.2.
                            if (st != strategies[0])
                            {
                                float abDiff = this.ability[(int)strategies[0]] - oldAb;
                                int scoreDiff = SCORE13_FAN_SCORE[(int)st] - SCORE13_FAN_SCORE[(int)strategies[0]];
                                if (scoreDiff > 4 && abDiff < 0.2)
                                {
                                    goodForEat = false;
                                    if (mySeat == 3)
                                        print("North,evalEat 4.2, goodForEat=" + goodForEat);

                                }
                            }
                        }
                        else
                            if (this.ability[(int)strategies[0]] == oldAb
                                && readyWait2 && st == strategies[0])
                        {
                            // An unchanged ability approves only for the same lead with a
                            // ready-wait hand.
                            goodForEat = true;
                        }
                    }

                    this.aiHand.myCards.Add(eats[i, 1]);
                    this.aiHand.myCards.Add(eats[i, 2]);
                    this.aiHand.myCards.Sort(new CardOrder());
                }
                if (mySeat == 3)
                    print("North,evalEat 5,goodForEat=" + goodForEat);
                if (goodForEat)
                {
                    this.actionCards = new List<Card>(new Card[] { eats[i, 1], eats[i, 2] });
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Fills the rows of eats for each chow the discard can join. Tiles are looked up only among
    /// hand tiles of the discard's group, so a 1 or 9 can't pair with another suit's tiles.
    /// Example: a 5 with 3, 4 and 6 in hand fills rows 0 (3,4) and 1 (4,6).
    /// </summary>
    private bool GetEatCards(Card[,] eats, Card c)
    {
        bool result = false;
        eatCard = c;
        if (c.IsWord())
            return false;

        int shift = c.GetGroup() * 9;

        List<Card> cardsGroup = Card.GetSameGroupCards(aiHand.myCards, c);
        int seq = c.GetSequenceNumber();

        Card c1 = null, c2 = null, c3 = null, c4 = null;

        c1 = Card.FindCardFromList(cardsGroup, shift + seq - 3);
        c2 = Card.FindCardFromList(cardsGroup, shift + seq - 2);
        c3 = Card.FindCardFromList(cardsGroup, shift + seq);
        c4 = Card.FindCardFromList(cardsGroup, shift + seq + 1);

        if (c1 != null && c2 != null)
        {
            eats[0, 0] = c;
            eats[0, 1] = c1;
            eats[0, 2] = c2;
            result = true;
        }
        if (c2 != null && c3 != null)
        {
            eats[1, 0] = c;
            eats[1, 1] = c2;
            eats[1, 2] = c3;
            result = true;
        }
        if (c3 != null && c4 != null)
        {
            eats[2, 0] = c;
            eats[2, 1] = c3;
            eats[2, 2] = c4;
            result = true;
        }
        return result;
    }

    private Card MinCard(Card c1, Card c2, Card c3)
    {
        Card resultCard = c1;
        if (c2.index < resultCard.index) resultCard = c2;
        if (c3 != null && c3.index < resultCard.index) resultCard = c3;
        return resultCard;
    }

    /// <summary>
    /// True when no pattern keeps this tile; the tile must have been in hand at the last Evaluate.
    /// </summary>
    bool IsUseless(Card card)
    {
        for (int i = 0; i < (int)Strategy.NUM_BIG_DEAL_TYPES; i++)
        {
            if (this.abilities[card][i]) return false;
        }
        return true;
    }

    /// <summary>
    /// Picks a discard from v by the same suit optimization as AgentPlay, without pattern
    /// protection. If exactly one type appears twice or more, two copies are set aside first as the
    /// pair. Returns null when v holds no suited tile.
    /// </summary>
    private Card FindWorst(List<Card> v)
    {
        Card resultCard = null;

        List<Card>[] cardGroups = new List<Card>[10];
        for (int i = 0; i < 10; i++)
        {
            cardGroups[i] = new List<Card>();
        }
        foreach (Card card in v)
        {
            cardGroups[card.GetGroup()].Add(card);
        }

        int pongCardType = 0;
        int pongCardsCount = 0;

        int[] cntHands1 = Card.GetCardTypes(v);

        for (int i = 0; i < 34; i++)
        {
            if (cntHands1[i] >= 2)
            {
                pongCardsCount++;
                pongCardType = i;
            }
        }

        int[] vOriginal1 = new int[3];
        Card[] candidates1 = new Card[3];
        int[] vOptimized1 = new int[3];

        for (int i = 0; i < 3; i++)
        {
            vOptimized1[i] = -10000;
            Card lastCard = null;

            // pongCardType / 9 is the suit index; a word type gives 3, so no suit is changed for a
            // word pair.
            if (pongCardsCount == 1 && i == pongCardType / 9)
            {
                Card removeCard = Card.FindCardFromList(cardGroups[i], pongCardType);
                if (removeCard != null) cardGroups[i].Remove(removeCard);
                removeCard = Card.FindCardFromList(cardGroups[i], pongCardType);
                if (removeCard != null) cardGroups[i].Remove(removeCard);
            }
            vOriginal1[i] = OptimizeSuit(cardGroups[i], true);

            for (int j = 0; j < cardGroups[i].Count; j++)
            {
                Card testCard = cardGroups[i][j];
                // Skips repeats of the tile just tried, as v comes from the sorted hand.
                if (lastCard != null && testCard.SameAs(lastCard))
                    continue;
                lastCard = testCard;
                List<Card> checkWith = new List<Card>(cardGroups[i]);
                checkWith.Remove(testCard);

                int v1 = vOriginal1[i] - OptimizeSuit(checkWith, true);
                if (checkWith.Count == 0)
                    v1 += 100;
                if (v1 > vOptimized1[i])
                {
                    vOptimized1[i] = v1;
                    candidates1[i] = testCard;
                }
            }
        }

        int maxV = -10000;
        int maxGroup = -1;

        for (int i = 0; i < 3; i++)
        {
            if (vOptimized1[i] > maxV)
            {
                maxV = vOptimized1[i];
                maxGroup = i;
            }
        }

        if (maxGroup != -1)
        {
            resultCard = candidates1[maxGroup];
        }

        return resultCard;
    }

    /// <summary>
    /// Share of the wall still left: non-flower tiles in deck over 83, or 1 with no deck. Example:
    /// 41 left gives about 0.49, and it falls toward 0 as play goes on.
    /// </summary>
    private float GetGameElapsed()
    {
        if (this.deck == null) return 1;
        float res = this.deck.Count;
        foreach (Card card in this.deck)
        {
            if (card.IsFlower()) res--;
        }

        return res / (83.0f);
    }

    /// <summary>
    /// Picks four concealed copies to declare as a kong, or returns null.
    /// </summary>
    List<Card> CheckForHideKong()
    {
        if ((minWinScore >= 3) || aiPlayer.skill_makeBigDeals >= 3)
        {
            var readyWait = Card.IsReadyWait(this.aiHand.myCards);
            if (strategies.Count == 0) return null;
            // A word tile held four times is konged when the lead is weak or the lead keeps that
            // tile.
            for (int t = 27; t < 34; t++)
            {
                if (cntHands[t] == 4)
                {
                    bool useIt = false;
                    if (ability[(int)strategies[0]] < aiPlayer.tend_OneOnHand)
                    {
                        useIt = true;
                    }
                    else
                    {
                        Card card = Card.FindCardFromList(this.aiHand.myCards, t);
                        if (abilities[card][(int)strategies[0]])
                            useIt = true;
                    }

                    if (useIt)
                    {
                        actionCards = new List<Card>();
                        foreach (Card card in this.aiHand.myCards)
                        {
                            if (card.GetCardType() == t)
                                actionCards.Add(card);
                        }

                        return actionCards;
                    }
                }

            }
            // Near a win, strip up to four passes of runs from the suit counts and kong any type
            // still at four, so copies needed in a run stay. Example: 3,4,5,5,5,5 leaves three 5s
            // after one run and is not konged.
            if (ability[(int)strategies[0]] > 0.92 && readyWait)
            {
                for (int i = 0; i < 4; i++)
                {
                    for (int type = 0; type < 3; type++)
                    {
                        for (int b = 0; b < 7; b++)
                        {
                            if (cntHands[type * 9 + b] >= 1 &&
                                    cntHands[type * 9 + b + 1] > 0 &&
                                    cntHands[type * 9 + b + 2] > 0)
                            {
                                cntHands[type * 9 + b] -= 1;
                                cntHands[type * 9 + b + 1] -= 1;
                                cntHands[type * 9 + b + 2] -= 1;
                            }
                        }
                    }
                }

                for (int t = 0; t < 34; t++)
                {
                    if (cntHands[t] == 4)
                    {
                        actionCards = new List<Card>();
                        foreach (Card card in this.aiHand.myCards)
                        {
                            if (card.GetCardType() == t)
                                actionCards.Add(card);
                        }
                        cntHands = Card.GetCardTypes(this.aiHand.myCards);

                        return actionCards;
                    }
                }
            }

            // cntHands is rebuilt since the run stripping changed it.
            cntHands = Card.GetCardTypes(this.aiHand.myCards);
            return null;
        }
        else
        {
            // Without planning, only a minimum fan above 9 on seat 3 declares concealed kongs, of
            // any type.
            if (minWinScore > 9 && mySeat == 3)
            {
                cntHands = Card.GetCardTypes(this.aiHand.myCards);
                for (int t = 0; t < 34; t++)
                {
                    if (cntHands[t] == 4)
                    {
                        actionCards = new List<Card>();
                        foreach (Card card in this.aiHand.myCards)
                        {
                            if (card.GetCardType() == t)
                                actionCards.Add(card);
                        }
                        cntHands = Card.GetCardTypes(this.aiHand.myCards);

                        return actionCards;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Claims a kong on a discard only when three copies are already in hand and the lead pattern
    /// is all pongs, one colour with pongs, or, for an honor tile not from the previous player, one
    /// colour. Reads strategies[0], so it relies on the Evaluate done inside CheckForPong, and claims
    /// none when that found no strategy.
    /// </summary>
    private bool CheckForKong()
    {
        if (minWinScore >= 3 && strategies.Count > 0)
        {
            if (
                (discarded.card.IsWord() &&
                        discarded.player != prevPlayer &&
                        strategies[0] == Strategy.MAKE_ONE_COLOR)
                || strategies[0] == Strategy.MAKE_ONE_COLOR_AND_PONG
                || strategies[0] == Strategy.MAKE_ALL_PONGS
            )
            {
                int type = discarded.card.GetCardType();
                cntHands = Card.GetCardTypes(this.aiHand.myCards);
                // Exactly three in hand plus the discard make the kong.
                if (cntHands[type] == 3)
                {
                    actionCards = new List<Card>();
                    foreach (Card card in this.aiHand.myCards)
                    {
                        if (card.GetCardType() == type)
                            actionCards.Add(card);
                    }

                    return true;
                }
            }
        }
        return false;
    }
}
