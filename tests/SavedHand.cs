using System;
using System.Collections.Generic;
using System.Linq;

// A hand left part-way, saved as leaving the table saves it (HKMahjong.SaveGame, HKMahjongGame.Save):
// the deck in dealing order and the commands played so far, written with the game's own encoders into
// a fresh prefs file, for the player to resume with "start game". Tiles are named by suit and number
// (a1..a9, b1..b9, c1..c9), wind (E S W N) or dragon (Rd Gd Wd); each name takes an unused tile of
// that type. Flowers are off, so the deck holds 136 tiles.
class SavedHand
{
    const string SAVE = "save_";
    const int DEALT = 4 * HKMahjongGame.cardsPerHand + 1;

    readonly int dealer;
    readonly List<Card> deck = new List<Card>();
    readonly List<Card>[] hands = new List<Card>[4];
    readonly List<CommandEntity> commands = new List<CommandEntity>();
    readonly int[] taken = new int[34];
    int drawn;

    // The hands of players[0..3] as Deal() gives them out (the dealer, a 1-based seat, holds 14), the
    // first tiles of the wall in drawing order, and tiles kept to the wall's end; the rest lies between.
    public SavedHand(int dealer, string[] hands, string wall, string last = "")
    {
        this.dealer = dealer;
        for (int i = 0; i < 4; i++)
        {
            this.hands[i] = Tiles(hands[i]);
            deck.AddRange(this.hands[i].Take(HKMahjongGame.cardsPerHand));
        }
        deck.AddRange(this.hands[dealer - 1].Skip(HKMahjongGame.cardsPerHand));
        if (deck.Count != DEALT)
            throw new ArgumentException("13 tiles a hand and 14 for the dealer");
        deck.AddRange(Tiles(wall));
        List<Card> end = Tiles(last);
        for (int type = 0; type < taken.Length; type++)
            while (taken[type] < 4)
                deck.Add(Take(type));
        deck.AddRange(end);
    }

    List<Card> Tiles(string names)
    {
        return names.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(name => Take(Type(name))).ToList();
    }

    static int Type(string name)
    {
        int wind = Array.IndexOf(new[] { "E", "S", "W", "N", "Rd", "Gd", "Wd" }, name);
        if (wind >= 0)
            return 27 + wind;
        return (name[0] - 'a') * 9 + (name[1] - '1');
    }

    Card Take(int type)
    {
        if (taken[type] == 4)
            throw new ArgumentException("a fifth tile of type " + type);
        return new Card(type * 4 + 1 + taken[type]++);
    }

    // players[player] draws the next tile of the wall.
    public SavedHand Pick(int player)
    {
        Card card = deck[DEALT + drawn++];
        hands[player].Add(card);
        return Log(player, MJAction.MJ_PICK, card);
    }

    // players[player] discards a tile of the type named.
    public SavedHand Play(int player, string name)
    {
        Card card = hands[player].First(c => c.GetCardType() == Type(name));
        hands[player].Remove(card);
        return Log(player, MJAction.MJ_PLAY, card);
    }

    SavedHand Log(int player, MJAction action, Card card)
    {
        commands.Add(new CommandEntity { issuerSeat = player, command = new MJCommand(action, new List<Card> { card }) });
        return this;
    }

    // Writes the hand into a fresh prefs file (English, a scoring game without flowers, the minimum
    // fans given, the AI ids 1,2,3 in players[1..3], the AI scores given by id), starts the game on it
    // as the player does and resumes the hand from the menu.
    public void Resume(int minimumWinScore, params (int aiId, int score)[] aiScores)
    {
        string prefs = Driver.NewPrefs();
        Driver.Start(prefs);
        Root.WriteInt("language", LANGUAGE_LIST.LANG_ENGLISH);
        Root.WriteInt("gameMode", 0);
        Root.WriteInt("minimumWinScore", minimumWinScore);
        Root.WriteInt("useFlower", 0);
        foreach ((int aiId, int score) in aiScores)
            new Record { score = score }.ArchiveRecord("ai_" + aiId);

        string tag = SAVE + "game_";
        Root.WriteInt(tag + "door", dealer);
        Card.SaveList(deck, tag + "deck");
        Root.WriteInt(tag + "numCommands", commands.Count);
        for (int i = 0; i < commands.Count; i++)
            commands[i].Encode(tag + i + "_");
        Root.WriteInt(tag + "reportOn", 0);
        Root.WriteInt(SAVE + "mode", (int)GameMode.GAME_MODE_SCORING);
        Root.WriteInt(SAVE + "wind", 0);
        Root.WriteInt(SAVE + "match", 0);
        Root.WriteInt(SAVE + "dealer", dealer);
        Root.WriteString(SAVE + "ai", "1,2,3");

        Driver.Start(prefs);
        Driver.Until(() => Driver.Drawn("menu_start_en"), 300);
        Driver.Run("click menu_start_en", "frames 2");
    }
}
