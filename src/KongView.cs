/*
 * Lays out one clickable tile per kong option in a centered row, recording each tile's rectangle
 * during Draw so Released can map a touch back to its command and hand it to the delegate. Draw
 * must run before Released, which checks only the last-drawn rectangles.
 */
using UnityEngine;
using System.Collections.Generic;


public class KongView {

	public delegate void ProcessKongDelegate(PlayerEntity player, MJCommand action);
	
	private List<Rect> rectKongs = new List<Rect>();
	
	private List<MJCommand> kongs;
	private ProcessKongDelegate kongDelegate;
	private PlayerEntity player;
	
	public KongView(List<MJCommand> kongs, PlayerEntity player, ProcessKongDelegate _delegate)
	{
		this.kongs = kongs;
		kongDelegate = _delegate;
		this.player = player;
	}

	public void Draw()
	{
		Texture2D cardBg = Root.LoadImage("card0_b");
		Texture2D imgKong = Root.LoadImage("kong");
		
		int kongCount = kongs.Count;
		float width = cardBg.width;
		float padding = 20f;
		// With card width 60 and two kongs, (60+20)*2 + 1*20 = 180, so x starts at
		// (REF_SCREEN_WIDTH - 180) / 2.
		float allWidth = (width + padding) * kongCount + (kongCount - 1) * padding;
		float height = cardBg.height + 5;
		float x = (Root.REF_SCREEN_WIDTH - allWidth) / 2;
		
		float y = 510 - SouthSiteView.adSize.y;
		
		
		rectKongs.Clear();
		for (int i = 0; i < kongs.Count; i++) {
			Texture2D bgTex = Root.LoadImage("cards_bg");
			Rect rt = Root.DrawImage(new Rect(x, y, width + 10, height), bgTex);
			rectKongs.Add(rt);
			CardView.DrawAsSouthLaid(kongs[i].actionCards[0], new Vector2(x + 8, y + 10));
			
			Root.DrawImage(new Vector2(x - 20, y - 20), imgKong);
			
			x += width + padding + 20;
		}
		
	}

	public void Released(Vector2 position)
	{
		for (int i = 0; i < rectKongs.Count; i++) {
			if (rectKongs[i].Contains(position)) {
				Root.ClickSound();
				// Stops at the first hit; rectangle i matches kongs[i] because Draw adds them in
				// list order.
				kongDelegate(player, kongs[i]);
				return;
			}
		}
	}

}
