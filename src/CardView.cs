/*
 * Static helpers that draw one tile for any of the four seats and several tile states (standing,
 * laid, discarded, sea, flower), plus size queries used to lay those tiles out. Face-up draws
 * share one pattern: a background image from Root.LoadImage is drawn at the given position, then
 * one cell of a face sprite sheet is drawn over it at a small offset. For the west, north and east
 * seats that cell is turned through Root.DrawImageRotate90, 180 or 270. No state is kept between
 * calls; each call loads its images by name and takes its position from the caller.
 */
using UnityEngine;

public class CardView
{
	public CardView ()
	{
	}
	
	/// <summary>
	/// Each size query loads the same image name as the draw method it measures, so a layout
	/// computed from it matches what is drawn. Six of them pass through Root.ConvertSizeAspect; the
	/// vertical discard, west stand and both flower queries return pixel-based values directly.
	/// </summary>
	public static Vector2 GetSouthViewSize(){
		Texture2D image = Root.LoadImage ("card2_m");
		return Root.ConvertSizeAspect (image);
	}
	
	/// <summary>
	/// Width comes from the texture, but height is the fixed 28 rather than the image's own height.
	/// </summary>
	public static Vector2 GetWestStandHideViewSize(){
		Texture2D image = Root.LoadImage ("s1");
		return new Vector2 (image.width, 28);
	}
	
	public static Vector2 GetNorthStandHideViewSize(){
		Texture2D image = Root.LoadImage ("s0");
		return Root.ConvertSizeAspect (image);
	}
	
	public static Vector2 GetNorthLaidSize(){
		Texture2D image = Root.LoadImage ("card0");
		return Root.ConvertSizeAspect (image);
	}
	
	/// <summary>
	/// Converts a width-by-28 vector rather than the texture itself, so the image's own height
	/// plays no part.
	/// </summary>
	public static Vector2 GetEastStandHideViewSize(){
		Texture2D image = Root.LoadImage ("s2");
		return Root.ConvertSizeAspect (new Vector2(image.width, 28));
	}
	
	public static Vector2 GetVerticalDiscardedSize(){
		Texture2D image = Root.LoadImage ("card0_b");
		return new Vector2 (image.width, image.height);
    }

	public static Vector2 GetHorizontalDiscardedSize(){
		Texture2D image = Root.LoadImage ("card1_b");
		return Root.ConvertSizeAspect (image);
	}
	
	public static Vector2 GetHorizontalLaidSize(){
		Texture2D image = Root.LoadImage ("card1");
		return Root.ConvertSizeAspect (image);
	}
	
	/// <summary>
	/// Returns the Rect that Root.DrawImage reports for the face overlay, not for the background
	/// drawn first.
	/// </summary>
	public static Rect DrawAsSouthStand(Card card, Vector2 position){
		Texture2D image = Root.LoadImage ("card2_m");
		Root.DrawImage (position, image);
		
		Texture2D cardsImage = Root.LoadImage("cards_m");
		float cardWidth = 1f/7;
		float cardHeight = 1f/6;	
		// The face sheet is a 7 by 6 grid and cardRect is in normalized 0..1 units. Type t takes
		// column t % 7 and vertical offset (5 - t / 7) / 6 with integer division: type 9 gives x =
		// 2/7, y = 4/6; type 0 gives y = 5/6; types 35..41 give y = 0. Types of 42 or more would
		// give a negative offset.
		Rect cardRect = new Rect(cardWidth * (card.GetCardType()%7), cardHeight*(5 - card.GetCardType()/7), cardWidth, cardHeight);
			
		// Draw size is one sheet cell in pixels; Texture2D width and height are ints, so / 7 and /
		// 6 truncate, e.g. a 500 pixel wide sheet gives 71. The +3, +20 offset positions the face
		// within the background.
		Rect position2 = new Rect (position.x + 3, position.y + 20, cardsImage.width / 7, cardsImage.height / 6);  
		return Root.DrawImage (position2, cardsImage, cardRect, true);  
	}
	
