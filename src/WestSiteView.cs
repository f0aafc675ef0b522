/*
 * Draws the west player's seat through Root and CardView: photo and name, the dealing stack, laid
 * tricks with source markers, hidden or revealed tiles, flowers, dealer badge, discards and a call
 * image. ShowCalling sets calling and a countdown, Update decrements it and clears calling at
 * zero, and DrawCalling reads both. DrawGameover sets gameover, which switches DrawSite to the
 * revealed-hand layout.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class WestSiteView
{
	private MonoBehaviour parentObject;
	private PlayerEntity player;
	private MJHand myHand;
	/// <summary>
	/// Number of Update calls a call image stays on screen.
	/// </summary>
	private const int CALLING_TICK = 30;
	private MJCommand calling;
	private int callTick;

	private bool gameover;
	public Rect rectInfo;
	private static Rect rectPhoto = new Rect(6, 85, 76, 79);
	private static float cardPosX = 35;
	private static float cardPosY = 185;

	private bool isDealer;

	public WestSiteView(MonoBehaviour parentObject, PlayerEntity player, bool isDealer)
	{
		this.parentObject = parentObject;
		this.player = player;
		myHand = player.currentHand;
		this.isDealer = isDealer;
	}

	public void ShowCalling(MJCommand action)
	{
		MonoBehaviour.print("EastSiteView ShowCalling:" + action.actionCode);
		calling = action;
		callTick = CALLING_TICK;
	}

	public void Update(){
		if (callTick > 0) {
			callTick--;
			if(callTick == 0)
				calling = null;
		}
	}

	public void DrawDealing(int count){
		DrawPhoto();

		if (count > 0) {
			float faceHeight = CardView.GetWestStandHideViewSize().y;

			// Caps the stack at the hand size and centres it vertically: it starts at half the
			// height left after the tiles and 52 units.
			int endIdx = Mathf.Min(count, myHand.myCards.Count);
			float ry = Root.REF_SCREEN_HEIGHT - faceHeight * endIdx - 52;
			float my = ry/2;
			for (int i = 0; i < endIdx; i++) {
				Vector2 laidPosition = new Vector2(cardPosX, my);
				CardView.DrawAsWestStand(laidPosition);

				my += faceHeight;
			}
			
		}
	}

	public void DrawGameover(){
		if (!gameover) {
			// The break right after Remove stops the loop before the changed list is enumerated
			// again. Only the first winning card moves to the end, and only on the first call.
			foreach (var card in myHand.myCards){
				if(card.win){
					myHand.myCards.Remove(card);
					myHand.myCards.Add(card);
					break;
				}
			}
		}

		gameover = true;
	}
	
	public void DrawSite()
	{
		DrawPhoto();
		
		// With more than three tricks or at game over, tricks move left to one laid-tile width
		// plus 2; emptyX places flowers and dealer right of them.
		float colX = myHand.tricks.Count > 3 || gameover ? CardView.GetHorizontalLaidSize().x+2 : 82;
		float emptyX = myHand.tricks.Count == 0 ? 82 : colX+CardView.GetHorizontalLaidSize().x+2;
		float rowGap = 45;

		float ry = 147 - SouthSiteView.adSize.y/2;

		int m = 0;
		foreach (List<Card> trick in myHand.tricks)
		{
			for (int i = 0; i < 3; i++)
			{
				CardView.DrawAsWestLaid(parentObject, trick[i], new Vector2(colX, ry));

				ry += rowGap;
			}

			// A fourth tile is drawn over the second one, 16 units higher.
			if (trick.Count == 4)
			{
				CardView.DrawAsWestLaid(parentObject, trick[3], new Vector2(colX, ry - rowGap*2 - 16));
			}
			
			Texture2D img = Root.LoadImage("by_"+trick.Last().player);
			Vector2 imgSize = img.ConvertSizeAspect();
			// Centres the source marker on the trick's second row.
			float imgY = ry-rowGap*2+(rowGap-imgSize.y)/2;
			if(trick.Count == 4)
				imgY -= 16;
			Root.DrawImage(new Vector2(colX+CardView.GetHorizontalLaidSize().x-imgSize.x+2, imgY), img);
			ry+=4;
			
			m++;
			// Only the third trick triggers the reset, so the fourth and later tricks share a
			// column at x 0.
			if (m == 3)
			{
				ry = 147 - SouthSiteView.adSize.y/2;
				colX=0;
			}
		}
		
		if (!gameover)
		{
			float rowGap1 = CardView.GetWestStandHideViewSize().y;

			float ry1 = myHand.tricks.Count > 3 ? ry+50 : cardPosY;
			int m1 = 0;
			foreach (Card card in myHand.myCards)
			{
				Vector2 laidPosition = new Vector2(cardPosX, ry1);
				CardView.DrawAsWestStand(laidPosition);
				
				m1++;
				ry1 += rowGap1;
			}
		}
		else
		{
			// The revealed hand fits nine rows. With 11 tiles, the first 2 go in a second column
			// ending at the ninth row, and the other 9 start at y 170.
			int extra = myHand.myCards.Count - 9;
			if(extra > 0)
			{
				float extraY = 147+9*rowGap+4 - extra*rowGap;
				float extraX = CardView.GetHorizontalLaidSize().x+2;
				for (int i = 0; i < extra; i++)
				{
					CardView.DrawAsWestLaid(parentObject, myHand.myCards[i], new Vector2(extraX, extraY));
					extraY += rowGap;
				}
			}
			else
			{
				extra = 0;
			}

			float restX = 0;
			float restY = 170 + (9-(myHand.myCards.Count-extra))*rowGap;
			for (int i = extra; i < myHand.myCards.Count; i++)
			{
				// A winning tile drops 8 units for its arrow; the later subtraction restores the
				// spacing.
				if(myHand.myCards[i].win){
					restY += 8;
				}
				
				CardView.DrawAsWestLaid(parentObject, myHand.myCards[i], new Vector2(restX, restY));
					
				if(myHand.myCards[i].win){
					Texture2D dot = Root.LoadImage("arr_red_"+myHand.myCards[i].player);
					Vector2 dotSize = dot.ConvertSizeAspect();
					float dotY = restY+(rowGap-dotSize.y)/2;
					Root.DrawImage(new Vector2(restX+CardView.GetHorizontalLaidSize().x-dotSize.x+2, dotY), dot);
	
					restY -= 8;
				}
					
				restY += rowGap;
			}
		}

		float flowerY = 197;
		foreach (Card card in myHand.myFlowers)
		{
			CardView.DrawAsWestFlower(parentObject, card, new Vector2(emptyX, flowerY));
			flowerY += 23;
		}

		DrawDealer(emptyX);

		if(myHand.discardedPool.Count > 0){
			int ext = 8;
			Vector2 rec = new Vector2(55, 36).ConvertSizeAspect();
			float colGap4 = rec.x;
			float rowGap4 = rec.y;

			float rx4 = 194;
			float ry4 = 228-SouthSiteView.adSize.y/2;

			float sx = rx4;
			
			// Discards fill columns of eight; the extra pass breaks at once when the count is a
			// multiple of eight.
			for(int n=0; n<myHand.discardedPool.Count/ext+1; n++){
				float sy = ry4;
				for(int i=0; i<ext; i++){
					int idx = n*ext+i;
					if(idx < myHand.discardedPool.Count)
						CardView.DrawAsWestSeaCard(parentObject, myHand.discardedPool[idx], new Vector2(sx, sy));
					else
						break;
					
					sy+=rowGap4;
				}
				
				sx+=colGap4;
			}
		}
	}
	
	private void DrawDealer(float x){
		if (!isDealer) {
			return;
		}
		Texture2D dealer = Root.LoadImage("dealer");
		
		Root.DrawImage(new Vector2(x, 435), dealer);
	}

	public void DrawCalling()
	{
		if (calling != null)
		{
			string img = Root.imageFileDictionary[calling.actionCode];
			Texture2D texture = Root.LoadImage(img);
			
			float scale = 1;
			// Scale is 1/(callTick-20): 1/10 at tick 30, reaching 1 at tick 21.
			if (callTick > 20)
				scale = 1f / (callTick - CALLING_TICK + 10);

			// star_1 holds three frames, other images two; imageTileDictionary picks the frame.
			int tiles = img.Equals("star_1") ? 3 : 2;
			float showImgW = texture.width/tiles;
			float showImgWScale = showImgW * scale;
			float showImgH = texture.height * scale;
			float x = 100 - showImgWScale /2;
			float y = (Root.REF_SCREEN_HEIGHT-100-showImgH)/2;


			Rect showImgRect = new Rect(x, y, showImgWScale, showImgH);
			Rect srcRect = new Rect((1f/tiles)*Root.imageTileDictionary[calling.actionCode], 0, 1f/tiles, 1);

			Root.DrawImage(showImgRect, texture, srcRect, true);
		}
	}
	
	void DrawPhoto(){
		if (player.photo != null)
		{
			rectInfo = Root.DrawImage(rectPhoto, player.photo);
		}
		else if (!player.imageFile.StartsWith("http"))
		{
			Texture2D img = Root.LoadImage(player.imageFile);
			player.photo = img;
			rectInfo = Root.DrawImage(rectPhoto, img);
		}
		
		Root.DrawLabel(new Rect(rectPhoto.x, rectPhoto.y+rectPhoto.height+2, rectPhoto.width, 60f), player.username);
	}
}
