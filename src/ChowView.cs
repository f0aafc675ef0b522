/*
 * Shows the chow choices offered to a player as a centered row of clickable groups and reports the
 * one tapped. Draw must run before Released: each Draw clears rectChow and refills it in the same
 * order as chows, so index i in both lists names the same command. Released hit-tests against the
 * rects from the latest Draw.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChowView
{
	public delegate void ProcessChowDelegate(PlayerEntity player, MJCommand action);
	
	private List<MJCommand> chows;
	private ProcessChowDelegate chowDelegate;
	private PlayerEntity player;
	private List<Rect> rectChow = new List<Rect>();

	// Use this for initialization
	public ChowView (List<MJCommand> chows, PlayerEntity player, ProcessChowDelegate _delegate) {
		this.chows = chows;
		this.chowDelegate = _delegate;
		this.player = player;
	}
	
	void Update () {
				
	}
	
	public void Draw(){
		Texture2D cardBg = Root.LoadImage ("card0_b");
		Texture2D imgChow = Root.LoadImage ("chow");
		
		float cardWidth = cardBg.width;
		float cardHeight = cardBg.height;
		
		float sideWidth = 25;
		float sideHeight = 20;
		
		float cardSpace = 5;
		float groupSpace = 20;
			
		// Each group is two card widths plus sideWidth, with groupSpace between groups. With an
		// empty list nothing is drawn and no rects are recorded.
		float totalWidth = (cardWidth * 2 + sideWidth) * chows.Count + (chows.Count - 1) * groupSpace;
		float PosX = (Root.REF_SCREEN_WIDTH - totalWidth) / 2;
		float PosY = 510 - SouthSiteView.adSize.y;
		
		rectChow.Clear();
		foreach(MJCommand action in chows){
			Texture2D bgTex = Root.LoadImage ("cards_bg");
			Rect chowRect = Root.DrawImage(new Rect(PosX, PosY, cardWidth * 2 + sideWidth, cardHeight + sideHeight), bgTex);
			this.rectChow.Add(chowRect);			

			CardView.DrawAsSouthLaid(action.actionCards[0], new Vector2(PosX + 15, PosY + sideHeight));
			
			Root.DrawImage(new Vector2(PosX - 4, PosY - 4), imgChow);

			PosX += (cardWidth + cardSpace);
			
			CardView.DrawAsSouthLaid(action.actionCards[1], new Vector2(PosX, PosY + sideHeight));
			
			// The rest of the group, its width less the cardWidth + 5 above, then groupSpace.
			PosX += cardWidth + groupSpace + 20;
		}
	}
	
	public void Released(Vector2 position){
		for(var i = 0; i < rectChow.Count; i++){
			if(rectChow[i].Contains(position)){
				Root.ClickSound();
				// The break stops at the first hit, so overlapping rects fire only one command.
				chowDelegate(player, chows[i]);
				break;
			}	
		}
	}
}