	/// <summary>
	/// Same steps as DrawAsSouthStand, on the "card0_m" background with a +2, +4 face offset; it
	/// also returns the face's Rect.
	/// </summary>
	public static Rect DrawAsSouthLaid(Card card, Vector2 position){
		Texture2D image = Root.LoadImage ("card0_m");
		Root.DrawImage (position, image);
		
		Texture2D cardsImage = Root.LoadImage("cards_m");
		float cardWidth = 1f/7;
		float cardHeight = 1f/6;
		Rect cardRect = new Rect(cardWidth * (card.GetCardType()%7), cardHeight*(5 - card.GetCardType()/7), cardWidth, cardHeight);
			
		Rect position2 = new Rect (position.x + 2, position.y + 4, cardsImage.width / 7, cardsImage.height / 6);  
		return Root.DrawImage (position2, cardsImage, cardRect, true);  
	}
	
	public static void DrawAsSouthHide(Vector2 position){
		Texture2D image = Root.LoadImage ("s4_m");
		Root.DrawImage (position, image);
	}
	
	public static void DrawAsWestLaid(MonoBehaviour view, Card card, Vector2 position){
		// A hidden card draws only the "s3" back and returns before the face sheet is loaded, so
		// its type is never read.
		Texture2D image = Root.LoadImage (card.hidden ? "s3" : "card1");
		Root.DrawImage (position, image);
		
		if(card.hidden){
			return;	
		}
		
		Texture2D cardsImage = Root.LoadImage("cards");
		float cardWidth = 1f/7;
		float cardHeight = 1f/6;	
		Rect cardRect = new Rect(cardWidth * (card.GetCardType()%7), cardHeight*(5 - card.GetCardType()/7), cardWidth, cardHeight);
			
		Rect position2 = new Rect (position.x, position.y, cardsImage.width / 7, cardsImage.height / 6); 
		// The face Rect sits at position with no offset; the turn is done by
		// Root.DrawImageRotate90 with the MonoBehaviour passed in, and its result is discarded.
		Root.DrawImageRotate90(view, position2, cardsImage, cardRect);
	}
	
	public static void DrawAsEastLaid(MonoBehaviour view, Card card, Vector2 position){
		// Matches DrawAsWestLaid step for step except that the face turns 270 degrees instead of
		// 90.
		Texture2D image = Root.LoadImage (card.hidden ? "s3" : "card1");
		Root.DrawImage (position, image);
		
		if(card.hidden){
			return;	
		}
		
		Texture2D cardsImage = Root.LoadImage("cards");
		float cardWidth = 1f/7;
		float cardHeight = 1f/6;
		Rect cardRect = new Rect(cardWidth * (card.GetCardType()%7), cardHeight*(5 - card.GetCardType()/7), cardWidth, cardHeight);
			
		Rect position2 = new Rect (position.x, position.y, cardsImage.width / 7, cardsImage.height / 6); 
		Root.DrawImageRotate270(view, position2, cardsImage, cardRect); 
	}
	
	public static void DrawAsNorthLaid(MonoBehaviour view, Card card, Vector2 position){
		// North uses the "s4" back and "card0" front, a +1, +3 face offset and a 180 degree turn.
		Texture2D image = Root.LoadImage (card.hidden ? "s4" : "card0");
		Root.DrawImage (position, image);
		
		if(card.hidden){
			return;	
		}
		
		Texture2D cardsImage = Root.LoadImage("cards");
		float cardWidth = 1f/7;
		float cardHeight = 1f/6;	
		Rect cardRect = new Rect(cardWidth * (card.GetCardType()%7), cardHeight*(5 - card.GetCardType()/7), cardWidth, cardHeight);
			
		Rect position2 = new Rect (position.x + 1, position.y + 3, cardsImage.width / 7, cardsImage.height / 6); 
		Root.DrawImageRotate180(view, position2, cardsImage, cardRect);
	}
	
