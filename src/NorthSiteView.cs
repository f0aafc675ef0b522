/*
 * Draws the north player's seat on the table: the avatar and name, hidden card backs while
 * dealing, and, after the deal, laid tricks, the hand, flowers, the dealer marker and the discard
 * pool. The owner calls Update once per frame to age the call image started by ShowCalling, and
 * calls the Draw methods from its GUI pass, where DrawCalling scales that image by the remaining
 * tick count. DrawGameover has to run before DrawSite for the hand to be drawn face-up with the
 * winning card first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class NorthSiteView
{
	/// <summary>
	/// Number of Update calls a call image stays on screen after ShowCalling.
	/// </summary>
	private const int CALLING_TICK = 30;
	private const float cardPosX = 215f;
	private const float cardPosY = 4f;
	/// <summary>
	/// Fixed rectangle for the avatar; the name label is placed just below it.
	/// </summary>
	private static Rect rectPhoto = new Rect(115f, 5f, 76f, 79f);
	
	private MonoBehaviour parentObject;
	private PlayerEntity player;
	private MJCommand calling;
	private int callTick = 0;
	private bool gameover;
	/// <summary>
	/// Taken from player.currentHand once at construction, so a later reassignment of that property
	/// is not seen here.
	/// </summary>
	private MJHand myHand;
	private bool isDealer;
	/// <summary>
	/// Rectangle last returned when the avatar was drawn; it keeps its old value on frames where no
	/// avatar is drawn.
	/// </summary>
	public Rect rectInfo;

	public NorthSiteView(MonoBehaviour parentObject, PlayerEntity player, bool isDealer)
	{
		this.parentObject = parentObject;
		this.player = player;
		myHand = player.currentHand;
		this.isDealer = isDealer;
	}
	
	public void ShowCalling(MJCommand action)
	{
		MonoBehaviour.print("NorthSiteView ShowCalling:" + action.actionCode);
		calling = action;
		// Restarting the counter means a new call replaces one still showing and gets the full 30
		// ticks.
		callTick = CALLING_TICK;
	}
	
	public void Update()
	{
		if(callTick > 0)
		{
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
		if(count <= 0)
		{
			return;
		}
		
		float cardSize = CardView.GetNorthStandHideViewSize().x - 2;
		var numberOfCard = Mathf.Min(count, myHand.myCards.Count);
		// Centres the row of backs plus 10 px; e.g. 5 backs of width 30 span 150 and start at
		// (width - 150) / 2 + 10.
		float startX = (Root.REF_SCREEN_WIDTH - cardSize * numberOfCard) / 2 + 10;
		for(var i = 0; i < numberOfCard; i++)
		{
			Vector2 position = new Vector2(startX, cardPosY);
			CardView.DrawAsNorthStand(position);
			startX += cardSize;
		}
	}
	
	public void DrawGameover()
	{
		if(!gameover)
		{
			foreach(Card card in myHand.myCards)
			{
				if(card.win)
				{
					// Moves the first winning card to the end of the list; the break is needed
					// because a List enumerator throws if iteration continues after the list
					// changes.
					myHand.myCards.Remove(card);
					myHand.myCards.Add(card);
					break;
				}
			}
		}
		// Set after the reorder so the card is moved only once, however often this is called.
		gameover = true;
	}
	
	public void DrawSite()
	{
		DrawPhoto();
		
		float cardSize = CardView.GetNorthStandHideViewSize().x - 2;
		// Tricks are laid right to left from the right edge of a strip 14 cards wide, each card
		// one step further left.
		float startX = (Root.REF_SCREEN_WIDTH + cardSize*14)/2 + 10;
		var numberOfCard = myHand.myCards.Count;
		foreach(List<Card> trick in myHand.tricks)
		{
			//draw reveals
			for(var i=0; i<3; i++)
			{
				Vector2 position = new Vector2(startX, cardPosY);
				CardView.DrawAsNorthLaid(parentObject, trick[i], position);
				startX -= cardSize;
			}
			
			if(trick.Count==4)
			{
				// After the loop startX sits one card left of the third card, so startX + 2 *
				// cardSize is the middle card; a fourth card is drawn there 12 px higher.
				Vector2 position = new Vector2(startX+cardSize*2, -12);
				CardView.DrawAsNorthLaid(parentObject, trick[3], position);
			}
			//draw win card
			var lastCard = trick.Last();
			// Marker image named after the player field of the trick's last card, centred under
			// the middle card.
			var lastCardImage = Root.LoadImage("by_" + lastCard.player);
			Vector2 updatedSize2 = Root.ConvertSizeAspect(lastCardImage);
			Rect drawRect2 = new Rect(startX+cardSize*2+(cardSize-updatedSize2.x)/2, cardPosY+CardView.GetNorthLaidSize().y-updatedSize2.y+2, updatedSize2.x, updatedSize2.y);
			Root.DrawImage(drawRect2.position, lastCardImage);
			startX -= 2;
		}
		
		//draw my hand
		startX = (Root.REF_SCREEN_WIDTH - cardSize*14)/2 + 10 + 20;
		// A count of the form 3n+2, such as 14, starts at the left edge; other counts, such as 13,
		// start one card further right.
		if(numberOfCard%3!=2)
		{
			startX += cardSize;
		}
		
		for(var i=0; i<numberOfCard; i++)
		{
			Vector2 position = new Vector2(startX, cardPosY);
			if(!gameover)
			{
				//size normal card
				CardView.DrawAsNorthStand(position);
			}else{
				// Face-up cards are drawn from the end of the list, so the winning card that
				// DrawGameover moved last is drawn leftmost.
				var reverseIdx = numberOfCard - i - 1;
				if(myHand.myCards[reverseIdx].win)
				{
					// The winning card is drawn 8 px left of its slot with an arrow under it; the
					// += 8 below restores the position so later cards keep their slots.
					startX -= 8;
				}
				CardView.DrawAsNorthLaid(parentObject, myHand.myCards[reverseIdx], new Vector2(startX, cardPosY));
				//win arrow
				if(myHand.myCards[reverseIdx].win)
				{
					var tex = Root.LoadImage("arr_red_" + myHand.myCards[reverseIdx].player);
					Vector2 size = Root.ConvertSizeAspect(tex);
					float posY = cardPosY+CardView.GetNorthLaidSize().y-size.y+2;
					Root.DrawImage(new Vector2(startX+(CardView.GetNorthLaidSize().x-size.x)/2, posY), tex);
					startX += 8;
				}
			}
			startX += cardSize;
		}
		
		//draw flower
		var posX = 700-10f;
		// Flowers run leftward from x 690, one vertical flower width apart.
		foreach(Card flower in myHand.myFlowers)
		{
			Vector2 position = new Vector2(posX, 95);
			CardView.DrawAsNorthFlower(parentObject, flower, position);
			posX -= CardView.GetVerticalFlowerSize().x;
		}
		
		//draw dealer
		DrawDealer();
		
		//draw discardPool
		if(myHand.discardedPool.Count > 0)
		{
			var rowSize = 8;
			var sizeVec = Root.ConvertSizeAspect(new Vector2(39, 52));
			var width = sizeVec.x;
			var height = sizeVec.y;
			startX = (Root.REF_SCREEN_WIDTH - width * rowSize)/2;
			float startY = 153;
			// Rows of eight; count / 8 + 1 rows are walked, e.g. 10 discards give rows 0 and 1.
			for(int i=0; i<myHand.discardedPool.Count / rowSize+1; ++i)
			{
				var tempX2 = startX;
				for(int j=0; j<rowSize; j++)
				{
					// Each row fills right to left: slot j holds index i*8+7-j, so with 10
					// discards the second row shows only indexes 8 and 9 in its two rightmost
					// slots, and an exact multiple of eight leaves the last row empty.
					int discardIndex = i*rowSize + rowSize - j - 1;
					if(discardIndex < myHand.discardedPool.Count)//last row 
					{
						CardView.DrawAsNorthSeaCard(parentObject, myHand.discardedPool[discardIndex], new Vector2(tempX2, startY));
					}
					tempX2 += width;
				}
				startY += height;
			}
		}
	}
	
	private void DrawDealer()
	{
		if(!isDealer)
		{
			return;
		}
		Texture2D tex = Root.LoadImage("dealer"); 
		Root.DrawImage(new Vector2(210, 95), tex);
	}
	
	public void DrawCalling()
	{
		if(calling != null)
		{
			string fileName = Root.imageFileDictionary[calling.actionCode];
			Texture2D tex = Root.LoadImage(fileName);
			float times = 1;
			// For the first ten ticks the image grows: callTick 30 gives scale 1/10, 29 gives 1/9,
			// down to 21 giving 1; after that it stays full size.
			if(callTick > 20)
			{
				times = 1f / (callTick - CALLING_TICK + 10);
			}
			// The texture is a horizontal strip of frames, three for star_1 and two otherwise;
			// imageTileDictionary picks the frame, e.g. frame 1 of 2 maps to the u range 0.5 to 1.
			int tileCount = fileName.Equals("star_1") ? 3 : 2;
			float w = tex.width / tileCount * times;
			float h = tex.height * times;
			float x = (Root.REF_SCREEN_WIDTH - w) / 2;
			float y = 100 + (tex.height - h) / 2;
			Rect drawRect = new Rect(x, y, w, h);
			Rect texCoords = new Rect((1f / tileCount) * Root.imageTileDictionary[calling.actionCode], 0f, 1f / tileCount, 1f);
			Root.DrawImage(drawRect, tex, texCoords, true);
		}
	}

	private void DrawPhoto()
	{
		// A cached photo is drawn as is; a non-http image file is loaded and cached into
		// player.photo; otherwise no avatar is drawn this frame, though the name label still is.
		if(player.photo != null)
		{
			rectInfo = Root.DrawImage(rectPhoto, player.photo);
		}else if(!player.imageFile.StartsWith("http"))
		{
			Texture2D tex = Root.LoadImage(player.imageFile);
			player.photo = tex;
			rectInfo = Root.DrawImage(rectPhoto, tex);
		}
		Root.DrawLabel(new Rect(rectPhoto.x, rectPhoto.y + rectPhoto.height + 2, rectPhoto.width, 60f), player.username);
	}
}
