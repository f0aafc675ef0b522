/*
 * Draws the local player's seat with Unity immediate-mode drawing through the shared Root and
 * CardView helpers: photo and name, laid tricks, standing hand, flowers, discard pool, dealer
 * badge, and a short animated call image. The constructor decides once whether a banner is
 * reserved, sets the static adSize and lowers cardPosY to match. DrawSite or DrawDealing is called
 * each frame. ShowCalling starts a countdown that Update decrements and DrawCalling reads to size
 * its image. DrawGameover reorders the hand once so the winning card is drawn last.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GoogleMobileAds.Api;

/// <summary>
/// Draws the local player's seat; every layout Y is shifted up by adSize.y so a banner fits below,
/// and adSize is zero when play is ad-free.
/// </summary>
public class SouthSiteView
{
	const float CARD_POS_Y = 654;
	const int CALLING_TICK = 30;

	MonoBehaviour parentObject;
	public Card selected;
	public Card pressed;
	public Vector2 posPressed;
	public float moveAmount;
	Player player;
	MJHand hand;
	MJCommand calling;
	int callTick;
	bool isDealer;
	public Rect rectInfo;
	static Rect rectPhoto = new Rect(6, 670, 76, 79);
	bool gameover;
	float cardPosY = CARD_POS_Y;
	public static Vector2 adSize = new Vector2(0, 0);
	bool isAdFree = Root.ReadInt("AdFree") == 1;

	public SouthSiteView(MonoBehaviour parentObject, Player player, bool isDealer)
	{
		this.parentObject = parentObject;
		this.player = player;
		hand = player.currentHand;
		this.isDealer = isDealer;

		// The player is ad-free if either the stored flag or the premium status says so.
		if(isAdFree == false)
			isAdFree = player.isPremium;

		if(isAdFree == false)
		{
			// The banner height is scaled by screen density before it shifts the layout, and
			// because adSize is static the most recently built view sets it for every reader.
			adSize = new Vector2 (AdSize.Banner.Width, AdSize.Banner.Height) * Root.androidDensity;
			cardPosY -= adSize.y;
		}
		else
			adSize = new Vector2(0, 0);
	}

	public void ShowCalling(MJCommand action)
	{
		MonoBehaviour.print("SouthSiteView ShowCalling:" + action.actionCode);
		this.calling = action;
		callTick = CALLING_TICK;
	}

	public void Update()
	{
		if(callTick > 0)
		{
			// At one decrement per Update, the call image shows for 30 ticks and is then cleared.
			callTick--;
			if(callTick == 0)
			{
				calling = null;
			}
		}
	}

	public void DrawDealing(int count)
	{
		DrawPhoto();
		if(count > 0)
		{
			var cx = CardView.GetSouthViewSize().x - 1;
			var toDeal = Mathf.Min(count, hand.myCards.Count);
			var sx = (Root.REF_SCREEN_WIDTH - cx * toDeal) / 2;
			for(int i = 0; i < toDeal; i++) 
			{
				var p = new Vector2(sx,cardPosY);
				CardView.DrawAsSouthStand(hand.myCards[i], p);
				sx += cx;
			}
		}

		DrawDealer();
	}

	public void DrawGameover()
	{
		if(!gameover)
		{
			foreach(var c in hand.myCards)
			{
				if(c.win)
				{
					// The loop breaks right after the list is changed, because continuing a
					// foreach over a modified List throws; only the first winning card moves.
					hand.myCards.Remove(c);
					hand.myCards.Add (c);
					break;
				}
			}
		}
		gameover = true;
	}

	public void DrawSite()
	{
		DrawPhoto();
		var cx = CardView.GetSouthViewSize().x - 1;
		// The start is centred for 14 card widths, whatever the current hand size.
		var sx = (Root.REF_SCREEN_WIDTH - cx * 14) / 2;

		foreach(var trick in hand.tricks)
		{
			var middleX = sx + cx;

			for(int i = 0; i < 3; i++)
			{
				if(trick[i].hidden)
				{
					CardView.DrawAsSouthHide(new Vector2(sx,cardPosY));
				}
				else
				{
					CardView.DrawAsSouthLaid(trick[i],new Vector2(sx,cardPosY));
				}
				sx += cx;
			}
			
			if(trick.Count == 4)
			{
				// A fourth trick card is drawn 19 units higher, over the middle card.
				CardView.DrawAsSouthLaid(trick[3],new Vector2(middleX,cardPosY - 19));
			}
			
			var img = Root.LoadImage("by_" + trick.Last().player);
			var imgSize = Root.ConvertSizeAspect(img);
			// By this point sx is three cards past the trick's start, so sx - cx*2 is the middle
			// card, where the claimer's image is centred.
			Root.DrawImage(new Vector2(sx - cx*2 + (cx-imgSize.x)/2,cardPosY - (trick.Count==4?23:4)),img);

			sx += 2;
		}

		DrawDealer();
		
		if(hand.tricks.Count == 0)
		{
		}
		else
		{
			sx += 4;
		}
		
		int index = 0;
		foreach(Card c in hand.myCards) 
		{
			var p = new Vector2(sx,cardPosY);

			if(c == selected)
			{
				p.y -= 20;
			}
			else if(c == pressed)
			{
				p.y -= moveAmount;
			}

			// && binds tighter than ||, so a winning card always shifts; a picked card shifts only
			// when it is last; index++ runs on every card.
			if(index++ == hand.myCards.Count - 1 && c == hand.picked || c.win)
			{
				p.x += 8;
			}

			// The drawn rectangle is stored on the card.
			c.bounds = CardView.DrawAsSouthStand(c,p);

			if(c.win)
			{
				var img = Root.LoadImage("arr_red_" + c.player);
				var size = Root.ConvertSizeAspect(img);
				Root.DrawImage(new Vector2(p.x + (cx - size.x)/2,cardPosY - 4), img);
			}

			sx += cx;
		}

		// 꽃 카드
		float sx2 = 144;
		float sy2 = 650 - 45 - adSize.y;
		foreach(Card c in hand.myFlowers)
		{
			CardView.DrawAsSouthFlower(c, new Vector2(sx2,sy2));
			sx2 += 27;
		}

		if(hand.discardedPool.Count > 0)
		{
			const int CARD_PER_LINE = 8;
			var cs = Root.ConvertSizeAspect(new Vector2(39,52));
			float ccx = cs.x;
			float ccy = cs.y;
			sx = (Root.REF_SCREEN_WIDTH - ccx * CARD_PER_LINE) / 2;
			float sy = 506 - adSize.y;

			// With 17 discards numLines is 2, giving rows j=2,1,0 drawn top to bottom, so the
			// newest row sits highest. At exactly 16, the j=2 row is empty.
			var numLines = hand.discardedPool.Count / CARD_PER_LINE;
			sy -=  numLines * ccy;
			if(numLines > 1)
				sy += 10;

			for(int j = numLines; j >= 0;j--)
			{
				float sx3 = sx;
				for(int i = 0; i < CARD_PER_LINE;i++)
				{
					int discardIndex = j * CARD_PER_LINE + i;
					if(discardIndex < hand.discardedPool.Count)
						CardView.DrawAsSouthSeaCard(hand.discardedPool[discardIndex], new Vector2(sx3,sy));
					sx3 += ccx;
				}
				sy += ccy;
			}
		}
	}

	void DrawDealer()
	{
		if(!isDealer)
			return;

		var img = Root.LoadImage("dealer");
		Root.DrawImage(new Vector2(715, 617 - adSize.y),img);
	}

	public void DrawCalling()
	{
		if(calling != null)
		{
			string fileName = Root.imageFileDictionary[calling.actionCode];
			var img = Root.LoadImage(fileName);

			float ratio = 1;
			if(callTick > 20)
			{
				// This equals 1/(callTick-20): 1/10 at tick 30, growing to full size at tick 21.
				// The >20 guard keeps the divisor positive.
				ratio = 1.0f / (callTick - CALLING_TICK + 10);
			}

			int tile = fileName.Equals("star_1")? 3 : 2;
			var w = img.width / tile * ratio;
			var h = img.height * ratio;
			var sx = (Root.REF_SCREEN_WIDTH - w) / 2;
			var sy = Root.REF_SCREEN_HEIGHT - img.height/2-h/2 - 120;
			var position = new Rect(sx,sy,w,h);
			// The image is a horizontal strip of two tiles, or three for star_1, and the region
			// selects one tile by its index.
			var region = new Rect(1.0f/tile * Root.imageTileDictionary[calling.actionCode],0,1.0f/tile,1);
			Root.DrawImage(position,img,region,true);
		}
	}

	void DrawPhoto()
	{
		if(player.photo != null)
		{
			// rectInfo is only updated when a photo exists.
			this.rectInfo = Root.DrawImage(rectPhoto, player.photo);
		}
		
		Root.DrawLabel(new Rect(rectPhoto.x, rectPhoto.y + rectPhoto.height + 2, rectPhoto.width, 60), player.username);
	}
}