	/// <summary>
	/// Standing tiles for west, north and east draw only their back image, so these take no Card.
	/// </summary>
	public static void DrawAsWestStand(Vector2 position){
		Texture2D image = Root.LoadImage ("s1");
		Root.DrawImage (position, image);
	}
	
	public static void DrawAsNorthStand(Vector2 position){
		Texture2D image = Root.LoadImage ("s0");
		Root.DrawImage (position, image);
	}
	
	public static void DrawAsEastStand(Vector2 position){
		Texture2D image = Root.LoadImage ("s2");
		Root.DrawImage (position, image);
	}
	
	/// <summary>
	/// Discards use the "card0_b" or "card1_b" backgrounds with the "cards_b" face sheet; the south
	/// face is drawn unturned at a +4, +6 offset and nothing is returned.
	/// </summary>
	public static void DrawAsSouthDiscarded(Card card, Vector2 position){
		Texture2D image = Root.LoadImage ("card0_b");
		Root.DrawImage (position, image);
		
		Texture2D cardsImage = Root.LoadImage("cards_b");
		float cardWidth = 1f/7;
		float cardHeight = 1f/6;	
		Rect cardRect = new Rect(cardWidth * (card.GetCardType()%7), cardHeight*(5 - card.GetCardType()/7), cardWidth, cardHeight);
			
		Rect position2 = new Rect (position.x + 4, position.y + 6, cardsImage.width / 7, cardsImage.height / 6);  
		Root.DrawImage (position2, cardsImage, cardRect, true);
	}
	
	public static void DrawAsNorthDiscarded(MonoBehaviour view, Card card, Vector2 position){
		Texture2D image = Root.LoadImage ("card0_b");
		Root.DrawImage (position, image);
		
		Texture2D cardsImage = Root.LoadImage("cards_b");
		float cardWidth = 1f/7;
		float cardHeight = 1f/6;	
		Rect cardRect = new Rect(cardWidth * (card.GetCardType()%7), cardHeight*(5 - card.GetCardType()/7), cardWidth, cardHeight);
			
		Rect position2 = new Rect (position.x + 2, position.y + 4, cardsImage.width / 7, cardsImage.height / 6);  
		Root.DrawImageRotate180(view, position2, cardsImage, cardRect);
	}
	
	/// <summary>
	/// West and east discards share the "card1_b" background and the zero offset, and differ only
	/// in the 90 versus 270 degree turn.
	/// </summary>
	public static void DrawAsWestDiscarded(MonoBehaviour view, Card card, Vector2 position){
		Texture2D image = Root.LoadImage ("card1_b");
		Root.DrawImage (position, image);
		
		Texture2D cardsImage = Root.LoadImage("cards_b");
		float cardWidth = 1f/7;
		float cardHeight = 1f/6;	
		Rect cardRect = new Rect(cardWidth * (card.GetCardType()%7), cardHeight*(5 - card.GetCardType()/7), cardWidth, cardHeight);
			
		Rect position2 = new Rect (position.x, position.y, cardsImage.width / 7, cardsImage.height / 6); 
		Root.DrawImageRotate90(view, position2, cardsImage, cardRect); 
	}
	
	public static void DrawAsEastDiscarded(MonoBehaviour view, Card card, Vector2 position){
		Texture2D image = Root.LoadImage ("card1_b");
		Root.DrawImage (position, image);
		
		Texture2D cardsImage = Root.LoadImage("cards_b");
		float cardWidth = 1f/7;
		float cardHeight = 1f/6;	
		Rect cardRect = new Rect(cardWidth * (card.GetCardType()%7), cardHeight*(5 - card.GetCardType()/7), cardWidth, cardHeight);
			
		Rect position2 = new Rect (position.x, position.y, cardsImage.width / 7, cardsImage.height / 6); 
		Root.DrawImageRotate270(view, position2, cardsImage, cardRect); 
	}
	
	/// <summary>
	/// Background and face are both drawn at 0.75 of their pixel size; the face cell is truncated
	/// first, e.g. a 700 pixel wide sheet gives 700 / 7 = 100, then 75.
	/// </summary>
	public static Rect DrawAsSouthSeaCard(Card card, Vector2 position){
		Texture2D image = Root.LoadImage("card0");
		Rect rect = new Rect(position.x, position.y, image.width * 0.75f, image.height * 0.75f);
		Root.DrawImage (rect, image);
		
		Texture2D cardsImage = Root.LoadImage("cards");
		float cardWidth = 1f/7;
		float cardHeight = 1f/6;	
		Rect cardRect = new Rect(cardWidth * (card.GetCardType()%7), cardHeight*(5 - card.GetCardType()/7), cardWidth, cardHeight);
		
		// The y + 1.5 nudge places the face within the scaled background; the returned Rect is the
		// face's.
		rect = new Rect(position.x, position.y + 1.5f, cardsImage.width / 7 * 0.75f, cardsImage.height / 6 * 0.75f); 
		return Root.DrawImage (rect, cardsImage, cardRect, true); 
	}
		
	public static Rect DrawAsNorthSeaCard(MonoBehaviour view, Card card, Vector2 position){
		Texture2D image = Root.LoadImage ("card0");
		Rect rect = new Rect(position.x, position.y, image.width * 0.75f, image.height * 0.75f);
		Root.DrawImage (rect, image);
		
		Texture2D cardsImage = Root.LoadImage("cards");
		float cardWidth = 1f/7;
		float cardHeight = 1f/6;	
		Rect cardRect = new Rect(cardWidth * (card.GetCardType()%7), cardHeight*(5 - card.GetCardType()/7), cardWidth, cardHeight);
		
		rect = new Rect(position.x + 1, position.y + 1, cardsImage.width / 7 * 0.75f, cardsImage.height / 6 * 0.75f); 
		return Root.DrawImageRotate180(view, rect, cardsImage, cardRect);
	}
		
	/// <summary>
	/// Side sea cards scale by 0.8 rather than 0.75, on the "card1" background, with the face
	/// shifted 2 pixels right.
	/// </summary>
	public static void DrawAsWestSeaCard(MonoBehaviour view, Card card, Vector2 position){
		Texture2D image = Root.LoadImage ("card1");
		Rect rect = new Rect(position.x, position.y, image.width * 0.8f, image.height * 0.8f);
		Root.DrawImage (rect, image);
		
		Texture2D cardsImage = Root.LoadImage ("cards");
		float cardWidth = 1f / 7;
		float cardHeight = 1f / 6;	
		Rect cardRect = new Rect (cardWidth * (card.GetCardType () % 7), cardHeight * (5 - card.GetCardType () / 7), cardWidth, cardHeight);
			
		rect = new Rect (position.x + 2, position.y, cardsImage.width / 7 * 0.8f, cardsImage.height / 6 * 0.8f); 
		Root.DrawImageRotate90(view, rect, cardsImage, cardRect); 
	}
		
	public static void DrawAsEastSeaCard(MonoBehaviour view, Card card, Vector2 position){
		Texture2D image = Root.LoadImage ("card1");
		Rect rect = new Rect(position.x, position.y, image.width * 0.8f, image.height * 0.8f);
		Root.DrawImage (rect, image);
		
		Texture2D cardsImage = Root.LoadImage ("cards");
		float cardWidth = 1f / 7;
		float cardHeight = 1f / 6;	
		Rect cardRect = new Rect (cardWidth * (card.GetCardType () % 7), cardHeight * (5 - card.GetCardType () / 7), cardWidth, cardHeight);
			
		rect = new Rect (position.x + 1, position.y, cardsImage.width / 7 * 0.8f, cardsImage.height / 6 * 0.8f); 
		Root.DrawImageRotate270(view, rect, cardsImage, cardRect); 
	}
	
	/// <summary>
	/// Flowers use the separate "cards2" sheet, 8 cells in a single row, so only the column varies:
	/// index k gives x = k / 8, y = 0 and full height. Indexes 0..7 keep the cell inside the sheet.
	/// </summary>
	public static void DrawAsSouthFlower(Card flower, Vector2 position){
		Texture2D image = Root.LoadImage("card0");
		// The background is drawn at half size, while the face below is drawn at one full sheet
		// cell (width / 8 by the full height).
		Rect rect = new Rect(position.x, position.y, image.width * 0.5f, image.height * 0.5f);
		Root.DrawImage (rect, image);
		
		Texture2D cardsImage = Root.LoadImage("cards2");
		float cardWidth = 1f / 8;
		float cardHeight = 1f;	
		Rect cardRect = new Rect (cardWidth * flower.GetFlowerIndex (), 0, cardWidth, cardHeight);
			
		rect = new Rect(position.x, position.y, cardsImage.width / 8, cardsImage.height); 
		Root.DrawImage (rect, cardsImage, cardRect, true); 
	}
		
	public static void DrawAsWestFlower(MonoBehaviour view, Card flower, Vector2 position){
		Texture2D image = Root.LoadImage ("card1");
		Rect rect = new Rect(position.x, position.y, image.width * 0.5f, image.height * 0.5f);
		Root.DrawImage (rect, image);
		
		Texture2D cardsImage = Root.LoadImage("cards2");
		float cardWidth = 1f / 8;
		float cardHeight = 1f;	
		Rect cardRect = new Rect (cardWidth * flower.GetFlowerIndex (), 0, cardWidth, cardHeight);
			
		rect = new Rect(position.x, position.y, cardsImage.width / 8, cardsImage.height); 
		Root.DrawImageRotate90(view, rect, cardsImage, cardRect); 
	}
	
	/// <summary>
	/// Half the "card1" and "card0" pixel sizes, matching the background Rects the flower draws
	/// use, with no aspect conversion.
	/// </summary>
	public static Vector2 GetHorizontalFlowerSize(){
		Texture2D image = Root.LoadImage ("card1");
		return new Vector2 (image.width * 0.5f, image.height * 0.5f);
	}
	
	public static Vector2 GetVerticalFlowerSize(){
		Texture2D image = Root.LoadImage ("card0");
		return new Vector2 (image.width * 0.5f, image.height * 0.5f);
	}
		
	public static void DrawAsEastFlower(MonoBehaviour view, Card flower, Vector2 position){
		Texture2D image = Root.LoadImage ("card1");
		Rect rect = new Rect(position.x, position.y, image.width * 0.5f, image.height * 0.5f);
		Root.DrawImage (rect, image);
		
		Texture2D cardsImage = Root.LoadImage("cards2");
		float cardWidth = 1f / 8;
		float cardHeight = 1f;	
		Rect cardRect = new Rect (cardWidth * flower.GetFlowerIndex (), 0, cardWidth, cardHeight);
			
		rect = new Rect(position.x, position.y, cardsImage.width / 8, cardsImage.height); 
		Root.DrawImageRotate270(view, rect, cardsImage, cardRect); 
	}
		
	/// <summary>
	/// The north flower is the one flower turned 180 degrees; west and east turn 90 and 270 like
	/// the other side draws.
	/// </summary>
	public static void DrawAsNorthFlower(MonoBehaviour view, Card flower, Vector2 position){
		Texture2D image = Root.LoadImage ("card0");
		Rect rect = new Rect(position.x, position.y, image.width * 0.5f, image.height * 0.5f);
		Root.DrawImage (rect, image);
		
		Texture2D cardsImage = Root.LoadImage("cards2");
		float cardWidth = 1f / 8;
		float cardHeight = 1f;	
		Rect cardRect = new Rect (cardWidth * flower.GetFlowerIndex (), 0, cardWidth, cardHeight);
			
		rect = new Rect(position.x, position.y, cardsImage.width / 8, cardsImage.height); 
		Root.DrawImageRotate180(view, rect, cardsImage, cardRect); 
	}
}
